/*
 * Shows or hides an element according to the object type string bound to it, compared with the
 * type names in SearchCriteriaData.ObjectType.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.Converters
{
    public class ObjectTypeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Invert only swaps the result for the people types and the vehicle-with-attribute type;
        /// plain Vehicle and unknown strings stay collapsed either way.
        /// </summary>
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string objectType)
            {
                if (objectType == SearchCriteriaData.ObjectType.People || objectType == SearchCriteriaData.ObjectType.PeopleWithAttribute)
                {
                    return Invert ? Visibility.Collapsed : Visibility.Visible;
                }

                if (objectType == SearchCriteriaData.ObjectType.Vehicle)
                {
                    return Visibility.Collapsed;
                }

                if (objectType == SearchCriteriaData.ObjectType.VehicleWithAttribute)
                {
                    return Invert ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // Values that are not strings, null included, are collapsed.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
