using System;
using System.IO;
using System.Threading;
using System.Reflection;


namespace SOLNOTEC.Support {
    public class SOLNOTECLogger {
        public Action<string> displayMessage;
        private PCQueue<string> _queue;
        private FileInfo _file;
        private bool directoryGood;

        public SOLNOTECLogger() {
            this.Reset();
        }
        public void Log(string message) {
            this._queue?.Enqueue(message);
        }
        public void Start() {
            this._queue = new PCQueue<string>("logger", ThreadPriority.Lowest);
            this._queue.onDequeued += this.callback;
        }
        public void Stop() {
            this._queue?.Stop();
            this._queue?.Dispose();
        }
        public void Reset() {
            string[] reflectionParts = Assembly.GetExecutingAssembly().FullName.Split(',');
            var dataDirectory = new DirectoryInfo(@"\user\Data");

            this.directoryGood = dataDirectory.Exists;

            if (!this.directoryGood) return;

            var directory = new DirectoryInfo(@"\user\Data\logs");
            if (!directory.Exists) {
                directory.Create();
            }

            // The name is the assembly name, a space, and the current time as yyyyMMdd_HHmmss,
            // with no extension.
            string filename = $@"\user\Data\logs\{reflectionParts[0]} {DateTime.Now:yyyyMMdd_HHmmss}";
            this._file = new FileInfo(filename);
        }
        private void callback(string message) {
            if (this.directoryGood) {
                using (StreamWriter writer = this._file.AppendText()) {
                    writer.WriteLine(message);
                }
            }
            displayMessage?.Invoke(message);
        }
    }
}
