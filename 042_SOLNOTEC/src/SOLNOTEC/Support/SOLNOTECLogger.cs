/*
 * Writes log messages off the caller's thread: Log enqueues onto a lowest-priority PCQueue created
 * by Start, and the queue thread appends each message to a per-run file and passes it to
 * displayMessage. File output happens only if the logging directory existed when Reset ran.
 * Messages logged before Start are dropped.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {
        #region actions

        public Action<string> displayMessage = null;

        #endregion

        #region properties

        private PCQueue<string> _pcQueue = null;

        private FileInfo _logFile = null;

        private bool _loggingOn = false;

        #endregion

        public void Log(string message) { _pcQueue?.Enqueue(message); }
        public void Start()
        {
            _pcQueue = new PCQueue<string>($"SOLNOTEC_logger_task", ThreadPriority.Lowest);
            _pcQueue.onDequeued += _log;
        }
        public void Stop()
        {
            _pcQueue?.Stop();
            _pcQueue?.Dispose();
        }
        public void Reset()
        {
            string[] exAssemblyName = Assembly.GetExecutingAssembly().FullName.Split(',');

            DirectoryInfo loggingDirectory = new DirectoryInfo("/user/Data/ThirdParty/SOLNOTEC/logging/");
            _loggingOn = loggingDirectory.Exists;
            if (!_loggingOn) return;

            DirectoryInfo logsDirectory = new DirectoryInfo("/user/Data/ThirdParty/SOLNOTEC/logs/");
            if (!logsDirectory.Exists) logsDirectory.Create();

            // The name is the assembly's simple name, an underscore and the local start time to
            // the second as yyyyMMdd_HHmmss, ending in .log.
            string file = string.Format("{0}{1}_{2:yyyyMMdd_HHmmss}.log", "/user/Data/ThirdParty/SOLNOTEC/logs/", exAssemblyName[0], DateTime.Now);
            _logFile = new FileInfo(file);
        }
        public SOLNOTECLogger() { Reset(); }

        private void _log(string message)
        {
            if (_loggingOn)
            {
                // The file is opened, appended and closed for each message.
                using (StreamWriter sw = _logFile.AppendText())
                    sw.WriteLine(message);
            }
            displayMessage?.Invoke(message);
        }
    }
}
