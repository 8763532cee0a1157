/*
 * Settings button on an inspector NS1000 toolbar that opens the URL from the settings manager's
 * GetWebMCUrl in the default browser. The constructor supplies the feature name, image, mask and
 * tag that the base class uses, and UpdateLanguage sets the localized caption. A click is acted on
 * only when the control's Parameter matches this item's parameter.
 */
using System;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationCommon.Common;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.NS1000CommandBarItems
{
    internal class SettingsItem : AbstractInspectorCommandBarNS1000Item
    {
        public SettingsItem(InspectorNS1000CommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            FeatureName = "NS1000.Settings";
            Image = Resources.setting_bmp;
            Mask = Resources.setting_mask_bmp;
            Tag = "CA_ins_Settings";

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            Caption = OILanguageController.GetInstance.NS1000.Settings;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #region control event handlers
        protected override void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // A null control is ignored, and so is a click whose Parameter differs from this
            // item's parameter field.
            if (ctrl != null && string.Compare(ctrl.Parameter, parameter) == 0)
            {
                try
                {
                    string url = CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.SettingsManager.GetWebMCUrl;
                    // A false return shows a modal error message, while exceptions are only
                    // logged.
                    if (ProcessHelper.Instance.StartDefaultBrowser(url) == false)
                    {
                        // Browser could not be opened
                        MessageBoxManager.Instance.ShowModalMessageBox( 
                            OILanguageController.GetInstance.ErrorMessage.Category, OILanguageController.GetInstance.ErrorMessage.ErrorWebMcURLNotAvailable);
                    }
                }
                catch (Exception err)
                {
                    // Only the message is logged here, without the exception object.
                    ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), err.Message);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
