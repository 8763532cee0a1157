/*
 * Offers the program's trace log as one shared instance. Enter, Exit, Info and Error each pass a
 * level tag, the calling method and an optional text to a LogWriter of kind "debug". That writer
 * builds the line and appends it to the debug file.
 */
using System;
using System.Reflection;
using System.Text;

namespace Lorvolin.LoggerIF
{
    /// <summary>
    /// The trace log: method entry and exit and informational lines, written to
    /// Path.GetTempPath()/Lorvolin/&lt;program&gt;.debug.log.
    /// </summary>
    public sealed class DebugLog
    {
        #region Private Attributes
        /// <summary>
        /// Created eagerly; the private constructor keeps this the only instance.
        /// </summary>
        private static readonly DebugLog instance = new DebugLog();
        /// <summary>
        /// The writer is of kind "debug", so the file name ends in ".debug.log" and has its own
        /// lock, apart from ErrorLog's file.
        /// </summary>
        private readonly LogWriter writer = new LogWriter("debug");
        #endregion

        #region Constructors
        private DebugLog()
        {
        }
        #endregion

        #region Public properties
        public static DebugLog Instance
        {
            get { return instance; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Passes no message, so the line ends with the method's type and name.
        /// </summary>
        public void Enter(MethodBase method)
        {
            writer.Write("ENTER", method, null, null);
        }

        public void Exit(MethodBase method)
        {
            writer.Write("EXIT", method, null, null);
        }

        /// <summary>
        /// Writes the values separated by blanks (null as "null").
        /// </summary>
        public void Info(MethodBase method, params object[] values)
        {
            // Joins the values into one message. For example, values ("Language changed to", "de")
            // become "Language changed to de".
            StringBuilder message = new StringBuilder();
            // A null array gives an empty message, and LogWriter then omits the message part.
            if (values != null)
            {
                foreach (object value in values)
                {
                    // The check puts a blank between values but none before the first one.
                    if (message.Length > 0)
                    {
                        message.Append(' ');
                    }
                    message.Append(value == null ? "null" : value.ToString());
                }
            }
            writer.Write("INFO", method, message.ToString(), null);
        }

        /// <summary>
        /// Unlike ErrorLog.Error, this writes only to the debug file and not to standard error.
        /// </summary>
        public void Error(MethodBase method, string message, Exception exception)
        {
            writer.Write("ERROR", method, message, exception);
        }
        #endregion
    }
}
