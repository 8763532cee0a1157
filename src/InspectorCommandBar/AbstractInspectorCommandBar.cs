/*
 * Base for toolbars on an Outlook inspector window: it holds the inspector, the Office CommandBar
 * and an ordered list of child items that subclasses fill. Initialize creates the bar at the top
 * when it is absent and records its row. It then initializes every child in list order, shows the
 * bar and sets the caption through the subclass UpdateLanguage. It subscribes to language changes
 * only when it has just created the bar. Deinitialize works the other way round: it tears down the
 * children in reverse order, then hides, deletes and clears the bar, and finally unhooks events.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.Inspector;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem;
using Lorvolin.CA.OutlookIntegrationCommon.Language;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar
{
    public abstract class AbstractInspectorCommandBar
    {
        #region Members

        /// <summary>
        /// Subclass constructors fill this list through CommandBarItems; list order is the order of
        /// initialization, and reverse order is used on teardown.
        /// </summary>
        private List<AbstractInspectorCommandBarItem> commandBarItems = new List<AbstractInspectorCommandBarItem>();

        #endregion

        #region Constructor

        protected AbstractInspectorCommandBar(WrappedInspector wrappedInspector)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                WrappedInspector = wrappedInspector;
            }
            catch (Exception err)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), err.Message, err);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Passed to CommandBars.Add in Initialize, so subclasses must set it before that call.
        /// </summary>
        protected string Name { get; set; }

        /// <summary>
        /// Write-only; sets the bar's localized display name, and the value is dropped without
        /// notice while the bar has not been created.
        /// </summary>
        protected string Caption
        {
            set
            {
                if (CommandBar != null)
                {
                    CommandBar.NameLocal = value;
                }
            }
        }

        protected List<AbstractInspectorCommandBarItem> CommandBarItems
        {
            get
            {
                return commandBarItems;
            }
        }

        /// <summary>
        /// Null before Initialize creates it and after Deinitialize deletes it.
        /// </summary>
        public CommandBar CommandBar { get; set; }

        public WrappedInspector WrappedInspector { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Safe to call again: the bar is created, and events are connected, only when it is
        /// missing.
        /// </summary>
        public virtual void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // Captured before creation so that ConnectEvents runs only on the pass that built
                // the bar; a repeat call keeps the existing bar and its subscriptions.
                bool created = CommandBar == null;
                if (created)
                {
                    // Arguments are the top position, not a menu bar, and temporary, so Office
                    // does not persist the bar.
                    this.CommandBar = WrappedInspector.Inspector.CommandBars.Add(
                        Name, MsoBarPosition.msoBarTop, false, true);

                    Align();
                }

                // Children are initialized on every call, not only when the bar is first created.
                foreach (AbstractInspectorCommandBarItem commandBarItem in commandBarItems)
                {
                    commandBarItem.Initialize();
                }

                if (CommandBar != null)
                {
                    CommandBar.Visible = true;
                }

                // Runs after the bar exists, because Caption ignores values while CommandBar is
                // null.
                UpdateLanguage();

                if (created)
                {
                    ConnectEvents();
                }
            }
            catch (Exception err)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), err.Message, err);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        public virtual void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // Reverse order tears down the last-added item first.
            for (int i = commandBarItems.Count - 1; i >= 0; --i)
            {
                commandBarItems[i].Deinitialize();
            }

            if (CommandBar != null)
            {
                CommandBar.Visible = false;
                // Deleted from Office and then cleared, so a later Initialize creates a fresh bar.
                CommandBar.Delete();
                CommandBar = null;
            }

            // Runs even when no bar existed; removing a handler that was never added has no effect
            // on a .NET event.
            DisconnectEvents();

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Stores the row Office gave the bar on the inspector, then writes that same value back to
        /// RowIndex.
        /// </summary>
        public void Align()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (CommandBar != null)
            {
                // Set CommandBar's initial row index
                WrappedInspector.CommandBarInitialRowIndex = CommandBar.RowIndex;

                CommandBar.RowIndex = WrappedInspector.CommandBarInitialRowIndex;
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Subclasses set the localized Caption here; it is called from Initialize and, once events
        /// are connected, on every language change.
        /// </summary>
        protected abstract void UpdateLanguage(); 

        #endregion

        #region Events

        protected virtual void ConnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            OILanguageManager.LanguageChanged += new OILanguageManager.LanguageChangeEventHandler(UpdateLanguage);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected virtual void DisconnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // A new delegate over the same method and target compares equal, so this removes the
            // handler added in ConnectEvents.
            OILanguageManager.LanguageChanged -= new OILanguageManager.LanguageChangeEventHandler(UpdateLanguage);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #endregion
    }
}
