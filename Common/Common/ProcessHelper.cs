/*
 * Both public methods check their input, log a warning and return false when it is unusable, and
 * otherwise pass a target string to Start. Start chooses how to launch it from the platform id,
 * running xdg-open on Unix and MacOSX ids and shell execution elsewhere. Any launch exception is
 * logged and turned into false, so callers only ever get a bool.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Common
{
    /// <summary>
    /// Opens files and URLs with the desktop's default program (xdg-open on Unix).
    /// </summary>
    public sealed class ProcessHelper
    {
        #region Private Attributes
        private static readonly ProcessHelper instance = new ProcessHelper();
        #endregion

        #region Constructors
        private ProcessHelper()
        {
        }
        #endregion

        #region Public properties
        public static ProcessHelper Instance
        {
            get { return instance; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Opens the file with its default application; false when the file is missing or no
        /// program could be started.
        /// </summary>
        public bool StartDefaultApplication(string path)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool started = false;
            // File.Exists is also false for a directory, so directories are refused here.
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                started = Start(path);
            }
            else
            {
                ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "No such file: " + path);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return started;
        }

        /// <summary>
        /// Opens the URL in the default browser; false when it is empty, not an absolute URL, or
        /// no browser could be started.
        /// </summary>
        public bool StartDefaultBrowser(string url)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool started = false;
            Uri uri;
            // Relative strings are rejected; only a string that parses as an absolute URI is
            // launched.
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                // AbsoluteUri passes the parsed, escaped form rather than the raw input.
                started = Start(uri.AbsoluteUri);
            }
            else
            {
                ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "Not a URL: " + url);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return started;
        }
        #endregion

        #region Private methods
        private static bool Start(string target)
        {
            try
            {
                ProcessStartInfo startInfo;
                if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    // Wraps the target in quotes and backslash-escapes inner quotes, so a path
                    // containing spaces reaches xdg-open as one argument.
                    startInfo = new ProcessStartInfo("xdg-open", "\"" + target.Replace("\"", "\\\"") + "\"");
                    // Without shell execution the named program is run directly with these
                    // arguments.
                    startInfo.UseShellExecute = false;
                }
                else
                {
                    startInfo = new ProcessStartInfo(target);
                    // Shell execution lets Windows open the document or URL with its associated
                    // program.
                    startInfo.UseShellExecute = true;
                }

                // The process object is disposed at once and never waited for, so true means only
                // that the launch succeeded, not what the program did.
                using (Process process = Process.Start(startInfo))
                {
                    DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "Started", startInfo.FileName, startInfo.Arguments);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
                return false;
            }
        }
        #endregion
    }
}
