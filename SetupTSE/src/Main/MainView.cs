/*
 * Declares the main window's bindable state as dependency properties: close-dialog visibility and
 * content, close-button enablement and the loading panel. Their defaults give the startup look: no
 * close dialog, an enabled close button and the loading panel open. Text direction is set once,
 * from the UI culture at construction.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace SetupTSE.Main
{
    public partial class MainView : Window
    {
        #region Dependency Properties
        public static readonly DependencyProperty IsCloseDialogOpenProperty = DependencyProperty.Register("IsCloseDialogOpen", typeof(bool),
            typeof(MainView), new PropertyMetadata(false));

        public static readonly DependencyProperty CloseDialogContentProperty = DependencyProperty.Register("CloseDialogContent", typeof(object),
            typeof(MainView), new PropertyMetadata(null));

        public static readonly DependencyProperty IsCloseButtonEnabledProperty = DependencyProperty.Register("IsCloseButtonEnabled", typeof(bool),
            typeof(MainView), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true, so the window starts with the loading panel open until code clears it.
        /// </summary>
        public static readonly DependencyProperty IsLoadingPanelOpenedProperty = DependencyProperty.Register("IsLoadingPanelOpened", typeof(bool),
            typeof(MainView), new PropertyMetadata(true));

        #endregion

        public MainView()
        {
            InitializeComponent();
            // Read once here, so changing CurrentUICulture afterwards does not flip an open
            // window. Right-to-left cultures mirror the whole layout.
            FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        public bool IsCloseDialogOpen
        {
            get => (bool) GetValue(IsCloseDialogOpenProperty);
            set => SetValue(IsCloseDialogOpenProperty, value);
        }

        public object CloseDialogContent
        {
            get => GetValue(CloseDialogContentProperty);
            set => SetValue(CloseDialogContentProperty, value);
        }

        public bool IsCloseButtonEnabled
        {
            get => (bool) GetValue(IsCloseButtonEnabledProperty);
            set => SetValue(IsCloseButtonEnabledProperty, value);
        }

        public bool IsLoadingPanelOpened
        {
            get => (bool) GetValue(IsLoadingPanelOpenedProperty);
            set => SetValue(IsLoadingPanelOpenedProperty, value);
        }
    }
}
