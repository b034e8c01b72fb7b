using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SOLNOTEC.Support
{
    //https://docs.microsoft.com/en-us/dotnet/api/system.io.fileinfo.appendtext?view=netframework-4.8

    /// <summary>
    /// Represents the <see cref="SOLNOTECLogger"/>
    /// </summary>
    public class SOLNOTECLogger
    {
        /// <summary>
        /// Gets or sets the displayMessage <see cref="Action"/>
        /// </summary>
        public Action<string> displayMessage;

        /// <summary>
        /// Represents the threadedQueue <see cref="PCQueue{string}"/>
        /// </summary>
        private PCQueue<string> threadedQueue;

        /// <summary>
        /// Represents the file <see cref="FileInfo"/>
        /// </summary>
        private FileInfo file;

        /// <summary>
        /// Represents the isEnabled <see cref="bool"/>
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="SOLNOTECLogger"/> class.
        /// </summary>
        public SOLNOTECLogger()
        {
            // Reset runs in the constructor, so whether logging is enabled is decided when the
            // object is created.
            this.Reset();
        }

        /// <summary>
        /// The Log
        /// </summary>
        /// <param name="message"> The message <see cref="string"/> </param>
        public void Log(string message)
        {
            // Messages logged before Start, or after the queue is gone, are dropped without
            // notice.
            this.threadedQueue?.Enqueue(message);
        }

        /// <summary>
        /// The Start
        /// </summary>
        public void Start()
        {
            // The queue name, its lowest thread priority and the value 100 are passed to PCQueue,
            // and each dequeued message goes to WriteLine.
            this.threadedQueue = new PCQueue<string>("LoggerQueue", ThreadPriority.Lowest, 100);
            this.threadedQueue.onDequeued += (message) => this.WriteLine(message);
        }

        /// <summary>
        /// The Stop
        /// </summary>
        public void Stop()
        {
            this.threadedQueue?.Stop();
            this.threadedQueue?.Dispose();
        }

        /// <summary>
        /// The Reset
        /// </summary>
        public void Reset()
        {
            // Create or Overwrite the file.
            var dllInfo = Assembly.GetExecutingAssembly().FullName.Split(',');
            FileInfo prevFile = new FileInfo("/user/Data/ThirdParty/SOLNOTEC/logs/" + dllInfo[0] + ".txt");

            // File logging is on only when a marker file named after the assembly, such as
            // logs/MyDriver.txt, already exists.
            this.isEnabled = prevFile.Exists;
            if (!this.isEnabled)
            {
                return;
            }

            DirectoryInfo logFolder = new DirectoryInfo("/user/Data/ThirdParty/SOLNOTEC/logs/");
            if (!logFolder.Exists)
            {
                logFolder.Create();
            }

            // Each Reset starts a new file whose name holds the assembly name and the current
            // DateTime text.
            string fileName = string.Format(@"{0}{1}_{2:yyyy-MM-dd_HH-mm-ss}.txt", "/user/Data/ThirdParty/SOLNOTEC/logs/", dllInfo[0], DateTime.Now);
            this.file = new FileInfo(fileName);
        }

        /// <summary>
        /// The WriteLine
        /// </summary>
        /// <param name="message"> The message <see cref="string"/> </param>
        private void WriteLine(string message)
        {
            if (this.isEnabled)
            {
                // The file is reopened for every message and closed afterwards, so each line is on
                // disk once written.
                using (StreamWriter sw = this.file.AppendText())
                {
                    sw.WriteLine(message);
                }
            }

            // displayMessage is called for every dequeued message, even when file logging is off.
            this.displayMessage?.Invoke(message);
        }
    }
}
