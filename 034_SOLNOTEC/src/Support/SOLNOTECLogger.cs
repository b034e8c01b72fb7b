/*
 * Writes log messages through a background queue to a timestamped text file, and also passes them
 * to displayMessage. Reset chooses the file, Start creates the queue, and Log only enqueues, so
 * messages logged before Start or when no queue exists are dropped. Each dequeued message is
 * written by processMessage.
 */
using System;
using System.IO;
using System.Reflection;

namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {

        public Action<string> displayMessage;
       private PCQueue<string> messageQueue;
       private FileInfo file;
       private bool hasFile;

        public SOLNOTECLogger ()
        {
            Reset();
        }

        public void Log(string message)
        {
            messageQueue?.Enqueue(message); 
        }
       
       
        public void Start()
        {
           
           // Messages are handled by a low-priority consumer, and processMessage runs on the
           // queue's thread for each one.
           messageQueue = new PCQueue<string>("Queue", System.Threading.ThreadPriority.Lowest, 100);
           messageQueue.onDequeued += processMessage ;

        }
        public void Stop()
        {
         
            messageQueue?.Stop();
            messageQueue?.Dispose();
        }

        public void Reset()  
        {
            
            string[] locString = Assembly.GetExecutingAssembly().FullName.Split(','); // Device Identification
           
            // Checked with DirectoryInfo on the directory path, so hasFile is true when the
            // vendor data folder exists.
            var directory = new DirectoryInfo(SOLNOTECFile.getSOLNOTECDirectory);
            hasFile = directory.Exists; 
            // Without the vendor data directory, no log file is chosen. Messages are then only
            // passed to displayMessage.
            if(!hasFile) return;

            var logDirectory = new DirectoryInfo(SOLNOTECFile.getSOLNOTECLogger);
            if (!logDirectory.Exists) logDirectory.Create();
            
            // The file name is the assembly's simple name, a dash, and the local date and time as
            // yyyyMMdd-HHmmss. Each Reset call therefore starts a new file.
            string locFile = $@"{SOLNOTECFile.getSOLNOTECLogger}{locString[0]}-{DateTime.Now:yyyyMMdd-HHmmss}.txt";
            file = new FileInfo(locFile );
          }

        private void processMessage(string message)
        {

            if (hasFile)
            {
                // The file is opened for append, written and closed for every message. Nothing
                // stays open between messages, and each line is on disk once the using block ends.
                using (StreamWriter sw = file.AppendText())
                {
                    sw.WriteLine(message);
                }
            }

            displayMessage?.Invoke(message);
        }
    }
}
