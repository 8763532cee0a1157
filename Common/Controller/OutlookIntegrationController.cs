using System.Windows.Forms;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.CA.OutlookIntegrationCommon.Login;
using Lorvolin.CA.OutlookIntegrationCommon.Presence;

namespace Lorvolin.CA.OutlookIntegrationCommon.Controller
{
    /// <summary>
    /// Owns the managers and the connection to the phone system's desktop client
    /// (ThisAddIn.Controller).
    /// </summary>
    public class OutlookIntegrationController
    {
        public Control UIThreadAccessor { get; private set; }
        public CallManager CallManager { get; private set; }
        public SettingsManager SettingsManager { get; private set; }
        public AccountManager AccountManager { get; private set; }
        public PresenceManager PresenceManager { get; private set; }
        public UmaManager UmaManager { get; private set; }
        public AbstractCallUiManager CallUiManager { get; private set; }
        public IMessageManager MessageManager { get; private set; }

        /// <summary>Called on the UI thread at the add-in's start: creates UIThreadAccessor and the managers, starts the connection.</summary>
        public void Initialize() { throw new System.NotImplementedException(); }

        /// <summary>Stops the connection and drops the managers.</summary>
        public void Deinitialize() { throw new System.NotImplementedException(); }

        /// <summary>The add-in's call UI manager; call updates are handed to it (ringing: InitializeCallUi, ended: DeinitializeCallUi).</summary>
        public void RegisterCallUiManager(AbstractCallUiManager callUiManager) { CallUiManager = callUiManager; }

        /// <summary>The add-in's mail composer, used by the contact menu's e-mail entries.</summary>
        public void RegisterMessageManager(IMessageManager messageManager) { MessageManager = messageManager; }
    }
}
