/*
 * Looks up a localized string by key through the language resources, for one-way bindings.
 */
using System;
using System.Windows.Data;
using Localization.Languages;

namespace SetupTSE.Utils.Converters
{
    class StringToResourceConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string stringKey)
            {
                // The culture argument is not passed on, so the lookup uses the current UI
                // culture; a missing key comes back as null.
                return Resources.ResourceManager.GetString(stringKey);
            }
            throw new ArgumentException("Value must be string.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back to the source always throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
