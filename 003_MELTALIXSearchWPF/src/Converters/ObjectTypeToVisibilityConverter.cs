using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MELTALIX.Search.WPF.Converters
{
    public class ObjectTypeToVisibilityConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string objectType)
            {
                if (objectType == "People" || objectType == "People with attribute")
                {
                    return Invert ? Visibility.Collapsed : Visibility.Visible;
                }

                if (objectType == "Vehicle")
                {
                    return Visibility.Collapsed;
                }

                if (objectType == "Vehicle with attribute")
                {
                    return Invert ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
