using Crestron.SimplSharp;
using System;
using System.IO;
using System.Reflection;

namespace SOLNOTEC.Support {
  public class SOLNOTECLogger {
    public Action<string> displayMessage; 

    #region PCQueue queue
    PCQueue<string> queue
    {
      get { return _queue; }
      set { _queue = value; }
    }
    PCQueue<string> _queue;
    #endregion
    #region FileInfo logFile;
    FileInfo logFile
    {
      get { return _logFile; }
      set { _logFile = value; }
    }
    FileInfo _logFile;
    #endregion
    #region Boolean logActive
    bool logActive
    {
      get { return _logActive; }
      set { _logActive = value; }
    }
    bool _logActive;
    #endregion

    /// <summary>
    /// Reset runs in the constructor, but nothing is written until Start creates the queue; Log
    /// calls made before Start are dropped.
    /// </summary>
    public SOLNOTECLogger() {
      Reset();
    }

    public void Log(string message) {
      queue?.Enqueue(message);
    }

    public void Start() {
      queue = new PCQueue<string>("SimplSharp.SOLNOTEC.Support.Logger", System.Threading.ThreadPriority.Lowest);
      queue.onDequeued += write;
    }

    public void Stop() {
      queue?.Stop();
      queue?.Dispose();
    }

    /// <summary>
    /// File logging is on only when the SOLNOTEC root folder already exists; only the logs
    /// subfolder is created here.
    /// </summary>
    public void Reset() {
      string[] assemblyInfo = Assembly.GetExecutingAssembly().FullName.Split(',');
      DirectoryInfo root = new DirectoryInfo(SOLNOTECFile.getSOLNOTECDirectory);
      logActive = root.Exists;

      if (!logActive) return;
      DirectoryInfo log = new DirectoryInfo(SOLNOTECFile.getSOLNOTECLogger);
      if (!log.Exists) log.Create();

      // The file name is built from the assembly name and the current local time in a fixed
      // format, so it holds no '/' or ':'.
      string fileName = String.Format(@"{0}{1}_{2:yyyyMMdd_HHmmss}.log", SOLNOTECFile.getSOLNOTECLogger, assemblyInfo[0], DateTime.Now);
      this.logFile = new FileInfo(fileName);
    }

    /// <summary>
    /// Runs on the queue thread; the display callback fires even when file logging is off.
    /// </summary>
    void write(string message) {
      if(logActive) {
        using (var sw = this.logFile.AppendText())
          sw.WriteLine(message);
      }
      displayMessage?.Invoke(message);
    }
  }
}
