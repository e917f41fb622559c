/*
 * Shows a splash image loaded from a manifest resource of the entry assembly, in a borderless
 * Windows Forms window sized to the image. Show loads the image, builds the form, positions it
 * with SetWindowPos without activating it or changing its z-order, then displays it. Close hides
 * the form, and Dispose releases both image and form, so Show must come before Close.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using Size = System.Drawing.Size;
using Form = System.Windows.Forms.Form;
using Screen = System.Windows.Forms.Screen;
using FormBorderStyle = System.Windows.Forms.FormBorderStyle;
using FormStartPosition = System.Windows.Forms.FormStartPosition;
using AutoScaleMode = System.Windows.Forms.AutoScaleMode;
using Point = System.Drawing.Point;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace SetupTSE
{
    public class SplashScreen: IDisposable
    {
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        public SplashScreen(string resourceName)
        {
            _resourceName = resourceName;
        }

        public void Show()
        {
            LoadImage();

            int imageWidth = _image.Width;
            int imageHeight = _image.Height;

            // Borderless window sized to the image
            _form = new Form
            {
                MinimizeBox = false,
                MaximizeBox = false,
                FormBorderStyle = FormBorderStyle.None,
                ShowIcon = false,
                ShowInTaskbar = false,
                AutoScaleMode = AutoScaleMode.Dpi,
                AutoScaleDimensions = new SizeF(6.0F, 13.0F),
                Size = new Size(imageWidth, imageHeight),
                StartPosition = FormStartPosition.CenterScreen,
                BackgroundImage = _image,
            };

            var screenSize = Screen.PrimaryScreen.Bounds;
            Rectangle windowBounds = _form.Bounds;

            // Example: a 1920x1080 primary screen and a 600x400 form give X = 960 - 300 = 660 and
            // Y = 540 - 200 - 10 = 330.
            var windowPosition = new Point(screenSize.Width / 2 - windowBounds.Width / 2, screenSize.Height / 2 - windowBounds.Height / 2 - WINDOW_MARGIN);

            // Place the window slightly above the screen centre, at the image's size
            SetWindowPos(_form.Handle, IntPtr.Zero, windowPosition.X, windowPosition.Y, imageWidth, imageHeight,
                SWP_NOZORDER | SWP_NOACTIVATE);

            _form.Show();
        }

        private void LoadImage()
        {
            Assembly asm = Assembly.GetEntryAssembly();

            // Without an entry assembly, _image stays unset.
            if( asm == null )
            {
                return;
            }

            System.IO.Stream resourceStream = asm.GetManifestResourceStream(_resourceName);
            _image = new Bitmap(resourceStream);
        }

        public void Close()
        {
            _form.Close();
        }

        /// <summary>
        /// Each field is nulled after disposal, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if(_image != null)
            {
                _image.Dispose();
                _image = null;
            }
            if(_form != null)
            {
                _form.Dispose();
                _form = null;
            }
        }

        private uint SWP_NOZORDER = 0x0004;
        private uint SWP_NOACTIVATE = 0x0010;
        private const int WINDOW_MARGIN = 10;

        private Form _form;
        private string _resourceName;
        private Image _image;
    }
}
