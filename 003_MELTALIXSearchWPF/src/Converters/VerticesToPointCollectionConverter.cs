using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Converters
{
    /// <summary>
    /// Vertices to the points of a Polyline or Polygon; bound to "Vertices", it redraws on each change notification.
    /// </summary>
    public class VerticesToPointCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var vertices = value as IEnumerable<VertexViewModel>;
            return vertices == null ? new PointCollection() : new PointCollection(vertices.Select(v => v.Point));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
