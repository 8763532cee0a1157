/*
 * Adds an Answer button to an explorer command bar and, when the button is clicked, asks the
 * add-in's call manager to answer a call. Initialize builds the button once, copies its tag into
 * the base item, hooks the click handler, sets the icon, mask and style, and only then runs the
 * base initialization. Deinitialize runs the base teardown and clears the button so that a later
 * Initialize can add a new one. UpdateLanguage supplies the localized caption.
 */
using System;
using System.Reflection;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBars;
using Lorvolin.CA.OutlookIntegration2003.CommandBarControlWrapper;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Microsoft.Office.Core;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Control;

namespace Lorvolin.CA.OutlookIntegration2003.ExplorerCommandBarItem
{
    public class AnswerItem : AbstractExplorerCommandBarItem
    {
        /// <summary>
        /// Button created by Initialize. While it is non-null the item counts as initialized, and
        /// Initialize will not add a second control.
        /// </summary>
        private CommandBarButton button = null;
        public AnswerItem(AbstractExplorerCommandBar commandBar, bool addSeparator)
            : base(commandBar)
        {
            this.AddSeparator = addSeparator;
            // Uses the same feature name as DialItem.
            this.FeatureName = "Call.Outgoing";
        }
        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // Skips setup if the item is already initialized or the host bar is missing, so
                // repeated calls never add duplicate buttons.
                if (this.button == null && this.CommandBar != null && this.CommandBar.CommandBar != null)
                {
                    // Appends the button at the end of the bar because Before is missing. The
                    // final true is the Temporary flag, so Office does not keep the button when
                    // the application closes.
                    this.button = (CommandBarButton)this.CommandBar.CommandBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, Constant.Missing, Constant.Missing, Constant.Missing, true);
                    this.button.Tag = "CA_exp_Answer";
                    this.Tag = this.button.Tag;
                    this.button.Click += ButtonClicked;
                    this.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    this.Picture = IPictureDispConverter.GetIPictureDispFromPicture(Resources.answer_bmp);
                    this.Mask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.answer_mask_bmp);
                    this.BeginGroup = this.AddSeparator;

                    // The base initialization runs last, after the control exists and its tag,
                    // style, images and group separator are set.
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
                    // Base teardown runs only while a button exists. Nulling the field afterwards
                    // lets Initialize build the button again.
                    base.Deinitialize();
                    this.button = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            this.Caption = OILanguageController.GetInstance.Call.AnswerCall;
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        private void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // Passes an empty string to AnswerCall. Any failure is logged, and cancelDefault
                // is left unchanged.
                this.CommandBar.WrappedExplorer.Manager.ThisAddIn.Controller.CallManager.AnswerCall(string.Empty);
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
    }
}
