using System;
using System.IO;

namespace RenriLix
{
    /// <summary>
    /// Appends each message with its time and level to one file. A message whose level is above
    /// DebugLevel is dropped.
    /// </summary>
    public class Log
    {
        public enum LogLevel
        {
            ERROR = 0,
            INFO = 1,
            VERBOSE = 2
        }

        private string fileName;
        private object sync = new object();

        public LogLevel DebugLevel = LogLevel.INFO;

        public Log(string fileName)
        {
            this.fileName = fileName;
        }

        public void send(string message)
        {
            send(LogLevel.INFO, message);
        }

        public void send(string format, params object[] args)
        {
            send(LogLevel.INFO, format, args);
        }

        /// <summary>
        /// The message is formatted only when arguments are given, so a plain text may hold braces.
        /// </summary>
        public void send(LogLevel level, string format, params object[] args)
        {
            if (level > DebugLevel)
            {
                return;
            }
            string message = args.Length > 0 ? String.Format(format, args) : format;
            lock (sync)
            {
                File.AppendAllText(fileName, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}",
                    DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
