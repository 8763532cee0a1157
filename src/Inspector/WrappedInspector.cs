/*
 * Wraps one Outlook inspector window together with the command bars added to it. The constructor
 * gives the wrapper a new GUID and hooks its events, then adds one command bar for each
 * window-type flag that is set: call control first, then NS1000. Initialize builds those bars,
 * except in Word Mail, and turns on the call UI for call windows. Deinitialize tears the bars down
 * and empties the list. InspectorClose runs Deinitialize, unhooks events, releases the COM
 * inspector, raises Closed with the id and then clears the id. All command bars share one row
 * index, which can be written once and is reset to -1 on teardown or realignment.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;
using Outlook = Microsoft.Office.Interop.Outlook;
using Lorvolin.CA.OutlookIntegrationCommon.Exceptions;


namespace Lorvolin.CA.OutlookIntegration2003.Inspector
{
    /// <summary>
    /// Inspector wrapper
    /// </summary>
    public partial class WrappedInspector
    {
        #region Constants
        /// <summary>
        /// Sentinel meaning no row index has been recorded yet; the CommandBarInitialRowIndex
        /// setter only accepts a value while the field still holds it.
        /// </summary>
        private const int DEFAULT_COMMANDBAR_ROW_INDEX = -1;
        #endregion

        /// <summary>
        /// Row index shared by all bars of this window; set back to the sentinel by Deinitialize
        /// and AlignCommandBars.
        /// </summary>
        private int commandBarInitialRowIndex = DEFAULT_COMMANDBAR_ROW_INDEX;

        #region Member Variables
        /// <summary>
        /// Stays Empty until the constructor assigns a new GUID, and becomes Empty again after
        /// InspectorClose has raised Closed.
        /// </summary>
        private Guid id = Guid.Empty;
        private Outlook.Inspector inspector;
        private InspectorManager manager;
        /// <summary>
        /// Order matters: HideContactButton acts on index 0, which is the call-control bar whenever
        /// the Call flag is set.
        /// </summary>
        private List<AbstractInspectorCommandBar> commandBarList = new List<AbstractInspectorCommandBar>();
        /// <summary>
        /// Nullable flags; when null, the lifted &amp; yields null, the == comparisons are false,
        /// and no bars are added and no call UI is activated.
        /// </summary>
        private WindowType? windowType;
        #endregion

        #region Member Variables Event
        /// <summary>
        /// Raised by OnClosed with this wrapper's id as the argument.
        /// </summary>
        public event WrappedDelegateEventHandler Closed;
        /// <summary>
        /// Raised by ActivateCallControl, which passes the CallControlInfo through unchanged.
        /// </summary>
        public event CallControlDelegateEventHandler ActivateCallControlRequest;
        #endregion

        #region WrappedInspector method

        #region WrappedInspector constructor

        /// <summary>
        /// contructor
        /// </summary>
        /// <param name="inspector">Outlook.Inspector</param>
        /// <param name="windowType">see Lorvolin.CA.OutlookIntegration.AddIn.WindowType</param>
        /// <param name="manager">see Lorvolin.CA.OutlookIntegration.AddIn.InspectorManager</param>
        public WrappedInspector(Outlook.Inspector inspector, WindowType? windowType, InspectorManager manager)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            //create WrappedInspector ID
            this.id = System.Guid.NewGuid();

            this.inspector = inspector;
            this.manager = manager;
            this.windowType = windowType;

            ConnectEvents();

            // Flags are tested independently, so a window typed Call | NS1000 gets both bars in
            // the order [call control, NS1000].
            if ((windowType & WindowType.Call) == WindowType.Call)
            {
                commandBarList.Add(new InspectorCallControlCommandBar(this));
            }

            if ((windowType & WindowType.NS1000) == WindowType.NS1000)
            {
                commandBarList.Add(new InspectorNS1000CommandBar(this));
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region Initialize method

        /// <summary>
        /// initialize
        /// </summary>
        public void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // After InspectorClose has nulled the inspector, Initialize does nothing.
                if (inspector != null)
                {
                    // no need for Word Mail
                    if (!inspector.IsWordMail())
                    {
                        // Word Mail skips only bar initialization; the call UI below is still
                        // activated for call windows.
                        foreach (AbstractInspectorCommandBar commandBar in commandBarList)
                        {
                            commandBar.Initialize();
                        }
                    }

                    // Activate the call UI
                    if ((windowType & WindowType.Call) == WindowType.Call)
                    {
                        // Reaches the add-in through manager; after ResetManager this throws a
                        // NullReferenceException, which the first catch logs as a warning.
                        manager.ThisAddIn.CallUiManager.ActivateCallUi(inspector);
                    }
                }
            }
            catch (NullReferenceException e)
            {
                // Both catches swallow the exception, so Initialize never throws to its caller.
                ErrorLog.Instance.Warning(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region Dispose method

        /// <summary>
        /// deinitialize
        /// </summary>
        public void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                if (inspector != null)
                {
                    // no need for Word Mail
                    if (!inspector.IsWordMail())
                    {
                        // If any bar's Deinitialize throws, the loop stops, the catch logs the
                        // error, and the list is not cleared.
                        foreach (AbstractInspectorCommandBar commandBar in commandBarList)
                        {
                            commandBar.Deinitialize();
                        }
                        // Once the list is emptied, a later Initialize finds no bars to build,
                        // because bars are only created in the constructor.
                        commandBarList.Clear();

                        // reset the command bar row index
                        commandBarInitialRowIndex = DEFAULT_COMMANDBAR_ROW_INDEX;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #endregion

        #region Properties


        /// <summary>
        /// Write-once until reset. For example, if one bar sets 3 and another then sets 5, the
        /// value stays 3 until Deinitialize or AlignCommandBars restores -1.
        /// </summary>
        public int CommandBarInitialRowIndex
        {
            get
            {
                return commandBarInitialRowIndex;
            }
            set
            {
                if (DEFAULT_COMMANDBAR_ROW_INDEX == commandBarInitialRowIndex)
                {
                    commandBarInitialRowIndex = value;
                }
            }
        }

        #region Id
        public Guid Id
        {
            get
            {
                return id;
            }
        }
        #endregion

        #region Inspector
        /// <summary>
        /// Inspector
        /// </summary>
        public Outlook.Inspector Inspector
        {
            get
            {
                return inspector;
            }
        }
        #endregion

        #region Manager
        /// <summary>
        /// InspectorManager
        /// </summary>
        public InspectorManager Manager
        {
            get
            {
                return manager;
            }
            // ResetManager also sets this to null, and callers that reach ThisAddIn through it
            // then fail.
            set
            {
                manager = value;
            }
        }
        #endregion
        #endregion

        #region Event Handler

        #region ActivateCallControl
        /// <summary>
        /// ActivateCallControl
        /// </summary>
        /// <param name="callControlInfo">call control</param>
        public void ActivateCallControl(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // With no subscribers the event is skipped. Handler exceptions are logged, so the
            // alignment below runs in every case.
            if (ActivateCallControlRequest != null)
            {
                try
                {
                    ActivateCallControlRequest(callControlInfo);
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
                }
            }

            // arrange the command bars again
            AlignCommandBars();

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region Align command bars
        /// <summary>
        /// Align command bars
        /// </summary>
        public void AlignCommandBars()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // 前回使用時の位置で上書きすると配置がおかしくなるので手動整列に対応します
            commandBarInitialRowIndex = DEFAULT_COMMANDBAR_ROW_INDEX;

            // Runs after the reset, so the row-index setter accepts a new value again while the
            // bars align in list order.
            foreach (AbstractInspectorCommandBar commandBar in commandBarList)
            {
                commandBar.Align();
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region Hide Contact Button
        /// <summary>
        /// Hide Contact Button
        /// </summary>
        public void HideContactButton()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Affects only the first bar in the list, and hides the whole command bar rather than
            // one control on it.
            if (commandBarList != null && commandBarList.Count > 0)
            {
                AbstractInspectorCommandBar commandBar = commandBarList[0];

                if (commandBar != null && commandBar.CommandBar != null)
                {
                    commandBar.CommandBar.Visible = false;
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region Reset Manager
        /// <summary>
        /// Reset Manager
        /// </summary>
        internal void ResetManager()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // After this call, Initialize for call windows and click handlers that go through
            // Manager.ThisAddIn throw, and their catch blocks log the exception.
            manager = null;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion
        #endregion

        #region Event Members
        /// <summary>
        /// Passes the current id to subscribers. Any exception from a handler is logged and not
        /// rethrown.
        /// </summary>
        protected void OnClosed()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (Closed != null)
            {
                try
                {
                    Closed(id);
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

        #region Private Members
        private void InspectorClose()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // Clean up
                Deinitialize();

                DisconnectEvents();

                // The field is nulled right after release, so later Initialize and Deinitialize
                // calls see null and do nothing.
                Marshal.ReleaseComObject(inspector);
                inspector = null;

                // Raised before the id is cleared, so subscribers still receive the real id.
                OnClosed();
                id = Guid.Empty;
            }
            catch (Exception e)
            {
                // If DisconnectEvents or the release throws, Closed is not raised and the id keeps
                // its value.
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion
    }
}
