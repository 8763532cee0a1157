using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationCommon.Login;
using Lorvolin.CA.OutlookIntegrationCommon.Presence;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Controller
{
    /// <summary>
    /// Owns the managers and the connection to the phone system's desktop client
    /// (ThisAddIn.Controller). The client's notices arrive on the UI thread and are handed to the managers here.
    /// </summary>
    public class OutlookIntegrationController
    {
        #region Properties
        public System.Windows.Forms.Control UIThreadAccessor { get; private set; }
        public CallManager CallManager { get; private set; }
        public SettingsManager SettingsManager { get; private set; }
        public AccountManager AccountManager { get; private set; }
        public PresenceManager PresenceManager { get; private set; }
        public UmaManager UmaManager { get; private set; }
        public AbstractCallUiManager CallUiManager { get; private set; }
        public IMessageManager MessageManager { get; private set; }
        #endregion

        #region Public methods
        /// <summary>Called on the UI thread at the add-in's start: creates UIThreadAccessor and the managers, starts the connection.</summary>
        public void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            UIThreadAccessor = new System.Windows.Forms.Control();
            UIThreadAccessor.CreateControl();
            // Reading Handle makes sure the window exists, so BeginInvoke works from the connection thread.
            IntPtr handle = UIThreadAccessor.Handle;

            CallManager = new CallManager();
            SettingsManager = new SettingsManager();
            AccountManager = new AccountManager();
            PresenceManager = new PresenceManager();
            UmaManager = new UmaManager();

            DataConnectorManager.Instance.MessageReceived += OnMessageReceived;
            DataConnectorManager.Instance.ConnectionLost += OnConnectionLost;
            DataConnectorManager.Instance.Start(UIThreadAccessor);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>Stops the connection and drops the managers.</summary>
        public void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            DataConnectorManager.Instance.Stop();
            DataConnectorManager.Instance.MessageReceived -= OnMessageReceived;
            DataConnectorManager.Instance.ConnectionLost -= OnConnectionLost;

            // The feature table is static: the next start must not see this connection's table. The rest of the
            // client's state goes with the managers (the add-in's parts are already deinitialized).
            FeatureManager.Update(null);

            CallManager = null;
            SettingsManager = null;
            AccountManager = null;
            PresenceManager = null;
            UmaManager = null;
            if (UIThreadAccessor != null)
            {
                UIThreadAccessor.Dispose();
                UIThreadAccessor = null;
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>The add-in's call UI manager; call updates are handed to it (ringing: InitializeCallUi, ended: DeinitializeCallUi).</summary>
        public void RegisterCallUiManager(AbstractCallUiManager callUiManager) { CallUiManager = callUiManager; }

        /// <summary>The add-in's mail composer, used by the contact menu's e-mail entries.</summary>
        public void RegisterMessageManager(IMessageManager messageManager) { MessageManager = messageManager; }
        #endregion

        #region Private methods
        /// <summary>
        /// One notice from the client (on the UI thread).
        /// </summary>
        private void OnMessageReceived(ConnectorMessage message)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                switch (message.Command)
                {
                    case ConnectorCommand.LoginStatus:
                        AccountManager.UpdateLoginStatus(message.LoginStatus);
                        break;
                    case ConnectorCommand.Features:
                        FeatureManager.Update(message.Features);
                        break;
                    case ConnectorCommand.Language:
                        OILanguageManager.ChangeLanguage(message.Language);
                        break;
                    case ConnectorCommand.WebMCUrl:
                        SettingsManager.SetWebMCUrl(message.Text);
                        break;
                    case ConnectorCommand.DialedNumbers:
                        SettingsManager.SetDialedNumbers(message.Numbers);
                        break;
                    case ConnectorCommand.TransferNumbers:
                        SettingsManager.SetTransferNumbers(message.Numbers);
                        break;
                    case ConnectorCommand.PresenceList:
                        PresenceManager.SetPresenceStatusList(message.PresenceList);
                        break;
                    case ConnectorCommand.OwnPresence:
                        PresenceManager.SetOwnPresenceStatus(message.Presence);
                        break;
                    case ConnectorCommand.Calls:
                        if (message.Calls != null)
                        {
                            foreach (CallControlInfo call in message.Calls)
                            {
                                OnCallUpdate(call);
                            }
                        }
                        break;
                    case ConnectorCommand.CallUpdate:
                        OnCallUpdate(message.Call);
                        break;
                    default:
                        ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "unknown notice from the client: " + message.Command);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// A call update: CallManager keeps the list and raises its events; a call that starts ringing gets its
        /// call UI, a call that ends loses it.
        /// </summary>
        private void OnCallUpdate(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (callControlInfo != null && !string.IsNullOrEmpty(callControlInfo.CallId))
            {
                bool isNew;
                bool answered;
                CallManager.UpdateCall(callControlInfo, out isNew, out answered);

                if (CallUiManager != null)
                {
                    switch (callControlInfo.CallStatus)
                    {
                        case CallState.Idle:
                            if (!isNew)
                            {
                                CallUiManager.DeinitializeCallUi(callControlInfo, answered);
                            }
                            break;
                        case CallState.IncomingRinging:
                        case CallState.OutgoingRinging:
                        case CallState.Recall:
                            if (isNew)
                            {
                                CallUiManager.InitializeCallUi(callControlInfo);
                            }
                            break;
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The connection to the client broke (on the UI thread).
        /// </summary>
        private void OnConnectionLost()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                ForgetClientState();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Without the client nothing it reported holds: no features, logged out, no calls (their contact
        /// windows stay open), no presence, no histories.
        /// </summary>
        private void ForgetClientState()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            FeatureManager.Update(null);
            AccountManager.UpdateLoginStatus(AccountManager.LogOut);
            List<CallControlInfo> calls = CallManager.Clear();
            if (CallUiManager != null)
            {
                foreach (CallControlInfo call in calls)
                {
                    CallUiManager.DeinitializeCallUi(call, true);
                }
            }
            PresenceManager.Clear();
            SettingsManager.Clear();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
