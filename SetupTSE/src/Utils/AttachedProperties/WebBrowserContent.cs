/*
 * Lets XAML bind an HTML string to a WebBrowser, which has no bindable content of its own. A change
 * of the attached property hands the new string to WebBrowser.NavigateToString, so the browser
 * shows the page rather than its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetupTSE.Utils.AttachedProperties
{
    public class WebBrowserContent
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty
            .RegisterAttached("Html", typeof(string), typeof(WebBrowserContent),
                           new FrameworkPropertyMetadata(OnDPChanged) { DefaultValue = "" });

        public static string GetHtml(DependencyObject obj) => (string)obj.GetValue(HtmlProperty);
        public static void SetHtml(DependencyObject obj, string value) => obj.SetValue(HtmlProperty, value);

        /// <summary>
        /// Elements other than WebBrowser are ignored, so the property has no effect on them.
        /// </summary>
        private static void OnDPChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WebBrowser browser)
            {
                browser.NavigateToString((string)e.NewValue);
            }
        }
    }
}
