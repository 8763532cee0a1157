/*
 * Puts a button on an Explorer command bar that shows the user's own presence status as caption,
 * tooltip and icon, and opens a presence menu under itself when clicked. Initialize creates the
 * button once, shows the disconnected icon, and hooks both the click and the presence manager's
 * OwnPresenceStatusUpdated event. Status reaches the button either through that event, which
 * applies it and then calls RefreshUI, or through UpdateUI, which reads the manager's current
 * status. Icon changes are marshalled onto the UI thread. Deinitialize undoes the hookups, and the
 * button field decides whether either lifecycle method does any work.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Presence;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    /// <summary>
    /// Presence Setting Item
    /// </summary>
    public class PresenceSettingItem : AbstractExplorerCommandBarItem
    {
        /// <summary>
        /// Null means not initialized; Initialize and Deinitialize both key off this field.
        /// </summary>
        private CommandBarButton button;
        /// <summary>
        /// Lives as long as the item; its controller is set in Initialize and reset in
        /// Deinitialize.
        /// </summary>
        private readonly PresenceMenu presenceMenu = new PresenceMenu();

        /// <summary>
        /// Initializes a new instance of the PresenceSettingItem class.
        /// </summary>
        /// <param name="commandBar"> Command bar. </param>
        /// <param name="addSeparator"> Add Separator. </param>
        public PresenceSettingItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            // Stored here and later applied as BeginGroup when the button is created.
            AddSeparator = addSeparator;
            FeatureName = "Presence.Setting";
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <inheritdoc/>
        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // Makes Initialize idempotent and skips it when there is no underlying command bar
                // yet.
                if (button == null && CommandBar != null && CommandBar.CommandBar != null)
                {
                    // Missing for the id, parameter and before arguments appends a standard button
                    // at the end; the final true makes it temporary.
                    button = CommandBar.CommandBar.Controls.Add(
                        MsoControlType.msoControlButton, Constant.Missing, Constant.Missing, Constant.Missing, true) as CommandBarButton;

                    button.Tag = "CA_exp_PresenceSettingsItem";
                    // Mirrors the button's tag into the base item's Tag.
                    Tag = button.Tag;
                    button.Click += ButtonClicked;
                    Style = MsoButtonStyle.msoButtonIconAndCaption;
                    // Starts with the disconnected icon until a status arrives.
                    Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.presence_disconnected_bmp);
                    Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.presence_disconnected_mask_bmp);
                    BeginGroup = AddSeparator;
                    button.Width = 120;

                    // The menu needs the controller before any click can show it.
                    presenceMenu.SetController(this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller);
                    // Paired with the unsubscribe in Deinitialize.
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.PresenceManager.OwnPresenceStatusUpdated += OwnPresenceStatusUpdated;
                    // Base initialization runs last, once the button and its handlers exist.
                    base.Initialize();
                }
            }
            catch (Exception e)
            {
                // Because button is assigned before the later steps, a failure past Controls.Add
                // leaves it non-null and a later Initialize call will not repeat the setup.
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <inheritdoc/>
        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Runs only after a successful Initialize; repeat calls do nothing.
                if (button != null)
                {
                    base.Deinitialize();
                    this.presenceMenu.ClearAll();
                    this.presenceMenu.ResetController();
                    this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.PresenceManager.OwnPresenceStatusUpdated -= OwnPresenceStatusUpdated;

                    // Clearing the field lets a later Initialize build the button again.
                    button = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <inheritdoc/>
        protected override void UpdateUI()
        {
            // Pulls the current status instead of waiting for the next update event.
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            this.UpdateUserCurrentPresenceStatus();
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <inheritdoc/>
        protected override void DisableUI()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            // Empties the menu, blanks caption and tooltip, and restores the disconnected icon.
            this.presenceMenu.ClearAll();

            Caption = string.Empty;
            TooltipText = string.Empty;
            Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.presence_disconnected_bmp);
            Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.presence_disconnected_mask_bmp);
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Reads the status list at click time and opens the menu just below the button: Top 40,
        /// Height 22, Left 300 places it at (300, 62).
        /// </summary>
        private void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                List<PresenceStatus> presenceStatuses = CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.PresenceManager.PresenceStatusList;

                int y = ctrl.Top + ctrl.Height;
                int x = ctrl.Left;
                presenceMenu.Show(presenceStatuses, x, y);
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Applies the pushed status, then lets the base class refresh.
        /// </summary>
        private void OwnPresenceStatusUpdated(PresenceStatus presenceStatus)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            SetOwnPresenceStatus(presenceStatus);
            RefreshUI();
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void UpdateUserCurrentPresenceStatus()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            try
            {
                // A null status is only logged, so the caption keeps its old text.
                PresenceStatus presenceStatus = CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.PresenceManager.PresenceStatus;
                if (presenceStatus != null)
                {
                    SetOwnPresenceStatus(presenceStatus);
                }
                else
                {
                    DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "presenceStatus is null");
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void SetOwnPresenceStatus(PresenceStatus presenceStatus)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            if (presenceStatus != null)
            {
                DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), string.Format("presenceStatus.Status = {0} presenceStatus.AbsentMessage = {1}", presenceStatus.Status, presenceStatus.AbsentMessage));
                // The absent message wins; Status is the fallback when it is null or empty, e.g.
                // AbsentMessage "" with Status "Away" gives caption "Away".
                var presence = presenceStatus.AbsentMessage;
                if (string.IsNullOrEmpty(presence))
                {
                    presence = presenceStatus.Status;
                }

                Caption = presence;
                TooltipText = presence;
                SetPresenceStatusIcon(presenceStatus);
            }
            else
            {
                DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "presenceStatus is null");
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Off the UI thread this re-posts itself with the same status through BeginInvoke and
        /// returns, so the icon changes later, while caption and tooltip have already been set on
        /// the calling thread.
        /// </summary>
        private void SetPresenceStatusIcon(PresenceStatus presenceStatus)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
            {
                CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.UIThreadAccessor.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate
                    {
                        SetPresenceStatusIcon(presenceStatus);
                    });
                return;
            }

            // Skips icon changes when IsControlExist reports false.
            if (IsControlExist())
            {
                if (presenceStatus != null)
                {
                    // Both image and mask are needed; if either is missing the busy icon is shown
                    // instead.
                    if (presenceStatus.PresenceImage != null && presenceStatus.PresenceImageMask != null)
                    {
                        Picture = IPictureDispConverter.GetIPictureDispFromPicture(presenceStatus.PresenceImage);
                        Mask = IPictureDispConverter.GetIPictureDispFromPicture(presenceStatus.PresenceImageMask);
                    }
                    else
                    {
                        DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "presenceStatus.PresenceImage or presenceStatus.PresenceImageMask is null");
                        Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.presence_busy_bmp);
                        Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.presence_busy_mask_bmp);
                    }
                }
                else
                {
                    DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "presenceStatus is null");
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
    }
}
