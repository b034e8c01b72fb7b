/*
 * Passes log messages through a PCQueue whose onDequeued handler appends each one to a log file
 * and hands it to displayMessage. Reset, run by the constructor, enables file output only when a
 * flag file exists and names a new file. Start must run before Log; Stop ends and disposes the
 * queue.
 */
using System;
using System.Reflection;
using System.Threading;
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {
        public Action<string> displayMessage;
        private PCQueue<string> _logQueue { get; set; }

        private FileInfo _fileInfo { get; set; }

        private bool _logFile { get; set; }

        public SOLNOTECLogger()
        {
            Reset();
        }

        public void Log(string message)
        {
            // Messages logged before Start are dropped.
            _logQueue?.Enqueue(message);
        }

        public void Start()
        {
            _logQueue = new PCQueue<string>("logQueue", ThreadPriority.Lowest, 100);
            _logQueue.onDequeued += (s) =>
            {
                if (_logFile)
                {
                    // The file is opened and closed for every message.
                    using (StreamWriter w = _fileInfo.AppendText())
                    {
                        w.WriteLine(s);
                    }
                }
                displayMessage?.Invoke(s);
            };
        }

        public void Stop()
        {
            _logQueue?.Stop();
            _logQueue?.Dispose();
        }

        public void Reset()
        {
            string[] name = Assembly.GetExecutingAssembly().FullName.Split(',');
            // File output depends on this flag existing when Reset runs.
            FileInfo check = new FileInfo("/user/Data/ThirdParty/SOLNOTEC/EnableLogging.flag");
            _logFile = check.Exists;
            if (!_logFile) return;

            // Check that the logs directory exists
            DirectoryInfo dirInfo = new DirectoryInfo("/user/Data/ThirdParty/SOLNOTEC/logs/");
            if (!dirInfo.Exists) dirInfo.Create();

            //get log file info
            string LogFile = string.Format("{0}{1}-{2:s}.log", "/user/Data/ThirdParty/SOLNOTEC/logs/", name[0], DateTime.Now);
            _fileInfo = new FileInfo(LogFile);
        }
    }
}
