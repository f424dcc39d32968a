using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RalriNia.View.Controls
{
    /// <summary>
    /// Shows the time left as hh:mm:ss, counted down each second from Hours, Minutes and Seconds as
    /// set before it loads; at zero it stops and raises CountdownFinished.
    /// </summary>
    public class CountdownTimerControl : TextBlock
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private TimeSpan _left;

        public int Hours { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }

        public event EventHandler CountdownFinished;

        public CountdownTimerControl()
        {
            Loaded += (s, e) => { _left = new TimeSpan(Hours, Minutes, Seconds); Show(); };
            Unloaded += (s, e) => _timer.Stop();
            _timer.Tick += (s, e) => { _left -= _timer.Interval; Show(); };
        }

        private void Show()
        {
            if (_left <= TimeSpan.Zero)
            {
                _left = TimeSpan.Zero;
                _timer.Stop();
                CountdownFinished?.Invoke(this, EventArgs.Empty);
            }
            else
                _timer.Start();
            Text = $"{(int)_left.TotalHours:00}:{_left.Minutes:00}:{_left.Seconds:00}";
        }
    }
}
