/*
 * Defines the inspector call-control button that writes a memo for the current call. The
 * constructor sets its feature name, image, mask and tag, and UpdateLanguage takes the caption
 * from the language controller. A matching click passes the current call's ID to the controller's
 * CallManager.WriteMemo.
 */
using System;
using System.Reflection;

using Lorvolin.LoggerIF;

using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationDataContracts;

using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems {
    public class MemoItem : AbstractInspectorCommandBarCallControlItem {
        public MemoItem(AbstractInspectorCommandBar commandBar, bool addSeparator) : base(commandBar, addSeparator, CallControlButtonType.Memo) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            this.FeatureName = "Call.Control.Memo";

            this.Image = Properties.Resources.writeMemo_bmp;
            this.Mask = Properties.Resources.writeMemo_mask_bmp;
            this.Tag = "CA_ins_WriteMemo";

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        override protected void UpdateLanguage() {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            this.Caption = OILanguageController.GetInstance.Call.WriteMemo;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        override protected void ButtonClicked(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Office can raise Click on every button that shares a Tag, so only a click whose
            // Parameter equals this item's parameter is acted on.
            if (ctrl != null && string.Compare(ctrl.Parameter, this.parameter) == 0) {
                try {
                    // send memo with call ID
                    if (this.currentCallControlInfo != null && !string.IsNullOrEmpty(this.currentCallControlInfo.CallId)) {
                        // With no current call or an empty CallId the click does nothing.
                        this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.WriteMemo(this.currentCallControlInfo.CallId);
                    }

                } catch (Exception ex) {
                    // Exceptions are logged and not rethrown, so a failing memo request never
                    // escapes into the Office click event.
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);

                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

    }
}
