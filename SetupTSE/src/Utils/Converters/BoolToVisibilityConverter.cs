/*
 * Maps a bool to Visibility and back. The ConverterParameter names a mode that decides whether
 * false hides or collapses and whether the mapping is inverted.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SetupTSE.Utils.Converters
{
    class BoolToVisibilityConverter : IValueConverter
    {
        public enum ConversionMode
        {
            ToHidden,
            ToCollapsed,
            InvertedToHidden,
            InvertedToCollapsed
        }

        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is bool))
                throw new ArgumentException("Value must be Boolean.");

            bool val = (bool) value;
            Visibility falseVal;
            Visibility trueVal;

            ConversionMode mode;
            // Parsing ignores case and also accepts numeric strings, so 2 selects
            // InvertedToHidden. A number with no matching member parses too and then reaches the
            // default branch's exception.
            if (!Enum.TryParse(parameter?.ToString(), true, out mode))
            {
                //if the parameter isn't a valid mode to use, let's just use the default
                mode = ConversionMode.ToCollapsed;
            }

            switch (mode)
            {
                case ConversionMode.ToHidden:
                    falseVal = Visibility.Hidden;
                    trueVal = Visibility.Visible;
                    break;
                case ConversionMode.ToCollapsed:
                    falseVal = Visibility.Collapsed;
                    trueVal = Visibility.Visible;
                    break;
                case ConversionMode.InvertedToHidden:
                    falseVal = Visibility.Visible;
                    trueVal = Visibility.Hidden;
                    break;
                case ConversionMode.InvertedToCollapsed:
                    falseVal = Visibility.Visible;
                    trueVal = Visibility.Collapsed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }

            // Example: parameter invertedtohidden with value true returns Hidden.
            return val ? trueVal : falseVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Visibility))
                throw new ArgumentException("Value must be Visibility.");

            ConversionMode mode;
            if (!Enum.TryParse(parameter?.ToString(), true, out mode))
            {
                //if the parameter isn't a valid mode to use, let's just use the default
                mode = ConversionMode.ToCollapsed;
            }

            // Only Visible counts as true; Hidden and Collapsed both read as false whatever the
            // mode, and the inverted modes then negate.
            var val = (Visibility) value == Visibility.Visible;
            return mode == ConversionMode.InvertedToCollapsed || 
                   mode == ConversionMode.InvertedToHidden ? !val : val;
        }
        #endregion
    }
}
