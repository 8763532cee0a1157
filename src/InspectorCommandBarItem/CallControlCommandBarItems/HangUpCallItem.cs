using System;
using System.Reflection;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
    /// <summary>
    /// Inspector toolbar button that hangs up the call the window follows.
    /// </summary>
    public class HangUpCallItem : AbstractInspectorCommandBarCallControlItem
    {
        public HangUpCallItem(AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator, CallControlButtonType.HangUp)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            FeatureName = "Call.Control.HangUp";
            Image = Resources.hangUp_bmp;
            Mask = Resources.hangUp_mask_bmp;
            Tag = "CA_ins_HangUpCall";

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            Caption = OILanguageController.GetInstance.Call.HangUpCall;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Only the button whose Parameter matches this item acts; a call without an id is
        /// ignored.
        /// </summary>
        protected override void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (ctrl != null && string.Compare(ctrl.Parameter, parameter) == 0)
            {
                try
                {
                    if (currentCallControlInfo != null && !string.IsNullOrEmpty(currentCallControlInfo.CallId))
                    {
                        CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.HangUpCall(currentCallControlInfo.CallId);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
    }
}
