/*
 * Adds a call-history button to an explorer command bar and opens the call history window when the
 * button is clicked. Initialize creates the button once, and only when both the owning bar and its
 * underlying Office bar exist. Deinitialize passes cleanup to the base class and then clears the
 * field, so a later Initialize can build the button again. UpdateLanguage supplies the localized
 * caption.
 */
using System;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Language;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    public class CallHistoryItem : AbstractExplorerCommandBarItem
    {
        #region Members

        /// <summary>
        /// Null until Initialize creates the control, and null again after Deinitialize; both
        /// methods use it to tell whether the button exists.
        /// </summary>
        private CommandBarButton button;
        #endregion

        #region Constructor
        public CallHistoryItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            AddSeparator = addSeparator;
            FeatureName = "Call.CallHistory";
        }
        #endregion

        #region Methods
        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            if (button == null && this.CommandBar != null && this.CommandBar.CommandBar != null)
            {
                // The last argument, true, adds the control as temporary, so Office does not keep
                // it with the saved bar.
                button = (CommandBarButton)(this.CommandBar.CommandBar.Controls.Add(MsoControlType.msoControlButton,
                    Constant.Missing, Constant.Missing, Constant.Missing, true));

                button.Tag = "CA_exp_CallHistory";
                // Copies the tag set on the button into this item's own Tag property, so both hold
                // the same value.
                Tag = button.Tag;
                button.Click += ButtonClicked;
                Style = MsoButtonStyle.msoButtonAutomatic;
                Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.call_history_bmp);
                Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.call_history_mask_bmp);
                // The separator flag from the constructor becomes BeginGroup, which starts a new
                // group with a divider in front of this control.
                BeginGroup = AddSeparator;
                // Base initialization runs last, after the button, its handler and its look are in
                // place.
                base.Initialize();
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        public override void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            if (button != null)
            {
                // Base cleanup runs before the field is cleared; afterwards Initialize sees null
                // and creates a new button.
                base.Deinitialize();
                button = null;
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            Caption = OILanguageController.GetInstance.Call.CallHistory;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #region Event handlers
        private void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // Reaches the call manager through the explorer, its manager and the add-in
                // controller; a null link anywhere in that chain throws and is caught below.
                CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.ShowCallHistoryWindow();

            }
            catch (Exception err)
            {
                // Errors are logged and not rethrown, so a failure does not leave this Office
                // click event.
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), err.Message, err);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
