/*
 * Inspector command bar button that transfers the current call to voicemail. Its caption is fixed
 * text from the language controller, with no state-dependent image swap. A click sends
 * TransferToVM with the call id.
 */
using System;
using System.Reflection;

using Microsoft.Office.Core;

using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
    public class TransferVMCallItem : AbstractInspectorCommandBarCallControlItem
    {
        #region Constructor
        public TransferVMCallItem(AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator, CallControlButtonType.TransferToVM)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            FeatureName = "Call.Control.TransferToVM";

            Image = Resources.transfertoVM_bmp;

            Mask = Resources.transfertoVM_mask_bmp;

            Tag = "CA_ins_TransferToVM";

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion Constructor

        #region Override Methods
        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // The caption is reread on each language update, so it follows a language switch.
            Caption = OILanguageController.GetInstance.Call.TransferToVM;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Adds only debug logging around the base availability update.
        /// </summary>
        protected override void UpdateAvailability()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            base.UpdateAvailability();

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion Override Methods

        #region Handle event
        protected override void ButtonClicked(CommandBarButton ctrl, ref bool cancelDefault)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // The click is handled only when the control's Parameter equals this item's parameter.
            if (ctrl != null && string.Compare(ctrl.Parameter, parameter) == 0)
            {
                try
                {
                    if ((currentCallControlInfo != null) && (!string.IsNullOrEmpty(currentCallControlInfo.CallId)))
                    {
                        // No request is sent without current call info and a non-empty call id;
                        // errors from the call manager are logged and swallowed.
                        CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.TransferToVM(currentCallControlInfo.CallId);
                    }
                }
                catch (Exception exception)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
                }
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion Handle event
    }
}
