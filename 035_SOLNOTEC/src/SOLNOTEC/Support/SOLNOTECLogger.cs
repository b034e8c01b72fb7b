/*
 * A queued logger. Log puts messages on a lowest-priority PCQueue, and its thread appends each one
 * to a file (when file logging is on) and then passes it to displayMessage. Start must be called
 * before Log, because messages logged while messageQueue is null are dropped.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {
        public Action<string> displayMessage;

        private PCQueue<string> messageQueue;
        private FileInfo solnotecLogFile;
        private bool fileLoggingEnabled;

        public SOLNOTECLogger()
        {
            Reset();
        }

        public void Log(string message)
        {
            messageQueue?.Enqueue(message);
        }

        public void Start()
        {
            this.messageQueue = new PCQueue<string>(Strings.message4, System.Threading.ThreadPriority.Lowest);
            this.messageQueue.onDequeued += enQueued;
        }

        public void Stop()
        {
            this.messageQueue?.Stop();
            this.messageQueue?.Dispose();
        }

        public void Reset()
        {
            var versions = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',');
            // File logging is on only while this flag file exists; its contents are never read.
            // The check happens on each Reset.
            var loggingFlagFile = new FileInfo(Strings.message5);

            this.fileLoggingEnabled = loggingFlagFile.Exists;

            if (!this.fileLoggingEnabled) return;

            var logDirectoryPath = Strings.message12;

            DirectoryInfo solnotecLogDirectory = new DirectoryInfo(logDirectoryPath);
            if (!solnotecLogDirectory.Exists)
            {
                solnotecLogDirectory.Create();
            }

            // message1 is used as a format string with DateTime.Now as {0}, so the time it
            // specifies is placed in the file name.
            var filename = string.Format(logDirectoryPath + versions[0] + Strings.message1, DateTime.Now);
            this.solnotecLogFile = new FileInfo(filename);
        }

        private void enQueued(string message)
        {
            if (this.fileLoggingEnabled)
            {
                // The file is opened and closed for each message. AppendText creates it if it is
                // missing.
                using (StreamWriter sw = this.solnotecLogFile.AppendText())
                {
                    sw.WriteLine(message);
                }
            }

            displayMessage?.Invoke(message);
        }
    }
}
