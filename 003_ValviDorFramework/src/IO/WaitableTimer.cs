using System.Threading;

namespace ValviDor.Framework.IO
{
    /// <summary>
    /// A one-shot timer whose Event is signalled when the time set by Start has elapsed.
    /// </summary>
    public class WaitableTimer
    {
        private readonly ManualResetEvent _event = new ManualResetEvent(false);
        private readonly object _lock = new object();
        private Timer _timer;
        /// <summary>
        /// Counts Start and Stop calls, so a callback from an earlier arming does not signal.
        /// </summary>
        private int _generation;

        public WaitHandle Event
        {
            get { return _event; }
        }

        /// <summary>
        /// Resets the event and (re-)arms the timer to signal it once after ms milliseconds.
        /// </summary>
        public void Start(int ms)
        {
            lock (_lock)
            {
                Cancel();
                int generation = _generation;
                _timer = new Timer(delegate
                {
                    lock (_lock)
                    {
                        if (generation == _generation)
                            _event.Set();
                    }
                }, null, ms, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Cancels the timer and leaves the event unsignalled.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
                Cancel();
        }

        private void Cancel()
        {
            _generation++;
            if (_timer != null)
                _timer.Dispose();
            _timer = null;
            _event.Reset();
        }
    }
}
