/*
 * Negates a bool binding. Because ProvideValue returns the converter itself, it can also be
 * written inline as a XAML markup extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Extensions
{
    public class NotBooleanConverter: IMarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only bool targets are accepted; any other target type throws ArgumentException.
            if (targetType != typeof(bool))
            {
                throw new ArgumentException("Bad type conversion for NotBooleanConverter");
            }

            // Null or non-bool input counts as false, so it converts to true.
            bool val = false;
            if (value != null && value is bool)
            {
                val = (bool)value;
            }
            // Reverse boolean value
            return (!val); 
        }
        /// <summary>
        /// Negation undoes itself, so the reverse direction reuses Convert, including its bool-only
        /// check.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }


        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
