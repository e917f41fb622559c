/*
 * Negates a bool in both directions, so converting and converting back restores the original
 * value.
 */
using System;
using System.Windows.Data;

namespace SetupTSE.Utils.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything not a bool, including null from an empty nullable bool, is rejected with an
            // exception.
            if (value is bool)
            {
                var boolean = (bool)value;
                return !boolean;
            }
            else
            {
                throw new System.ArgumentException("Value must be Boolean.");
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var boolean = (bool)value;
                return !boolean;
            }
            else
            {
                throw new System.ArgumentException("Value must be Boolean.");
            }
        }

        #endregion
    }
}
