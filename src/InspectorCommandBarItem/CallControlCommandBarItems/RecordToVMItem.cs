/*
 * Inspector command bar button that drives recording to voicemail and shows itself as either
 * record or stop-recording. The call's control button states decide it: it counts as supported
 * when either the RecordToVM or the StopRecordToVM state is visible, and as enabled when either is
 * enabled. UpdateUI swaps the image, mask and caption to the stop variant while StopRecordToVM is
 * visible, otherwise to the record variant. A click sends the same RecordToVM request with the
 * call id in either variant.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Office.Core;

using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar;
using Lorvolin.CA.OutlookIntegration2003.Properties;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
    public class RecordToVMItem : AbstractInspectorCommandBarCallControlItem
    {
        #region Constructor
        public RecordToVMItem(AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator, CallControlButtonType.RecordToVM)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            FeatureName = "Call.Control.RecordToVM";

            // The record variant is the starting look; UpdateUI swaps it when the stop state is
            // visible.
            Image = Resources.recordtoVM_bmp;

            Mask = Resources.recordtoVM_mask_bmp;

            Tag = "CA_ins_RecordToVM";

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion Constructor

        #region Override Methods
        /// <summary>
        /// A missing key counts as not enabled, and a null call info or button map gives false. For
        /// example, a StopRecordToVM state that is disabled and a RecordToVM state that is enabled
        /// give true.
        /// </summary>
        protected override bool CheckEnabled()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            bool isEnabled = false;

            if (currentCallControlInfo != null && currentCallControlInfo.CallControlButton != null)
            {
                // Check if stop record to vm is showing or if record to vm is showing
                bool recordStopVm = false;
                if (currentCallControlInfo.CallControlButton.ContainsKey(CallControlButtonType.StopRecordToVM))
                {
                    recordStopVm = currentCallControlInfo.CallControlButton[CallControlButtonType.StopRecordToVM].Enabled;
                }

                bool recordVm = false;
                if (currentCallControlInfo.CallControlButton.ContainsKey(CallControlButtonType.RecordToVM))
                {
                    recordVm = currentCallControlInfo.CallControlButton[CallControlButtonType.RecordToVM].Enabled;
                }
                isEnabled = recordStopVm || recordVm;
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());

            return isEnabled;
        }

        /// <summary>
        /// Same shape as CheckEnabled but uses Visible. Each flag is assigned only when Visible is
        /// already true, so the result is true exactly when either state is present and visible.
        /// </summary>
        protected override bool CheckSupported()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            bool isSupported = false;

            if (currentCallControlInfo != null && currentCallControlInfo.CallControlButton != null)
            {
                // Check if stop record to vm is showing or if record to vm is showing
                bool recordStopVm = false;
                if (currentCallControlInfo.CallControlButton.ContainsKey(CallControlButtonType.StopRecordToVM) && currentCallControlInfo.CallControlButton[CallControlButtonType.StopRecordToVM].Visible)
                {
                    recordStopVm = currentCallControlInfo.CallControlButton[CallControlButtonType.StopRecordToVM].Visible;
                }

                bool recordVm = false;
                if (currentCallControlInfo.CallControlButton.ContainsKey(CallControlButtonType.RecordToVM) && currentCallControlInfo.CallControlButton[CallControlButtonType.RecordToVM].Visible)
                {
                    recordVm = currentCallControlInfo.CallControlButton[CallControlButtonType.RecordToVM].Visible;
                }
                isSupported = recordStopVm || recordVm;
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());

            return isSupported;
        }

        protected override void UpdateUI()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // When called off the UI thread, the method re-posts itself asynchronously through
                // BeginInvoke and returns; the real update happens later on the UI thread.
                if (CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
                {
                    CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor.BeginInvoke(new MethodInvoker(() => UpdateUI()));
                    return;
                }

                if (currentCallControlInfo != null && currentCallControlInfo.CallControlButton != null)
                {
                    // The stop variant wins when both states are visible. When neither is visible,
                    // nothing is changed and the previous image and caption stay.
                    if (currentCallControlInfo.CallControlButton.ContainsKey(CallControlButtonType.StopRecordToVM) && currentCallControlInfo.CallControlButton[CallControlButtonType.StopRecordToVM].Visible)
                    {
                        SetImage = IPictureDispConverter.GetIPictureDispFromPicture(Resources.stopRecordToVM_bmp);
                        SetMask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.stopRecordtovm_mask_bmp);
                        Caption = OILanguageController.GetInstance.Call.StopRecording;
                    }
                    else if (currentCallControlInfo.CallControlButton.ContainsKey(CallControlButtonType.RecordToVM) && currentCallControlInfo.CallControlButton[CallControlButtonType.RecordToVM].Visible)
                    {
                        SetImage = IPictureDispConverter.GetIPictureDispFromPicture(Resources.recordtoVM_bmp);
                        SetMask = IPictureDispConverter.GetIPictureDispFromPicture(Resources.recordtoVM_mask_bmp);
                        Caption = OILanguageController.GetInstance.Call.RecordToVM;
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Disabling only refreshes the image and caption from the current state.
        /// </summary>
        protected override void DisableUI()
        {
            UpdateUI();
        }

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // The refresh runs only when the control exists and a command bar is attached.
            if (IsControlExist() && CommandBar != null)
            {
                UpdateUI();
            }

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
                        // Both the record and the stop-recording looks send this same request;
                        // calls without an id are ignored.
                        CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.RecordToVM(currentCallControlInfo.CallId);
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
