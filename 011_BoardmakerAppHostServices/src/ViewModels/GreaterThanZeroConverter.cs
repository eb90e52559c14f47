/*
 * A binding converter that turns a number into whether it is greater than zero.
 */
using System;
using System.Globalization;
using AppHostServices = Boardmaker.AppHostServices;

namespace Boardmaker.AppHostServices.ViewModels
{
    public class GreaterThanZeroConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double counts: an int 5, a null or NaN all give false.
            return value is double doubleValue && doubleValue > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
