/*
 * Offers warnings, errors and fatal errors as one shared instance. Each public method funnels into
 * Write, which hands the level, method, message and exception to a LogWriter of kind "error".
 * Write then echoes the first line of the result to standard error. The file therefore keeps full
 * exception details, while the console gets one line per entry.
 */
using System;
using System.Reflection;

namespace Lorvolin.LoggerIF
{
    /// <summary>
    /// The error log: warnings, errors and fatal errors, written to
    /// Path.GetTempPath()/Lorvolin/&lt;program&gt;.error.log and to standard error.
    /// </summary>
    public sealed class ErrorLog
    {
        #region Private Attributes
        /// <summary>
        /// Created eagerly; the private constructor keeps this the only instance.
        /// </summary>
        private static readonly ErrorLog instance = new ErrorLog();
        /// <summary>
        /// The writer is of kind "error", so the file is separate from the debug log and has its
        /// own lock.
        /// </summary>
        private readonly LogWriter writer = new LogWriter("error");
        #endregion

        #region Constructors
        private ErrorLog()
        {
        }
        #endregion

        #region Public properties
        public static ErrorLog Instance
        {
            get { return instance; }
        }
        #endregion

        #region Public methods
        public void Warning(MethodBase method, string message)
        {
            Write("WARNING", method, message, null);
        }

        public void Warning(MethodBase method, string message, Exception exception)
        {
            Write("WARNING", method, message, exception);
        }

        public void Error(MethodBase method, string message)
        {
            Write("ERROR", method, message, null);
        }

        public void Error(MethodBase method, string message, Exception exception)
        {
            Write("ERROR", method, message, exception);
        }

        public void Fatal(MethodBase method, string message, Exception exception)
        {
            Write("FATAL", method, message, exception);
        }
        #endregion

        #region Private methods
        private void Write(string level, MethodBase method, string message, Exception exception)
        {
            // The file is written first. LogWriter returns the line even when the file could not
            // be written, so the console echo still happens.
            string line = writer.Write(level, method, message, exception);
            // An IOException from the console is swallowed, so a failing standard-error stream
            // does not break the caller.
            try
            {
                // The console gets the first line; the log file keeps the stack trace.
                Console.Error.WriteLine(line.Split('\n')[0].TrimEnd('\r'));
            }
            catch (System.IO.IOException)
            {
            }
        }
        #endregion
    }
}
