/*
 * Drives a spinning arc for a loading indicator: a System.Timers.Timer ticks every 40 ms and
 * advances StartAngle and EndAngle, which a view binds along with Radius, LineWidth, LineColor and
 * GlobalAlpha. On each tick one end moves by the larger step and the other by the smaller. The
 * roles swap once the fast end nearly laps the slow one, so the arc alternately lengthens and
 * shortens as it turns. IsRunning starts and stops the timer.
 */
using System;
using System.Timers;
using System.Windows.Media;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class LoadingIconViewModel : ViewModelBase
    {
        private int _radius = 15;
        private int _lineWidth = 2;
        private Color _lineColor = Colors.White;
        private double _globalAlpha = 1.0f;
        private bool _invert = false;

        /// <summary>
        /// Per-tick increments in radians, the unit AddAngle wraps in; their difference sets how
        /// quickly the arc grows or shrinks on each tick.
        /// </summary>
        readonly double _biggerStep = 0.4487989505128276;
        readonly double _smallerStep = 0.20943951023931953;
        readonly int _updateInterval = 40;

        private double _startAngle;
        private double _endAngle;

        public int Radius {
            get => _radius;
            set
            {
                _radius = value;
                OnPropertyChanged("Radius");
            }
        }

        public int LineWidth { 
            get => _lineWidth;
            set
            {
                _lineWidth = value;
                OnPropertyChanged("LineWidth");
            }
        }

        public Color LineColor { 
            get => _lineColor; 
            set
            {
                _lineColor = value;
                OnPropertyChanged("LineColor");
            }
        }        

        public double GlobalAlpha { 
            get => _globalAlpha;
            set
            {
                _globalAlpha = value;
                OnPropertyChanged("GlobalAlpha");
            }
        }

        public bool IsRunning
        {
            get => _timer?.Enabled ?? false;
            set
            {
                if (value)
                    Start();
                else
                    Stop();
            }
        }

        readonly Timer _timer;

        public double StartAngle => _startAngle;

        public double EndAngle => _endAngle;

        public LoadingIconViewModel()
        {
            _timer = new Timer(_updateInterval);
            // Elapsed fires on a thread-pool thread, so the angle change notifications are raised
            // off the UI thread.
            _timer.Elapsed += (s, e) => ProgressOneStep();
        }

        private void ProgressOneStep()
        {
            double diff = 0.0;

            if (_invert)
            {
                _startAngle = AddAngle(_startAngle, _biggerStep);
                _endAngle = AddAngle(_endAngle, _smallerStep);

                diff = _endAngle - _startAngle;
            }
            else
            {
                _startAngle = AddAngle(_startAngle, _smallerStep);
                _endAngle = AddAngle(_endAngle, _biggerStep);

                diff = _startAngle - _endAngle;
            }

            // This swaps which end is fast once the fast end has wrapped round and sits less than
            // one big step behind the slow end. For example, in normal mode with start 1.0 and end
            // 0.7, diff is 0.3, under 0.4488, so from the next tick start moves faster.
            if ((diff > 0d) && (diff < _biggerStep))
            {
                _invert = !_invert;
            }

            OnPropertyChanged("StartAngle");
            OnPropertyChanged("EndAngle");
        }

        void Start()
        {
            _timer.Start();
        }

        void Stop()
        {
            _timer.Stop();
        }

        double AddAngle(double a, double b)
        {
            var c = a + b;
            // A single subtraction is enough because each step is far smaller than 2π, so the sum
            // never exceeds 4π.
            if (c > 2 * Math.PI)
                c -= 2 * Math.PI;
            return c;
        }
    }
}
