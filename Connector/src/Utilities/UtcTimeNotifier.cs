using System;
using System.Threading;

namespace Utilities
{
    /// <summary>
    /// Gives the callback the UTC time at once on Start and then every second until Close.
    /// </summary>
    public class UtcTimeNotifier
    {
        private readonly Action<DateTime> _callback;
        private Timer _timer;

        public UtcTimeNotifier(Action<DateTime> callback)
        {
            _callback = callback;
        }

        public void Start()
        {
            _callback(DateTime.UtcNow);
            _timer = new Timer(state => _callback(DateTime.UtcNow), null, 1000, 1000);
        }

        public void Close()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
