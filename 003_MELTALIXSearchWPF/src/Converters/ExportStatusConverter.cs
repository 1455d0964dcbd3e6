/*
 * Turns an export status into what an icon needs. ExportStatusToColorConverter picks a brush for
 * either the stroke or the fill, and ExportStatusToPathMultiConverter picks the shape by parsing a
 * path string from Constants. Both work one way only, and ConvertBack throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using MELTALIX.Search.WPF.Constants;

namespace MELTALIX.Search.WPF.Converters
{
    public class ExportStatusToColorConverter : IValueConverter
    {
        private static readonly Brush FolderBrush = new SolidColorBrush(Color.FromRgb(255, 204, 102));
        private static readonly Dictionary<Constants.Constants.ExportStatus, Brush> StrokeBrushes = new Dictionary<Constants.Constants.ExportStatus, Brush>
        {
            { Constants.Constants.ExportStatus.Checkmark, Brushes.Green },
            { Constants.Constants.ExportStatus.Cross, Brushes.Red },
        };
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an ExportStatus, or a parameter that is not an ExportColorType,
            // falls back to black.
            if (!(value is Constants.Constants.ExportStatus status && parameter is ExportColorType type))
                return Brushes.Black;

            // Folder is checked before the color type, so it gets the same amber brush for both
            // stroke and fill.
            if (status == Constants.Constants.ExportStatus.Folder)
                return FolderBrush;

            // Every other status gets a transparent fill; for example, Checkmark with Fill yields
            // Transparent, not green.
            if (type == ExportColorType.Fill)
                return Brushes.Transparent;

            // None has no entry in StrokeBrushes, so its stroke falls through to black.
            if (type == ExportColorType.Stroke && StrokeBrushes.ContainsKey(status))
                return StrokeBrushes[status];

            return Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ExportStatusToPathMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With fewer than two inputs, Binding.DoNothing leaves the target value unchanged.
            if (values == null || values.Length < 2)
                return Binding.DoNothing;

            // values[0] is the pressed flag, and anything that is not a true bool, null included,
            // counts as not pressed.
            bool isPressed = values[0] is bool pressed && pressed;

            if (values[1] is Constants.Constants.ExportStatus status)
            {
                switch (status)
                {
                    case Constants.Constants.ExportStatus.Checkmark:
                        return Geometry.Parse(Constants.Constants.ExportGeometry.Checkmark);

                    case Constants.Constants.ExportStatus.Cross:
                        return Geometry.Parse(Constants.Constants.ExportGeometry.Cross);

                    case Constants.Constants.ExportStatus.Folder:
                        return Geometry.Parse(isPressed ? Constants.Constants.ExportGeometry.FolderPressed : Constants.Constants.ExportGeometry.Folder);
                }
            }

            // None, and any value that is not a status, gives an empty geometry, so no shape is
            // drawn.
            return Geometry.Empty;
        }
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
