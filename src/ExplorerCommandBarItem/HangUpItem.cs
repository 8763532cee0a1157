/*
 * Provides a hang-up button on the explorer toolbar whose enabled state comes from the call
 * manager. Initialize adds the button once, sets its tag, style, icon, mask and separator, wires
 * Click, then runs the base set-up. Deinitialize undoes the Click wiring and the base set-up and
 * forgets the button, so it can be built again. The call manager is reached through
 * WrappedExplorer.Manager.ThisAddIn.Controller, so every member using it needs the wrapper's
 * Manager set. A click asks the call manager to hang up with an empty call id.
 */
using System;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Language;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    /// <summary>
    /// Explorer toolbar button that hangs up the current call through the call manager. It is
    /// enabled only while there are active calls.
    /// </summary>
    public class HangUpItem : AbstractExplorerCommandBarItem
    {
        private CommandBarButton button;

        public HangUpItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            this.AddSeparator = addSeparator;
            this.FeatureName = "Call.HangUp";
        }

        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // A second call, or one made before the toolbar's CommandBar exists, adds nothing.
                if (this.button == null && this.CommandBar != null && this.CommandBar.CommandBar != null)
                {
                    // The last Add argument is Temporary = true, so Office removes the button when
                    // Outlook closes instead of keeping it. The missing arguments take Office's
                    // defaults.
                    this.button = (CommandBarButton)this.CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton, Constant.Missing, Constant.Missing, Constant.Missing, true);
                    this.button.Tag = "CA_exp_HangUp";
                    // The item's Tag mirrors the button's, so both carry the same identifier.
                    this.Tag = this.button.Tag;
                    this.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    this.Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.hangUp_bmp);
                    this.Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.hangUp_mask_bmp);
                    this.BeginGroup = this.AddSeparator;
                    this.button.Click += ButtonClicked;

                    // The base set-up runs last, after the button exists and Click is wired.
                    base.Initialize();
                }
            }
            catch (Exception ex)
            {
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
                    this.button.Click -= ButtonClicked;
                    base.Deinitialize();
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
            // The handler is added with an explicit delegate and removed below with the method
            // group. Delegates compare by target and method, so the removal matches.
            this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.CallAvailabilityUpdated += new CallAvailabilityUpdatedEventHandler(UpdateAvailability);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void DisconnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            base.DisconnectEvents();
            this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.CallAvailabilityUpdated -= UpdateAvailability;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Enabled only while there is a call to hang up.
        /// </summary>
        protected override bool CheckEnabled()
        {
            return this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.HasActiveCalls;
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            // The caption is read from the language controller each time this runs, not fixed at
            // Initialize.
            this.Caption = OILanguageController.GetInstance.Call.HangUpCall;
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // An empty call id hangs up the current call.
                this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.HangUpCall(string.Empty);
            }
            catch (Exception ex)
            {
                // Errors from the call manager are logged here and are not passed back into
                // Office's Click handling.
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
    }
}
