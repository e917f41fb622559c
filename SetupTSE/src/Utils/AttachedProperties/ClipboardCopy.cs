/*
 * Lets XAML attach a Source string to a Hyperlink or Button so that clicking it puts that string
 * on the clipboard. Setting the attached property subscribes the shared static click handler,
 * which reads the value back from the clicked element. Logging goes through the logger of the most
 * recently constructed instance, which is held in a static field.
 */
using NLog;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SetupTSE.Utils.AttachedProperties
{
    public class ClipboardCopy
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Static because the click handler is static. If no instance has been constructed, the
        /// null-conditional calls below skip logging entirely.
        /// </summary>
        static ClipboardCopy Instance;

        public ClipboardCopy(ILogger logger)
        {
            _logger = logger;
            Instance = this;
        }

        public static readonly DependencyProperty SourceProperty = DependencyProperty
            .RegisterAttached("Source", typeof(string), typeof(ClipboardCopy),
                           new FrameworkPropertyMetadata(OnDPChanged) { DefaultValue = "" });

        public static string GetSource(DependencyObject obj) => (string)obj.GetValue(SourceProperty);
        public static void SetSource(DependencyObject obj, string value) => obj.SetValue(SourceProperty, value);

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
                string source = (string)obj.GetValue(SourceProperty);
                // Clipboard failures never escape the click handler: COM errors are logged as
                // warnings and anything else as errors.
                try
                {
                    Clipboard.SetDataObject(source);
                }
                catch (COMException ex)
                {
                    Instance?._logger.Warn(ex, "Failed to copy to clipboard");
                }
                catch (Exception ex)
                {
                    Instance?._logger.Error(ex, "Failed to copy to clipboard");
                }
            }
        }
    }
}
