using System;
using System.Reflection;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Controller;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.Explorer;
using Lorvolin.CA.OutlookIntegration2003.Inspector;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lorvolin.CA.OutlookIntegration2003
{
    /// <summary>
    /// The add-in. Startup creates the controller and the managers and puts the toolbar into the
    /// open main window; every later explorer and inspector is handed to its manager. Shutdown
    /// undoes this in reverse order.
    /// </summary>
    public partial class ThisAddIn : IOutlookAddIn
    {
        #region Member Variables

        /// <summary>
        /// The collections are kept so that their NewExplorer and NewInspector events stay
        /// connected for the life of the add-in.
        /// </summary>
        private Outlook.Explorers explorers;
        private Outlook.Inspectors inspectors;

        #endregion

        #region Properties

        /// <summary>
        /// Connection to the phone system's client and its managers.
        /// </summary>
        public OutlookIntegrationController Controller { get; private set; }

        public ExplorerManager ExplorerManager { get; private set; }

        public InspectorManager InspectorManager { get; private set; }

        public OutlookContactManager OutlookContactManager { get; private set; }

        public CallUiManager CallUiManager { get; private set; }

        public ContactMenuManager ContactMenuManager { get; private set; }

        internal EmailManager EmailManager { get; private set; }

        #endregion

        #region Startup and Shutdown

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                OutlookContactManager = new OutlookContactManager(this);
                ExplorerManager = new ExplorerManager(this);
                InspectorManager = new InspectorManager(this);
                CallUiManager = new CallUiManager(this);
                ContactMenuManager = new ContactMenuManager(this);
                EmailManager = new EmailManager(this);

                // The controller runs on this (the UI) thread and needs the call UI and mail
                // managers before it starts the connection.
                Controller = new OutlookIntegrationController();
                Controller.RegisterCallUiManager(CallUiManager);
                Controller.RegisterMessageManager(EmailManager);
                Controller.Initialize();

                // The contact manager comes first: ExplorerManager.Add and
                // InspectorManager.Add hand every window to it.
                OutlookContactManager.Initialize();
                ExplorerManager.Initialize();
                InspectorManager.Initialize();
                CallUiManager.Initialize();
                EmailManager.Initialize();

                explorers = Application.Explorers;
                explorers.NewExplorer += ExplorerManager.OnNewExplorer;
                inspectors = Application.Inspectors;
                inspectors.NewInspector += InspectorManager.OnNewInspector;

                // The main window is already open; the marker makes Add build its toolbar now.
                Outlook.Explorer explorer = Application.ActiveExplorer();
                if (explorer != null)
                {
                    ExplorerManager.SetActiveMarker(explorer);
                    ExplorerManager.Add(explorer);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                if (inspectors != null)
                {
                    inspectors.NewInspector -= InspectorManager.OnNewInspector;
                    inspectors = null;
                }
                if (explorers != null)
                {
                    explorers.NewExplorer -= ExplorerManager.OnNewExplorer;
                    explorers = null;
                }

                // Removes the toolbars of every window before the managers they use go away.
                EmailManager.Deinitialize();
                CallUiManager.Deinitialize();
                InspectorManager.Deinitialize();
                ExplorerManager.Deinitialize();
                OutlookContactManager.Deinitialize();

                Controller.Deinitialize();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #endregion

        #region VSTO generated code

        /// <summary>
        /// Connects the startup and shutdown handlers; called from Initialize.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
