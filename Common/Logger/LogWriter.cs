/*
 * Builds each log line (timestamp, thread id, padded level, the method's type and name, the
 * message, and the exception text) and appends it to one file per writer under the temp folder. A
 * lock serializes writes and the lazy opening of the file. Write returns the text it built,
 * whether or not the file write succeeded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Lorvolin.LoggerIF
{
    /// <summary>
    /// Appends timestamped lines to one log file under Path.GetTempPath()/Lorvolin/. Thread-safe.
    /// </summary>
    internal sealed class LogWriter
    {
        #region Private Attributes
        private readonly object syncRoot = new object();
        private readonly string path;
        private StreamWriter writer;
        #endregion

        #region Constructors
        /// <param name="kind">"debug" or "error"; the file is named after the program and the kind.</param>
        internal LogWriter(string kind)
        {
            // The entry assembly can be null in some hosts, for example when the code is loaded as
            // an add-in rather than run as a program; the name "Lorvolin" then stands in.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            string program = entryAssembly != null ? entryAssembly.GetName().Name : "Lorvolin";
            // For a program named Foo and the kind "error", the path is the temp folder, then
            // "Lorvolin", then "Foo.error.log".
            path = Path.Combine(Path.Combine(Path.GetTempPath(), "Lorvolin"), program + "." + kind + ".log");
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Writes "time [thread] LEVEL Type.Method message" and returns the line. A log that cannot be
        /// written is skipped, so logging never breaks the caller.
        /// </summary>
        internal string Write(string level, MethodBase method, string message, Exception exception)
        {
            StringBuilder line = new StringBuilder();
            // The invariant culture keeps the timestamp format the same whatever the user's
            // regional settings.
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            line.Append(" [").Append(Thread.CurrentThread.ManagedThreadId).Append("] ");
            // The level is padded to 8 characters, so names line up. "INFO" becomes "INFO" plus
            // four blanks, and "WARNING" gets one blank before the method name.
            line.Append(level.PadRight(8));
            line.Append(Describe(method));
            if (!string.IsNullOrEmpty(message))
            {
                line.Append(' ').Append(message);
            }
            if (exception != null)
            {
                // Exception.ToString includes the type, the message and the stack trace, so the
                // entry spans several lines. ErrorLog relies on this when it keeps only the first
                // line for the console.
                line.Append(Environment.NewLine).Append(exception);
            }

            string text = line.ToString();
            // One lock per writer instance serializes the lazy open and every write to this file.
            lock (syncRoot)
            {
                try
                {
                    // The file is opened on first use. If opening fails, the writer stays null,
                    // that entry is dropped, and the next call tries again.
                    if (writer == null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        // Append mode adds to an existing log. FileShare.ReadWrite lets other
                        // readers and writers open the file while this stream holds it.
                        FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        // UTF8Encoding(false) writes no byte-order mark, so appending to an
                        // existing file adds no marker in mid-file.
                        writer = new StreamWriter(stream, new UTF8Encoding(false));
                        // AutoFlush puts each line on disk right away, so the log is complete even
                        // if the process ends abruptly.
                        writer.AutoFlush = true;
                    }
                    writer.WriteLine(text);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            // The text is returned even when the file write failed.
            return text;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Gives "?" for a null method. It gives the bare method name when there is no declaring
        /// type, and otherwise the full type name, a dot and the method name.
        /// </summary>
        private static string Describe(MethodBase method)
        {
            if (method == null)
            {
                return "?";
            }
            return method.DeclaringType != null ? method.DeclaringType.FullName + "." + method.Name : method.Name;
        }
        #endregion
    }
}
