using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using OutlookHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorvolin.Tests
{
    /// <summary>
    /// The host's main thread, as the Outlook stand-in runs it: one STA thread with a WinForms message loop,
    /// on which the host and the add-in run. Shared by all tests.
    /// </summary>
    internal static class UiThread
    {
        private static Control control;

        public static T Run<T>(Func<T> func)
        {
            lock (typeof(UiThread))
            {
                if (control == null)
                {
                    ManualResetEvent ready = new ManualResetEvent(false);
                    Thread thread = new Thread(() =>
                    {
                        control = new Control();
                        control.CreateControl();
                        IntPtr handle = control.Handle;
                        ready.Set();
                        System.Windows.Forms.Application.Run();
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.IsBackground = true;
                    thread.Start();
                    ready.WaitOne();
                }
            }
            return (T)control.Invoke(func);
        }

        public static void Run(System.Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        /// <summary>Lets the UI thread work off what was posted to it (BeginInvoke) until the condition holds.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            for (int waited = 0; waited < milliseconds; waited += 50)
            {
                if (Run(condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return Run(condition);
        }
    }

    /// <summary>
    /// The Outlook stand-in with the add-in loaded as the host program loads it; commands as typed at the host.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        private readonly HostCommands commands;

        /// <param name="commandFile">host commands run before the add-in loads (Outlook.exe --commands)</param>
        public Host(string commandFile = null)
        {
            commands = UiThread.Run(() => new HostCommands(new ApplicationClass()));
            string addIn = typeof(Lorvolin.CA.OutlookIntegration2003.ThisAddIn).Assembly.Location;
            StartOutput = UiThread.Run(() => commands.Start(addIn, commandFile));
        }

        public string StartOutput { get; }

        public Microsoft.Office.Tools.Outlook.OutlookAddIn AddIn
        {
            get { return commands.AddIn; }
        }

        public string Execute(string commandLine)
        {
            return UiThread.Run(() => commands.Execute(commandLine));
        }

        /// <summary>True when the active window's control with that tag has the given state, e.g. "visible=true enabled=true".</summary>
        public bool Shows(string tag, string state)
        {
            string bars = Execute("bars");
            int at = bars.IndexOf("tag=\"" + tag + "\"");
            return at >= 0 && bars.Substring(at, bars.IndexOf('\n', at) - at).Contains(state);
        }

        /// <summary>Runs the add-in's shutdown as the host does on quit, leaving the windows open to look at.</summary>
        public void StopAddIn()
        {
            UiThread.Run(() => AddInHost.Stop(commands.AddIn));
            stopped = true;
        }

        private bool stopped;

        public void Dispose()
        {
            if (!stopped && !commands.QuitRequested)
            {
                Execute("quit");
            }
        }
    }
}
