using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// <para>A simple logger intended to track and group log messages based on the thread.</para>
    /// </summary>
    public class SOLNOTECLogger
    {
        #region Members
        /// <summary>
        /// <para>This interface receives each dequeued message for display.</para>
        /// </summary>
        public Action<string> displayMessage;
        private PCQueue<string> _PCQueue;
        private FileInfo _FileLogger;
        private bool _FileExists;
        #endregion
        #region Constructor / Destructor
        /// <summary>
        /// <para>A simple logger intended to track and group log messages based on the thread.</para>
        /// </summary>
        public SOLNOTECLogger()
        {
            // Only the log file target is chosen here. The queue does not exist until Start, so
            // Log calls before Start are dropped.
            Reset();
        }
        /// <summary>
        /// <para>Serves the internal private producer-consumer thread safe queue field.</para>
        /// </summary>
        /// <value>PCQueue{string}</value>
        private PCQueue<string> PCQueue
        {
            get
            {
                return _PCQueue;
            }
            set
            {
                _PCQueue = value;
            }
        }
        /// <summary>
        /// <para>Serves the internal private file information field pointing to the logger file.</para>
        /// </summary>
        /// <value>FileInfo</value>
        private FileInfo FileLogger
        {
            get
            {
                return _FileLogger;
            }
            set
            {
                _FileLogger = value;
            }
        }
        /// <summary>
        /// <para>Serves the internal flag if the configured logger file exists.</para>
        /// </summary>
        /// <value>bool</value>
        private bool FileExists
        {
            get
            {
                return _FileExists;
            }
            set
            {
                _FileExists = value;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// <para>This method will push a message into the queue to be displayed and written to the logger file.</para>
        /// </summary>
        /// <param name="message">This field is the message echoed within the framework</param>
        /// <returns></returns>
        public void Log(string message)
        {
            PCQueue?.Enqueue(message);
        }
        /// <summary>
        /// <para>This method will initialize the producer-consumer thread safe queue.</para>
        /// </summary>
        /// <returns></returns>
        public void Start()
        {
            PCQueue = new PCQueue<string>("Thread Logger", ThreadPriority.Lowest, 100);
            // Each dequeued item goes to LogMessage.
            PCQueue.onDequeued += LogMessage;
        }
        /// <summary>
        /// <para>This method will stop the producer-consumer thread safe queue.</para>
        /// </summary>
        public void Stop()
        {
            PCQueue?.Stop();
            PCQueue?.Dispose();
        }
        /// <summary>
        /// <para>This method will reset the logger file.</para>
        /// </summary>
        public void Reset()
        {
            // The first part of the full name is the simple assembly name. For example "MyLib,
            // Version=..." gives "MyLib".
            var assembly = Assembly.GetExecutingAssembly().FullName.Split(',');
            // File logging is opt-in: it runs only when a file named debug.logger exists in the
            // current working directory.
            var logFile = new FileInfo("debug.logger");
            FileExists = logFile.Exists;
            if (!FileExists)
            {
                return;
            }
            var dirLogger = new DirectoryInfo("debug");
            if (!dirLogger.Exists)
            {
                dirLogger.Create();
            }
            // The name is the simple assembly name followed by the local date and time to the
            // second. Two Reset calls within the same second therefore share one file.
            var filePath = string.Format("{0}/{1}.{2:yyyyMMdd.HHmmss}.log", "debug", assembly[0], DateTime.Now);
            FileLogger = new FileInfo(filePath);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// <para>This method will display the message and if the file exists will write to the file.</para>
        /// </summary>
        /// <param name="message">This field is the message to be echoed</param>
        private void LogMessage(string message)
        {
            // FileExists is fixed by the last Reset, so adding or removing debug.logger later has
            // no effect until Reset runs again.
            if (FileExists)
            {
                // The file is opened and closed for every message. AppendText creates it on first
                // use.
                using (StreamWriter sw = FileLogger.AppendText())
                {
                    sw.WriteLine(message);
                }
            }
            // Display comes after the file write, so an exception while writing stops the message
            // from being displayed.
            displayMessage?.Invoke(message);
        }
        #endregion
    }
}
