/*
 * Puts one "Presence" button on an Outlook explorer toolbar. Its caption follows the current
 * language, and its tooltip shows the user's own status text, preferring the absent message when
 * there is one. A click opens a PresenceMenu filled with the presence manager's status list.
 * Initialize builds the button only once and gives the menu its controller before the base setup
 * runs. Deinitialize undoes these steps and clears the button, so a later Initialize can build it
 * again. The own-status notice from the presence manager is wired in ConnectEvents and removed in
 * DisconnectEvents, and it triggers UpdateAvailability.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationCommon.Presence;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    /// <summary>
    /// Explorer toolbar button "Presence": its tooltip shows the user's own presence status, and a
    /// click opens the presence menu to choose another one.
    /// </summary>
    public class PresenceItem : AbstractExplorerCommandBarItem
    {
        /// <summary>
        /// Non-null exactly while the button is set up; Initialize and Deinitialize both test it,
        /// so a second call of either in a row does nothing.
        /// </summary>
        private CommandBarButton button;
        /// <summary>
        /// Lives as long as the item and is reused across Initialize/Deinitialize cycles;
        /// SetController and ResetController bracket each use.
        /// </summary>
        private readonly PresenceMenu presenceMenu = new PresenceMenu();

        public PresenceItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            // Kept until Initialize, where it becomes BeginGroup, so a separator line is drawn
            // before the button.
            this.AddSeparator = addSeparator;
            this.FeatureName = "Presence.Presence";
        }

        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // The owning toolbar creates its Office command bar in its own Initialize before
                // it initializes its items, so this check fails only when that creation did not
                // happen.
                if (this.button == null && this.CommandBar != null && this.CommandBar.CommandBar != null)
                {
                    // No Id, Parameter or Before is given, so a plain custom button is appended at
                    // the end of the bar; Temporary is true, so Office does not keep it after
                    // Outlook closes.
                    this.button = (CommandBarButton)this.CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton, Constant.Missing, Constant.Missing, Constant.Missing, true);
                    this.button.Tag = "CA_exp_Presence";
                    // The item keeps the same tag string as its button.
                    this.Tag = this.button.Tag;
                    this.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    // Resource bitmaps are converted to IPictureDisp because the Office button
                    // properties take that type; the mask decides which image pixels are drawn.
                    this.Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.presence_bmp);
                    this.Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.presence_mask_bmp);
                    this.BeginGroup = this.AddSeparator;
                    // Removed again in Deinitialize with the same handler method.
                    this.button.Click += ButtonClicked;

                    // The menu needs the controller before it is shown.
                    this.presenceMenu.SetController(this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller);
                    // Runs last, once the button, its look and the menu controller are all in
                    // place.
                    base.Initialize();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the toolbar's loop over its other items
                // goes on.
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                if (this.button != null)
                {
                    // The handler is removed before base.Deinitialize runs.
                    this.button.Click -= ButtonClicked;
                    base.Deinitialize();
                    // The menu entries are cleared first, then the controller is released; the
                    // next Initialize sets the controller again.
                    this.presenceMenu.ClearAll();
                    this.presenceMenu.ResetController();
                    // Clearing the field lets a later Initialize add a fresh button.
                    this.button = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void ConnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            base.ConnectEvents();
            // DisconnectEvents removes this through the same controller path, so that path must
            // still be reachable when it runs.
            this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.PresenceManager.OwnPresenceStatusUpdated += new OwnPresenceStatusUpdatedEventHandler(OwnPresenceStatusUpdated);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void DisconnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            base.DisconnectEvents();
            this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.PresenceManager.OwnPresenceStatusUpdated -= OwnPresenceStatusUpdated;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            this.Caption = OILanguageController.GetInstance.Presence.Presence;
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void UpdateUI()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // While the own status is unknown the tooltip is left as it is.
                PresenceStatus presenceStatus = this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.PresenceManager.PresenceStatus;
                if (presenceStatus != null)
                {
                    // Example: AbsentMessage "In a meeting" with Status "Away" gives the tooltip
                    // "In a meeting"; with AbsentMessage null or "" it gives "Away".
                    this.TooltipText = string.IsNullOrEmpty(presenceStatus.AbsentMessage) ? presenceStatus.Status : presenceStatus.AbsentMessage;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void DisableUI()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            // While disabled, the menu is emptied and the tooltip blanked, so no stale status
            // stays visible.
            this.presenceMenu.ClearAll();
            this.TooltipText = string.Empty;
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // The list is read at each click, so the menu always reflects the current
                // statuses.
                List<PresenceStatus> presenceStatuses = this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.PresenceManager.PresenceStatusList;

                // The menu opens just below the button, at its left edge.
                this.presenceMenu.Show(presenceStatuses, ctrl.Left, ctrl.Top + ctrl.Height);
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The update may arrive off the UI thread; UpdateAvailability moves it there.
        /// </summary>
        private void OwnPresenceStatusUpdated(PresenceStatus presenceStatus)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            this.UpdateAvailability();
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
    }
}
