using System;
using System.Reflection;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lorvolin.CA.OutlookIntegration2003.Explorer
{
    /// <summary>
    /// Explorer wrapper: one Outlook main window and its "Lorvolin PBX" toolbar.
    /// </summary>
    public class WrappedExplorer
    {
        #region Member Variables
        private Guid id = Guid.Empty;
        private Outlook.Explorer explorer;
        private ExplorerManager manager;
        private AbstractExplorerCommandBar commandBar;
        /// <summary>
        /// True once the toolbar is built or left to ExplorerManager.Add (the explorer that carried
        /// the "Active" marker). Any other explorer builds its toolbar when it is first activated.
        /// </summary>
        private bool isActive;
        #endregion

        #region Member Variables Event
        public event WrappedDelegateEventHandler Closed;
        public event WrappedDelegateEventHandler Activated;
        #endregion

        #region Constructor
        /// <summary>
        /// contructor
        /// </summary>
        /// <param name="explorer">Outlook.Explorer</param>
        /// <param name="isActive">true when ExplorerManager initializes the wrapper at once</param>
        public WrappedExplorer(Outlook.Explorer explorer, bool isActive)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            this.id = Guid.NewGuid();
            this.explorer = explorer;
            this.isActive = isActive;

            commandBar = new ExplorerCommandBar(this);

            ConnectEvents();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Properties
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        public Outlook.Explorer Explorer
        {
            get
            {
                return explorer;
            }
        }

        public ExplorerManager Manager
        {
            get
            {
                return manager;
            }
            set
            {
                manager = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds the toolbar.
        /// </summary>
        public void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                isActive = true;
                commandBar.Initialize();
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Removes the toolbar and stops listening to the explorer.
        /// </summary>
        public void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                DisconnectEvents();
                commandBar.Deinitialize();
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Drops the manager reference once ExplorerManager has let go of the wrapper.
        /// </summary>
        internal void ResetManager()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            manager = null;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Events
        private void ConnectEvents()
        {
            ((Outlook.ExplorerEvents_10_Event)explorer).Activate += ExplorerActivate;
            ((Outlook.ExplorerEvents_10_Event)explorer).Close += ExplorerClose;
        }

        private void DisconnectEvents()
        {
            ((Outlook.ExplorerEvents_10_Event)explorer).Activate -= ExplorerActivate;
            ((Outlook.ExplorerEvents_10_Event)explorer).Close -= ExplorerClose;
        }

        private void ExplorerActivate()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (!isActive)
            {
                Initialize();
            }

            if (Activated != null)
            {
                try
                {
                    Activated(id);
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), e.Message, e);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The toolbar is removed while the window still exists; subscribers get the Id before it
        /// is cleared.
        /// </summary>
        private void ExplorerClose()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            Deinitialize();

            if (Closed != null)
            {
                try
                {
                    Closed(id);
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), e.Message, e);
                }
            }
            id = Guid.Empty;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
