using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Welnemex.K3000UninstallCleanUpUtility
{
    public class LogWriter
    {
        private static LogWriter instance;
        private static Queue<Log> logQueue;

        private LogWriter() { }

        /// <summary>
        /// Returns the LogWriter Singleton
        /// </summary>
        public static LogWriter Instance
        {
            get
            {
                // logQueue is created together with the singleton, so WriteToLog must be reached
                // through Instance; before that the lock target is null.
                if (instance == null)
                {
                    instance = new LogWriter();
                    logQueue = new Queue<Log>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Log Severity levels so that you can categorize the detail you
        /// require from the log
        /// </summary>
        public enum LogEventType
        {
            DEBUG,
            VERBOSE,
            INFO,
            ERROR,
            EXCEPTION,
            OFF
        }

        // Directory into which to log the file. Default is Program Data
        private static string _logDir = @"c:\programdata\";

        // Defalut File name into which to log the file
        private static string _logFile = "K3Cleaner.Log";

        // If logqueue is not filled then after 5 minutes it will automatically flushed
        private static int _maxLogAge = 300; //Seconds

        // Maximum number of queued record after which queue will flushed.
        private static int _queueSize = 500;

        // Last time the queue was flushed.
        private static DateTime _lastFlushed = DateTime.Now;

        /// <summary>
        /// Destructor: Flushes the log when the Object expires
        /// </summary>
        ~LogWriter()
        {
            // Writes entries still queued when the singleton is finalized. Otherwise a queue below
            // both the size and age thresholds is never written.
            FlushLog();
        }


        /// <summary>
        /// Returns the fully qualified path/name of the log file
        /// </summary>
        public static string LogFileName
        {
            get
            {
                return Path.Combine(_logDir, _logFile);
            }
        }

        /// <summary>
        /// This function Allows configuration of the logger with the
        /// directory and filename into which it should log information.
        /// </summary>
        /// <param name="logDir"> directory into which to log the file</param>
        /// <param name="logFile"> File name into which to log the file</param>
        public void ConfigureLogger(string logDir, string logFile)
        {
            if (string.IsNullOrEmpty(logDir) || string.IsNullOrEmpty(logFile))
            {
                throw new ArgumentException("The directory or filename of the log file cannot be null or empty.");
            }
            // The new path also applies to entries already queued, because the file is chosen only
            // at flush time.
            _logDir = logDir;
            _logFile = logFile;
        }

        /// <summary>
        /// This function enqueues the message in a queue which gets flushed to the 
        /// file when either some time has passed or the queue size has reached a 
        /// certain count
        /// </summary>
        /// <param name="eventType">Seveiry level of the messsage to be logged</param>
        /// <param name="format">Formant string for the log messsage</param>
        /// <param name="list">The parameter of the log message</param>
        public void WriteToLog(LogEventType eventType, string format, params object[] list)
        {
            // The lock covers both enqueueing and flushing, so two callers never dequeue from the
            // queue at once.
            lock (logQueue)
            {
                var log = new Log(eventType, format, list);

                // Enqueue the log into the log queue
                logQueue.Enqueue(log);

                // Flush immediately if
                //      we have reached the queue size
                //      or if it is  time for periodic flush
                if (logQueue.Count >= _queueSize || DoPeriodicFlush())
                {
                    // A flush empties the whole queue. With the values above, this happens on the
                    // 500th queued entry or on the first entry written 300 seconds or more after
                    // the last periodic flush.
                    FlushLog();
                }
            }
        }

        /// <summary>
        /// This function returns true if it is time to do periodioc flush
        /// </summary>
        /// <returns>true/false</returns>
        private bool DoPeriodicFlush()
        {
            TimeSpan timeSinceLastFlush = (DateTime.Now - _lastFlushed);
            if (timeSinceLastFlush.TotalSeconds >= _maxLogAge)
            {
                // Only this periodic path resets the timestamp; a flush caused by queue size
                // leaves it unchanged.
                _lastFlushed = DateTime.Now;
                return true;
            }
            return false;
        } // end doPeriodicFlush()

        /// <summary>
        /// Empties the log queue into the daily log file(s).
        /// </summary>
        private void FlushLog()
        {
            string currentFile = string.Empty;
            StreamWriter logStream = null;
            try
            {
                // Make sure directory exists
                if (!Directory.Exists(_logDir))
                {
                    Directory.CreateDirectory(_logDir);
                }

                // Loop through all items in the queue
                while (logQueue.Count > 0)
                {
                    var log = logQueue.Dequeue();

                    // See if the log is ready to be written to another day
                    string logExtension = Path.GetExtension(_logFile);
                    string logName = Path.GetFileNameWithoutExtension(_logFile);
                    // With "K3Cleaner.Log" this gives "K3Cleaner_" followed by the eight-digit
                    // date and ".Log", so each day has its own file.
                    string computedLogName = string.Format("{0}_{1}{2}", logName, log.LogDate, logExtension);

                    // Build the fully qualified path/file name of this log file.
                    // The daily file is refreshed in case
                    //  (1) it just started, currentFile = string.Empty or 
                    //  (2) new day
                    string computedLogFile = Path.Combine(_logDir, computedLogName);

                    // Queued entries can span a change of date. The stream moves to the next file
                    // only when the computed name changes; otherwise the open stream is reused.
                    if (!computedLogFile.Equals(currentFile))
                    {
                        if (logStream != null)
                        {
                            logStream.Close();
                        }

                        currentFile = computedLogFile;
                        FileStream fsLogfile;
                        bool createdLogFile = true;
                        try
                        {
                            // CreateNew fails when the file exists, which shows whether this call
                            // created it. Only a newly created file gets its access rules changed
                            // below.
                            fsLogfile = File.Open(computedLogFile, FileMode.CreateNew, FileAccess.Write);
                        }
                        catch (IOException)
                        {
                            if (!File.Exists(computedLogFile))
                            {
                                // An IOException for a file that still does not exist is a
                                // different failure. It is rethrown and swallowed by the outer
                                // handler, which loses the entry just dequeued and leaves later
                                // entries queued.
                                throw;
                            }
                            fsLogfile = File.Open(computedLogFile, FileMode.Append, FileAccess.Write);
                            createdLogFile = false;
                        }

                        logStream = new StreamWriter(fsLogfile);

                        //Write access is required due to the multiple users writing to this file. 
                        if (createdLogFile && Environment.OSVersion.Platform == PlatformID.Win32NT)
                        {
                            GrantFullAccessToEveryone(computedLogFile);
                        }

                    }

                    // Record event type and message 
                    logStream.WriteLine(string.Format("{0} - {1} - [{2}]\t{3}", log.LogDate, log.LogTime, log.EventType.ToString(), log.Message));
                }

                // Closing here writes out the buffered lines. The finally block disposes the same
                // writer again, which StreamWriter permits.
                if (logStream != null)
                {
                    logStream.Close();
                    logStream.Dispose();
                }


            }
            catch (IOException)
            {
                // Do nothing
            }
            finally
            {
                // Releases the file after a failed write or grant too; disposing closes it even
                // when its last flush fails, and that failure is ignored as above.
                try
                {
                    if (logStream != null)
                    {
                        logStream.Dispose();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// As a PSU, when we are running an unattended upgrade we are running as SYSTEM. This causes
        /// log messages coming from users to cause an access denied issue. 
        /// </summary>
        /// <param name="logFileFQN"></param>
        private void GrantFullAccessToEveryone(string logFileFQN)
        {
            var computerLogInfo = new DirectoryInfo(logFileFQN);
            var computerLogInfoAcl = computerLogInfo.GetAccessControl();

            // WorldSid is the well-known Everyone group, so every local account is granted read
            // and write on the file.
            SecurityIdentifier worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            computerLogInfoAcl.AddAccessRule(new FileSystemAccessRule(
                worldSid, FileSystemRights.Read | FileSystemRights.Write | FileSystemRights.Synchronize,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.NoPropagateInherit, AccessControlType.Allow));

            computerLogInfo.SetAccessControl(computerLogInfoAcl);
        }

    }
}
