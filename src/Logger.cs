/*
 * Appends lines stamped with local time to the millisecond to <name>.log in the application base
 * directory; getLogger makes a new instance on every call, and one static lock shared by all
 * instances keeps concurrent writes from this process from interleaving.
 */
using System;
using System.IO;

namespace Provisioning_Utils
{
    public class Logger
    {
        static Object fileLock = new Object();

        private string logFile;

        private Logger(string name)
        {
            logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".log");
        }

        public static Logger getLogger(string name)
        {
            return new Logger(name);
        }

        public void write(string message)
        {
            lock (fileLock)
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }

        public void writeException(Exception exp)
        {
            // Exception.ToString gives the type, the message and the stack trace.
            write(exp.ToString());
        }
    }
}
