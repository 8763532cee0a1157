// Stand-in for the host program Outlook 2003: creates the Application (Inbox, Contacts, main explorer), runs an
// optional file of host commands, loads the add-in as VSTO does, runs the WinForms message loop on its main
// thread and takes typed commands from standard input, each run on that thread (see HostCommands for the
// commands and the output format).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using WinFormsApplication = System.Windows.Forms.Application;

namespace OutlookHost
{
    internal static class Program
    {
        /// <summary>How long a command may run before the reader reports it as pending.</summary>
        private const int PendingAfterMilliseconds = 30000;

        private static readonly object OutputLock = new object();

        /// <summary>
        /// Usage: Outlook.exe [--commands file] [path/to/add-in.dll]; the file's commands run before
        /// the add-in loads. Default add-in: Lorvolin.CA.OutlookIntegration2003.dll beside
        /// Outlook.exe. Without a loadable add-in the host runs on (for trying the commands).
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            string commandFile = null;
            if (args.Length > 1 && args[0] == "--commands")
            {
                commandFile = args[1];
                args = args.Skip(2).ToArray();
            }
            string addInPath = args.Length > 0
                ? args[0]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lorvolin.CA.OutlookIntegration2003.dll");

            // A hidden control whose handle exists: commands are invoked on the UI thread through it.
            Control uiThread = new Control();
            uiThread.CreateControl();
            IntPtr handle = uiThread.Handle;

            ApplicationClass application = new ApplicationClass();
            HostCommands commands = new HostCommands(application);

            uiThread.BeginInvoke(new MethodInvoker(delegate
            {
                Print(commands.Start(addInPath, commandFile));
                Thread reader = new Thread(() => ReadCommands(commands, uiThread));
                reader.IsBackground = true;
                reader.Start();
            }));

            WinFormsApplication.Run();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// Reads one command a line and runs it on the UI thread. Its output is printed, then
        /// "ok" or "error: message"; a command still running after a while or behind a modal
        /// window that opened meanwhile gets "pending" and, when it ends, its output and
        /// "done ok: command" / "done error: message: command". End of input acts as quit.
        /// </summary>
        private static void ReadCommands(HostCommands commands, Control uiThread)
        {
            while (true)
            {
                string line = Console.In.ReadLine();
                string[] words = HostCommands.Split(line ?? "quit");
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                if (words[0] == "wait")
                {
                    int milliseconds = 1000;
                    if (words.Length > 1 && !int.TryParse(words[1], out milliseconds))
                    {
                        Print("error: wait takes milliseconds\n");
                        continue;
                    }
                    Thread.Sleep(milliseconds);
                    Print("ok\n");
                    continue;
                }

                Func<string> run = () => commands.Execute(words);
                IAsyncResult result = uiThread.BeginInvoke(run);
                if (WaitOrModal(result))
                {
                    Print(Complete(uiThread, result, string.Empty));
                }
                else
                {
                    string command = string.Join(" ", words);
                    Print("pending\n");
                    ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle,
                        (state, timedOut) => Print(Complete(uiThread, result, command)), null, Timeout.Infinite, true);
                }

                if (commands.QuitRequested)
                {
                    uiThread.BeginInvoke(new MethodInvoker(WinFormsApplication.ExitThread));
                    return;
                }
            }
        }

        /// <summary>True when the command ended; false when a modal window holds it or it runs long.</summary>
        private static bool WaitOrModal(IAsyncResult result)
        {
            for (int waited = 0; waited < PendingAfterMilliseconds; waited += 50)
            {
                if (result.AsyncWaitHandle.WaitOne(50))
                {
                    return true;
                }
                if (waited >= 500 && ModalFormOpen())
                {
                    return false;
                }
            }
            return result.IsCompleted;
        }

        private static bool ModalFormOpen()
        {
            try
            {
                return WinFormsApplication.OpenForms.Cast<Form>().ToArray().Any(f => f.Modal && f.Visible);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>The command's output and status line (prefixed "done" for a pending command).</summary>
        private static string Complete(Control uiThread, IAsyncResult result, string pendingCommand)
        {
            string prefix = pendingCommand.Length > 0 ? "done " : string.Empty;
            string suffix = pendingCommand.Length > 0 ? ": " + pendingCommand : string.Empty;
            try
            {
                return (string)uiThread.EndInvoke(result) + prefix + "ok" + suffix + "\n";
            }
            catch (System.Exception ex)
            {
                System.Exception error = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                string message = error is CommandError ? error.Message : error.GetType().Name + ": " + error.Message;
                return prefix + "error: " + message.Replace('\n', ' ') + suffix + "\n";
            }
        }

        private static void Print(string text)
        {
            lock (OutputLock)
            {
                Console.Out.Write(text);
                Console.Out.Flush();
            }
        }
    }
}
