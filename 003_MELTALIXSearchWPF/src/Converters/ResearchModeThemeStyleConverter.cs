/*
 * Maps a bool to a button Style from a shared resource dictionary: true selects the light variant,
 * and anything else selects the base style.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MELTALIX.Search.WPF.Converters
{
    public class ResearchModeThemeStyleConverter : IValueConverter
    {
        /// <summary>
        /// Static, so the dictionary is built once and shared by all instances.
        /// </summary>
        private static readonly ResourceDictionary _styleDictionary = new ResourceDictionary()
        {
            Source = new Uri("pack://application:,,,/MELTALIX.Search.WPF;component/ResourcesDictionaries/ReSearchModeButtonStyle.xaml", UriKind.RelativeOrAbsolute)
        };

        public Style GetStyle(string styleName)
        {
            // Yields null if the entry is missing or is not a Style.
            return _styleDictionary[styleName] as Style;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string styleName = "ReSearchModeButtonStyle";
            // Null, non-bool or false keeps the base name.
            if (value is bool isLight && isLight)
            {
                styleName += "Light";
            }
            return GetStyle(styleName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
