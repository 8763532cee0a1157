/*
 * Runs a toolbar's life cycle in an Outlook main window. Name and CommandBarItems must be filled
 * before Initialize, since Initialize reads both. Initialize creates the Office command bar on
 * first use, initializes each item in list order and shows the bar. It then applies the language
 * caption and subscribes to language changes. Deinitialize works the other way: items in reverse
 * order, then the bar is hidden, deleted and forgotten, then the handler is removed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.Explorer;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem;
using Lorvolin.CA.OutlookIntegrationCommon.Language;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars
{
    /// <summary>
    /// Base for a toolbar in an Outlook main window; it owns its items and adds them to the
    /// window's command bars on Initialize.
    /// </summary>
    public abstract class AbstractExplorerCommandBar
    {
        #region Members

        /// <summary>
        /// Insertion order is the order in which the items add their controls to the bar.
        /// </summary>
        private List<AbstractExplorerCommandBarItem> commandBarItems = new List<AbstractExplorerCommandBarItem>();

        #endregion

        #region Constructor

        protected AbstractExplorerCommandBar(WrappedExplorer wrappedExplorer)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            WrappedExplorer = wrappedExplorer;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only read when the bar is created by CommandBars.Add.
        /// </summary>
        protected string Name { get; set; }

        protected string Caption
        {
            set
            {
                if (CommandBar != null)
                {
                    // NameLocal is the localized bar name shown to the user; before the bar exists
                    // the value is dropped.
                    CommandBar.NameLocal = value;
                }
            }
        }

        protected List<AbstractExplorerCommandBarItem> CommandBarItems
        {
            get
            {
                return commandBarItems;
            }
        }

        public CommandBar CommandBar { get; private set; }

        public WrappedExplorer WrappedExplorer { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the bar when it is missing, then sets up the items and shows the bar.
        /// </summary>
        public virtual void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                if (CommandBar == null)
                {
                    // MenuBar false and Temporary true: a toolbar docked at the top, not a menu
                    // bar, and not kept by Office after Outlook closes.
                    CommandBar = WrappedExplorer.Explorer.CommandBars.Add(Name, MsoBarPosition.msoBarTop, false, true);
                }

                foreach (AbstractExplorerCommandBarItem commandBarItem in commandBarItems)
                {
                    // Each item adds its control to CommandBar, so the bar must exist here.
                    commandBarItem.Initialize();
                }

                if (CommandBar != null)
                {
                    // The bar is shown only after all items have added their controls.
                    CommandBar.Visible = true;
                }

                UpdateLanguage();

                // Subscribing last means a language change cannot reach a half-built bar.
                ConnectEvents();
            }
            catch (Exception err)
            {
                // If CommandBars.Add throws, no item is initialized and no event is connected.
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), err.Message, err);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Items are torn down before the bar is deleted, so each item can still reach its
        /// controls.
        /// </summary>
        public virtual void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // Reverse order mirrors Initialize.
                for (int i = commandBarItems.Count - 1; i >= 0; --i)
                {
                    commandBarItems[i].Deinitialize();
                }

                if (CommandBar != null)
                {
                    CommandBar.Visible = false;
                    // Delete removes the bar with its controls; nulling CommandBar makes the next
                    // Initialize create a new bar.
                    CommandBar.Delete();
                    CommandBar = null;
                }

                DisconnectEvents();
            }
            catch (Exception err)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), err.Message, err);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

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

            // A new delegate instance removes the earlier one because delegates compare equal by
            // target and method.
            OILanguageManager.LanguageChanged -= new OILanguageManager.LanguageChangeEventHandler(UpdateLanguage);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #endregion
    }
}
