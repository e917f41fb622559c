/*
 * Lets XAML give a Hyperlink or Button a Navigate target and optional Arguments, so that clicking
 * it starts that target through Process.Start. Only a change to Navigate subscribes the click
 * handler. Arguments has no change callback and is read at click time, so it can be set before or
 * after Navigate.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SetupTSE.Utils.AttachedProperties
{
    public class HyperlinkNavigate
    {
        public static readonly DependencyProperty NavigateProperty = DependencyProperty
            .RegisterAttached("Navigate", typeof(string), typeof(HyperlinkNavigate),
                           new FrameworkPropertyMetadata(OnDPChanged) { DefaultValue = "" });

        public static string GetNavigate(DependencyObject obj) => (string)obj.GetValue(NavigateProperty);
        public static void SetNavigate(DependencyObject obj, string value) => obj.SetValue(NavigateProperty, value);


        public static readonly DependencyProperty ArgumentsProperty = DependencyProperty
            .RegisterAttached("Arguments", typeof(string), typeof(HyperlinkNavigate),
                           new FrameworkPropertyMetadata() { DefaultValue = "" });

        public static string GetArguments(DependencyObject obj) => (string)obj.GetValue(ArgumentsProperty);
        public static void SetArguments(DependencyObject obj, string value) => obj.SetValue(ArgumentsProperty, value);

        /// <summary>
        /// Elements other than Hyperlink or Button are ignored, so the property has no effect on
        /// them.
        /// </summary>
        private static void OnDPChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Hyperlink hl)
            {
                hl.Click -= Hyperlink_Click;
                hl.Click += Hyperlink_Click;
            }
            else if (d is Button btn)
            {
                btn.Click -= Hyperlink_Click;
                btn.Click += Hyperlink_Click;
            }
        }

        static void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is DependencyObject obj)
            {
                string navLink = (string)obj.GetValue(NavigateProperty);
                string arguments = (string)obj.GetValue(ArgumentsProperty);
                // An empty Arguments value, which is the default, takes the single-argument
                // overload. On .NET Framework that overload goes through the shell, so a web link
                // opens in the default browser.
                if (string.IsNullOrEmpty(arguments))
                {
                    Process.Start(navLink);
                    return;
                }

                Process.Start(navLink, arguments);
            }
        }
    }
}
