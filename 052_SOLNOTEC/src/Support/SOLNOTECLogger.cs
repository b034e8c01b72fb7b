/*
 * Writes log lines through a background queue to a per-run file and to a display callback. Reset
 * decides whether files are used, only when the SOLNOTEC data directory exists, and picks the file
 * name. Start creates the queue and hooks displayAndLogMessage to it. Log only enqueues, so lines
 * logged before Start are not written anywhere.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
/******************************************************************************/
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
/******************************************************************************/
namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {
        /// <summary>
        /// Called with every dequeued line, after the file write.
        /// </summary>
        public Action<string> displayMessage;

        private PCQueue<string> logQueue_;
        private FileInfo fileInfo_;
        private bool fileEnabled_;

        public SOLNOTECLogger()
        {
            Reset();
        }

        private PCQueue<string> logQueue
        {
            get
            {
                return this.logQueue_;
            }
            set
            {
                this.logQueue_ = value;
            }
        }
        private FileInfo fileInfo
        {
            get
            {
                return this.fileInfo_;
            }
            set
            {
                this.fileInfo_ = value;
            }
        }
        private bool fileEnabled()
        {
            return this.fileEnabled_;
        }
        private void fileEnabled(bool enable)
        {
            this.fileEnabled_ = enable;
        }
        public void Log(string message)
        {
            // Before Start the queue is null and the line is dropped.
            logQueue?.Enqueue(message);
        }

        public void Start()
        {
            logQueue = new PCQueue<string>($"SOLNOTECLogger", ThreadPriority.Lowest);

            // Each dequeued line is handed to displayAndLogMessage.
            logQueue.onDequeued += displayAndLogMessage;
        }
        public void Stop()
        {
            logQueue?.Stop();
            logQueue?.Dispose();
        }

        public void Reset()
        {
            // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so
            // element 0 is the simple name that starts the file name.
            string[] fullName = Assembly.GetExecutingAssembly().FullName.Split(',');

            var solnoTecDirectory = new DirectoryInfo(SOLNOTECFile.getSOLNOTECDirectory);
            fileEnabled(solnoTecDirectory.Exists);

            if (!fileEnabled()) // Where logger files are created
            {
                return;
            }

            var logDirectory = new DirectoryInfo(SOLNOTECFile.getSOLNOTECLogger);

            if (!logDirectory.Exists)
            {
                logDirectory.Create();
            }

            // The name includes DateTime.Now in a fixed format, so it holds no '/' or ':'.
            string filePath = $@"{SOLNOTECFile.getSOLNOTECLogger}{fullName[0]}_{DateTime.Now:yyyyMMdd_HHmmss}.log";

            fileInfo = new FileInfo(filePath);
        }

        void displayAndLogMessage(string message)
        {
            if (fileEnabled())
            {
                // AppendText creates the file on first use, and the using block closes it again
                // after each line.
                using (var sw = fileInfo.AppendText())
                {
                    sw.WriteLine(message);
                }
            }
            displayMessage?.Invoke(message);
        }

    }
}
