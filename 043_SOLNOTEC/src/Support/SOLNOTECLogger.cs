/*
 * Passes log messages through a queue to LogMessage, which appends each one to a file and hands it
 * to displayMessage. Reset runs at construction and turns file output on only when debug.txt
 * exists in the working directory; it then names the file after the assembly and the current day.
 * Log drops messages until Start creates the queue, and Stop ends the queue.
 */
using System;
using System.Reflection;
using Crestron.SimplSharp;
using System.Threading;
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECLogger
    {
        public Action<String> displayMessage;

        PCQueue<string> loggerQueue;

        FileInfo fileToWrite;

        bool writeToFile;

        public SOLNOTECLogger()
        {
            this.Reset();
        }
        public void Log(string message)
        {
            this.loggerQueue?.Enqueue(message);
        }

        public void Start()
        {
            this.loggerQueue = new PCQueue<string>("Logger",ThreadPriority.Lowest,100);
            this.loggerQueue.onDequeued += this.LogMessage;
        }

        public void Stop()
        {
            this.loggerQueue?.Stop();
            this.loggerQueue?.Dispose();
        }

        public void Reset()
        {
            string[] assemblyArray = Assembly.GetExecutingAssembly().FullName.Split(',');

            FileInfo destFile ;
            destFile = new FileInfo("debug.txt");
            this.writeToFile = destFile.Exists;

            if (!this.writeToFile)
            {
                return;
            }
            
            String folderPath = "\\";
            DirectoryInfo outputDirectory = new DirectoryInfo(folderPath);

            if (!outputDirectory.Exists)
            {
                outputDirectory.Create();
            }
            // The file name is the assembly's simple name plus the day, e.g. an assembly named Foo
            // gives \Foo_yyyyMMdd.txt with the digits filled in. The name is fixed here, so a long
            // run keeps writing to the first day's file until Reset runs again.
            string filename = string.Format("{0}{1}_{2:yyyyMMdd}.txt", folderPath, assemblyArray[0], DateTime.Now);

            this.fileToWrite = new FileInfo(filename);
        }

        private void LogMessage(string message)
        {
            if (this.writeToFile)
            {
                // The file is opened and closed for each message, so every line reaches the file
                // as soon as it is written.
                using (StreamWriter writer = this.fileToWrite.AppendText())
                {
                    writer.WriteLine(message);
                }
            } 
            this.displayMessage?.Invoke(message);
        }
    }
}
