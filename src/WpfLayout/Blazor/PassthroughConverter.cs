/*
 * Returns every value unchanged in both directions. BindingTree uses the shared Instance when a
 * binding names no converter, so reader and writer do no conversion.
 */
using System.Windows.Data;

namespace WpfLayout.Blazor
{
    [ValueConversion(typeof(object), typeof(object))]
    public class PassthroughConverter: IValueConverter
    {
        public static PassthroughConverter Instance = new PassthroughConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
