/*
 * Defines the inspector command-bar button that answers the current call. The constructor sets its
 * feature name, images and tag and passes the Answer button type to the shared call-control base
 * class. Initialize then switches the button to show both icon and caption. A click answers the
 * call whose details the base class keeps in currentCallControlInfo.
 */
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using System;
using System.Reflection;
using Microsoft.Office.Core;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
    public class AnswerCallItem : AbstractInspectorCommandBarCallControlItem
    {
        public AnswerCallItem(AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator, CallControlButtonType.Answer)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            this.FeatureName = "Call.Control.Answer";

            this.Image = Resources.answer_bmp;
            this.Mask = Resources.answer_mask_bmp;

            this.Tag = "CA_ins_Answer";

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            base.Initialize();
            // Applied after base initialization, so the button shows both its icon and its
            // caption.
            this.Style = MsoButtonStyle.msoButtonIconAndCaption;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            Caption = OILanguageController.GetInstance.Call.AnswerCall;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        protected override void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Office raises Click for every control that shares a tag, so comparing Parameter with
            // this item's value limits the action to this button. string.Compare returns 0 for
            // equal strings, including two nulls.
            if (null != ctrl
                && 0 == string.Compare(ctrl.Parameter, parameter))
            {
                try
                {
                    // Nothing is answered when there is no current call or when its CallId is null
                    // or empty. Errors from the call manager are logged, not rethrown.
                    if (null != currentCallControlInfo && !string.IsNullOrEmpty(currentCallControlInfo.CallId))
                    {
                        CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.AnswerCall(currentCallControlInfo.CallId);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), ex.Message, ex);
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
    }
}
