using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Connection
{
    public delegate void GetOutlookContactNameEventHandler(string callerNumber);
    public delegate void GetOutlookContactNameListEventHandler(List<string> callerNumbers);
    internal delegate void ConnectorMessageEventHandler(ConnectorMessage message);
    internal delegate void ConnectionLostEventHandler();

    /// <summary>
    /// The client's questions about Outlook contacts, and the add-in's answers.
    /// </summary>
    public class ContactConnector
    {
        /// <summary>The client asks which Outlook contact has this number (raised on the UI thread).</summary>
        public event GetOutlookContactNameEventHandler NotifyGetOutlookContactName;
        /// <summary>The client asks which Outlook contacts have these numbers (raised on the UI thread).</summary>
        public event GetOutlookContactNameListEventHandler NotifyGetOutlookContactNameList;

        /// <summary>Answers GetOutlookContactName; an empty name means no contact has the number.</summary>
        public void GetOutlookContactNameResponse(string callerNumber, string name)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            DataConnectorManager.Instance.Send(new ConnectorMessage
            {
                Command = ConnectorCommand.OutlookContactName,
                Number = callerNumber,
                Text = name ?? string.Empty
            });
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>Answers GetOutlookContactNameList: number to name, empty where no contact has the number.</summary>
        public void GetOutlookContactNameListResponse(Dictionary<string, string> numberToName)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            DataConnectorManager.Instance.Send(new ConnectorMessage
            {
                Command = ConnectorCommand.OutlookContactNameList,
                NameMap = numberToName ?? new Dictionary<string, string>()
            });
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        internal void OnGetOutlookContactName(string callerNumber)
        {
            GetOutlookContactNameEventHandler handler = NotifyGetOutlookContactName;
            if (handler != null)
            {
                handler(callerNumber);
            }
            else
            {
                DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "nobody answers contact name questions; " + callerNumber + " stays unanswered");
            }
        }

        internal void OnGetOutlookContactNameList(List<string> callerNumbers)
        {
            GetOutlookContactNameListEventHandler handler = NotifyGetOutlookContactNameList;
            if (handler != null)
            {
                handler(callerNumbers ?? new List<string>());
            }
            else
            {
                DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "nobody answers contact name list questions");
            }
        }
    }

    /// <summary>
    /// The connection to the phone system's desktop client: TCP to 127.0.0.1 on ConnectionSettings.Port,
    /// one ConnectorMessage a line. A background thread connects (again every 2 seconds while the client is
    /// not there) and reads; the notices it reads are raised on the UI thread.
    /// </summary>
    public class DataConnectorManager
    {
        #region Private Attributes
        private const int RetryIntervalMilliseconds = 2000;

        private static readonly DataConnectorManager instance = new DataConnectorManager();

        private readonly object sendLock = new object();
        private readonly Dictionary<int, PendingRequest> pendingRequests = new Dictionary<int, PendingRequest>();
        private int lastRequestId;
        private System.Windows.Forms.Control uiThreadAccessor;
        private Thread connectionThread;
        private ManualResetEvent stopEvent;
        private volatile bool stopping;
        private TcpClient tcpClient;
        private StreamWriter writer;
        #endregion

        private sealed class PendingRequest
        {
            public readonly ManualResetEvent Answered = new ManualResetEvent(false);
            public ConnectorMessage Answer;
        }

        #region Properties
        public static DataConnectorManager Instance { get { return instance; } }

        public ContactConnector ContactConnector { get; } = new ContactConnector();

        /// <summary>True while connected to the client.</summary>
        public bool IsConnected
        {
            get
            {
                lock (sendLock)
                {
                    return writer != null;
                }
            }
        }
        #endregion

        #region Events
        /// <summary>A notice from the client, raised on the UI thread (contact questions go to ContactConnector instead).</summary>
        internal event ConnectorMessageEventHandler MessageReceived;
        /// <summary>The connection to the client broke (raised on the UI thread; not at Stop).</summary>
        internal event ConnectionLostEventHandler ConnectionLost;
        #endregion

        #region Public methods
        /// <summary>
        /// Starts connecting to the client in the background; notices are raised through uiThreadAccessor.
        /// </summary>
        public void Start(System.Windows.Forms.Control uiThreadAccessor)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (connectionThread == null)
            {
                this.uiThreadAccessor = uiThreadAccessor;
                stopping = false;
                stopEvent = new ManualResetEvent(false);
                int port = ConnectionSettings.Port;
                connectionThread = new Thread(() => Run(port));
                connectionThread.IsBackground = true;
                connectionThread.Name = "Lorvolin client connection";
                connectionThread.Start();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Closes the connection and ends the background thread; nothing is raised after it returns.
        /// </summary>
        public void Stop()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (connectionThread != null)
            {
                stopping = true;
                stopEvent.Set();
                lock (sendLock)
                {
                    if (tcpClient != null)
                    {
                        // Shutdown wakes the reader blocked in ReadLine; Close alone may not on Mono.
                        try
                        {
                            tcpClient.Client.Shutdown(SocketShutdown.Both);
                        }
                        catch (SocketException ex)
                        {
                            DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), ex.Message);
                        }
                        tcpClient.Close();
                    }
                }
                if (!connectionThread.Join(5000))
                {
                    ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "the connection thread did not end");
                }
                connectionThread = null;
                stopEvent.Close();
                stopEvent = null;
                uiThreadAccessor = null;
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Sends a message to the client; false (and a log line) when not connected.
        /// </summary>
        internal bool Send(ConnectorMessage message)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool sent = false;
            try
            {
                string line = ConnectorMessageSerializer.Serialize(message);
                lock (sendLock)
                {
                    if (writer != null)
                    {
                        writer.WriteLine(line);
                        sent = true;
                    }
                }
                if (!sent)
                {
                    DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "not connected to the client; dropped " + message.Command);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return sent;
        }

        /// <summary>
        /// Sends a request and waits for the client's answer (the message with the same RequestId);
        /// null when not connected, when the connection breaks or after the timeout.
        /// </summary>
        internal ConnectorMessage Request(ConnectorMessage message, int timeoutMilliseconds)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            ConnectorMessage answer = null;
            PendingRequest pending = new PendingRequest();
            lock (pendingRequests)
            {
                message.RequestId = ++lastRequestId;
                pendingRequests[message.RequestId] = pending;
            }
            try
            {
                if (Send(message))
                {
                    if (pending.Answered.WaitOne(timeoutMilliseconds))
                    {
                        answer = pending.Answer;
                    }
                    else
                    {
                        ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "no answer from the client to " + message.Command);
                    }
                }
            }
            finally
            {
                lock (pendingRequests)
                {
                    pendingRequests.Remove(message.RequestId);
                }
                pending.Answered.Close();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return answer;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The background thread: connect, read until the connection breaks, wait, connect again.
        /// </summary>
        private void Run(int port)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool reportedAbsent = false;
            while (!stopping)
            {
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(ConnectionSettings.Host, port);
                }
                catch (Exception ex)
                {
                    client.Close();
                    if (!reportedAbsent)
                    {
                        ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), string.Format("the client is not reachable on {0}:{1} ({2}); retrying every {3} ms", ConnectionSettings.Host, port, ex.Message, RetryIntervalMilliseconds));
                        reportedAbsent = true;
                    }
                    stopEvent.WaitOne(RetryIntervalMilliseconds);
                    continue;
                }

                reportedAbsent = false;
                try
                {
                    NetworkStream stream = client.GetStream();
                    lock (sendLock)
                    {
                        if (stopping)
                        {
                            client.Close();
                            break;
                        }
                        tcpClient = client;
                        writer = new StreamWriter(stream, new UTF8Encoding(false));
                        writer.NewLine = "\n";
                        writer.AutoFlush = true;
                    }
                    DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), string.Format("connected to the client on {0}:{1}", ConnectionSettings.Host, port));

                    StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Dispatch(line);
                    }
                }
                catch (Exception ex)
                {
                    // Stop closes the socket under the reader; anything else is a broken connection.
                    if (!stopping)
                    {
                        ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "connection to the client broke: " + ex.Message);
                    }
                }

                lock (sendLock)
                {
                    writer = null;
                    tcpClient = null;
                }
                client.Close();
                CancelPendingRequests();

                if (!stopping)
                {
                    DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "disconnected from the client");
                    PostToUiThread(() =>
                    {
                        ConnectionLostEventHandler handler = ConnectionLost;
                        if (handler != null)
                        {
                            handler();
                        }
                    });
                    stopEvent.WaitOne(RetryIntervalMilliseconds);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Hands one line from the client on: an answer to a waiting request directly, a contact question
        /// to ContactConnector and every other notice to MessageReceived, both on the UI thread.
        /// </summary>
        private void Dispatch(string line)
        {
            ConnectorMessage message;
            try
            {
                message = ConnectorMessageSerializer.Deserialize(line);
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), "unreadable message from the client: " + line, ex);
                return;
            }

            if (message.RequestId != 0)
            {
                lock (pendingRequests)
                {
                    PendingRequest pending;
                    if (pendingRequests.TryGetValue(message.RequestId, out pending))
                    {
                        pending.Answer = message;
                        pending.Answered.Set();
                    }
                    else
                    {
                        DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "late answer dropped: " + message.Command);
                    }
                }
                return;
            }

            switch (message.Command)
            {
                case ConnectorCommand.GetOutlookContactName:
                    PostToUiThread(() => ContactConnector.OnGetOutlookContactName(message.Number));
                    break;
                case ConnectorCommand.GetOutlookContactNameList:
                    PostToUiThread(() => ContactConnector.OnGetOutlookContactNameList(message.Numbers));
                    break;
                default:
                    PostToUiThread(() =>
                    {
                        ConnectorMessageEventHandler handler = MessageReceived;
                        if (handler != null)
                        {
                            handler(message);
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// Runs the action on the UI thread (asynchronously); an exception in it is logged there.
        /// </summary>
        private void PostToUiThread(MethodInvoker action)
        {
            MethodInvoker guarded = () =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
                }
            };

            try
            {
                System.Windows.Forms.Control accessor = uiThreadAccessor;
                if (accessor != null)
                {
                    accessor.BeginInvoke(guarded);
                }
                else
                {
                    guarded();
                }
            }
            catch (Exception ex)
            {
                // The UI thread's control is gone (shutting down): the notice has nobody to go to.
                ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "notice dropped: " + ex.Message);
            }
        }

        private void CancelPendingRequests()
        {
            lock (pendingRequests)
            {
                foreach (PendingRequest pending in pendingRequests.Values)
                {
                    pending.Answered.Set();
                }
            }
        }
        #endregion
    }
}
