/*
 * Chooses a button style by a bool: true gives the key with a Light suffix, and any other value
 * gives the base key.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MELTALIX.Search.WPF.Converters
{
    public class SearchModeThemeStyleConverter : IValueConverter
    {
        /// <summary>
        /// Being static, the dictionary is loaded once from the assembly's pack URI and shared by
        /// all instances.
        /// </summary>
        private static readonly ResourceDictionary _styleDictionary = new ResourceDictionary
        {
            Source = new Uri("pack://application:,,,/MELTALIX.Search.WPF;component/ResourcesDictionaries/SearchModeButtonStyle.xaml", UriKind.RelativeOrAbsolute)
        };

        public Style GetStyle(string styleName)
        {
            // A key that is missing, or a resource that is not a Style, yields null through the as
            // cast.
            return _styleDictionary[styleName] as Style;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string styleKey = "SearchModeButtonStyle";
            if (value is bool isOn)
            {
                if (isOn)
                    styleKey = styleKey + "Light";
            }

            return GetStyle(styleKey);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
