/*
 * Draws an arc whose size, colour and angles come from a LoadingIconViewModel assigned through the
 * ViewModel dependency property. When a view model is assigned, a handler on its PropertyChanged
 * asks for a redraw whenever StartAngle or EndAngle changes. OnRender then rebuilds the arc from
 * the current values on each pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MELTALIX.Search.WPF.ViewModels;


namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Interaction logic for LoadingIconView.xaml
    /// </summary>
    public partial class LoadingIconView : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                "ViewModel",
                typeof(LoadingIconViewModel),
                typeof(LoadingIconView),
                new PropertyMetadata(null, OnViewModelChanged)
                );

        public LoadingIconViewModel ViewModel
        {
            get { return (LoadingIconViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LoadingIconView control && e.NewValue is LoadingIconViewModel viewModel)
            {
                viewModel.PropertyChanged += (s,args) =>
                {
                    if(args.PropertyName == "StartAngle"|| args.PropertyName == "EndAngle")
                    {
                        // The redraw is posted to the application dispatcher at Send priority, so
                        // angle changes raised on another thread still invalidate on the UI
                        // thread. Nothing happens when there is no current application.
                        Application.Current?.Dispatcher?.BeginInvoke(new Action(() => control.InvalidateVisual()), System.Windows.Threading.DispatcherPriority.Send);
                    }
                };
            }
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (ViewModel == null) return;

            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            // The arc is inset by one line width from the view model's radius and is centred on
            // the control's actual size. For example, Radius 20 and LineWidth 4 give a drawn
            // radius of 16.
            var radius = ViewModel.Radius - ViewModel.LineWidth;

            var pen = new Pen(new SolidColorBrush(ViewModel.LineColor), ViewModel.LineWidth)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round
            };

            var startAngle = ViewModel.StartAngle;
            var endAngle = ViewModel.EndAngle;

            // IsLargeArc 判斷 (判斷角度差是否大於 π)
            bool isLargeArc = ((endAngle - startAngle + 2 * Math.PI) % (2 * Math.PI)) > Math.PI;

            // Angles are in radians from the positive x axis. Because screen y points down,
            // increasing angles move clockwise, which matches the Clockwise sweep of the segment.
            var startPoint = new Point(center.X + radius * Math.Cos(startAngle), center.Y + radius * Math.Sin(startAngle));
            var endPoint = new Point(center.X + radius * Math.Cos(endAngle), center.Y + radius * Math.Sin(endAngle));

            var figure = new PathFigure
            {
                StartPoint = startPoint,
                IsClosed = false
            };

            figure.Segments.Add(new ArcSegment(
                endPoint,
                new Size(radius, radius),
                0,
                isLargeArc,
                SweepDirection.Clockwise,
                true
            ));

            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);

            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
