/*
 * Collects log messages through a producer-consumer queue and handles them on its worker, writing
 * each one as a line to a timestamped file and passing it to displayMessage. The constructor calls
 * Reset to choose the file, Start creates the queue and subscribes to it, and Stop ends and
 * disposes it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {
        public Action<string> displayMessage;
        public SOLNOTECLogger()
        {
            Reset();
        }

        private PCQueue<string> _logQueue;     //Thread queue used to handle the log
        private PCQueue<string> LogQueue { get => _logQueue; set => _logQueue = value; }

        private FileInfo _logFile;
        private FileInfo LogFile { get => _logFile; set => _logFile = value; }

        private bool _logging;
        private bool Logging { get => _logging; set => _logging = value; }

        public void Log(string message)
        {
            // Before Start the queue is null, so messages are dropped rather than queued.
            LogQueue?.Enqueue(message);
        }

        public void Start()
        {
            LogQueue = new PCQueue<string>("app-logger", ThreadPriority.Lowest);
            LogQueue.onDequeued += LogQueue_onDequeued;
        }

        public void Stop()
        {
            LogQueue?.Stop();
            LogQueue?.Dispose();
        }

        public void Reset()
        {
            var asm = Assembly.GetExecutingAssembly().FullName.Split(','); 
            var d = new DirectoryInfo("\\NVRAM\\Logging\\");
            // File output is on only when the base logging folder already exists; otherwise
            // messages reach only displayMessage.
            Logging = d.Exists;
            if (!Logging) return;

            var folder = new DirectoryInfo("\\NVRAM\\Logging\\SOLNOTECHttp");
            if (!folder.Exists)
            {
                folder.Create();
            }
            // asm[0] is the assembly's simple name, the part of FullName before the first comma,
            // so each Reset names a new file for the current time.
            var fileName = string.Format("{0}\\{1} -- {2:dd-MM-yy.hh.mm.ss}.log", ("\\NVRAM\\Logging\\SOLNOTECHttp"), asm[0], DateTime.Now);
            LogFile = new FileInfo(fileName);
        }

        private void LogQueue_onDequeued(string message)
        {
            if (Logging)
            {
                // The file is opened and closed for every message, so each line is on disk once
                // this handler returns.
                using(StreamWriter sw = LogFile.AppendText())
                {
                    sw.WriteLine(message);
                }
            }

            displayMessage?.Invoke(message);
        }
    }

}
