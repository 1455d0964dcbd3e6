/*
 * Observable wrapper for a point with an index; setting Point always raises change notification,
 * even when the value is unchanged.
 */
using System;
using System.Windows;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class VertexViewModel : ViewModelBase
    {
        Point point;
        public Point Point
        {
            get
            {
                return point;
            }
            set
            {
                point = value;
                OnPropertyChanged(nameof(Point));
            }
        }
        public int Index { get; set; }
    }
}
