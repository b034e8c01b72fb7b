using System;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// A repeating poll: once started it calls onTimedout every given number of seconds until it is disposed or
    /// started again.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onTimedout;

        private SOLNOTECTimer _timer { get; set; }

        public void Start(int seconds)
        {
            onConsole?.Invoke($"SOLNOTECPolling Start {seconds}");
            _timer?.Dispose();
            _timer = new SOLNOTECTimer(seconds, true);
            _timer.onTimedout += () =>
            {
                try
                {
                    onTimedout?.Invoke();
                }
                catch (Exception ex)
                {
                    onException?.Invoke("SOLNOTECPolling onTimedout", ex);
                }
            };
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
