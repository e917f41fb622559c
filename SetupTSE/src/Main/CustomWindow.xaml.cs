/*
 * Supplies the code-behind for a borderless window style whose title strip carries minimize and
 * drag handlers. The strip's DataContext is bound to the templated Window, which is how each
 * handler finds the window it acts on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SetupTSE.Main
{
    public partial class CustomWindow : ResourceDictionary
    {
        public CustomWindow()
        {
            InitializeComponent();
        }

        #region Button logic

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is Window window)
            {
                window.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Toggles between Normal and Maximized and swaps the button's content template to match; a
        /// Minimized window is left unchanged. Button.Content must be a ContentControl for the
        /// swap.
        /// </summary>
        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is Window window)
            {
                WindowState currentState = window.WindowState;
                switch (currentState)
                {
                    case WindowState.Normal:
                        window.WindowState = WindowState.Maximized;
                        (button.Content as ContentControl).Template =
                            (ControlTemplate) Application.Current.TryFindResource("RestoreButtonContent");
                        break;
                    case WindowState.Maximized:
                        window.WindowState = WindowState.Normal;
                        (button.Content as ContentControl).Template =
                            (ControlTemplate) Application.Current.TryFindResource("MaximizeButtonContent");
                        break;
                }
            }
        }

        /// <summary>
        /// With WindowStyle None there is no system title bar, so dragging this strip is what moves
        /// the window; it is wired to a left-button press, which DragMove requires.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is Window window)
            {
                window.DragMove();
            }
        }
        #endregion Button logic
    }
}
