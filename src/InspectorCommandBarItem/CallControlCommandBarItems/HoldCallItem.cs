/*
 * A single inspector button that toggles between holding and retrieving the current call, driven
 * by the call control info held in the base class. Whether it is supported, whether it is enabled
 * and which face it shows all follow the Hold and Retrieve entries of that info's button
 * dictionary, and Retrieve takes precedence whenever it is visible. UpdateUI switches the image,
 * mask and caption and records in isHold which action a click will send. ButtonClicked then calls
 * HoldCall or RetrieveCall on the call manager with the current call ID. Language and disable
 * updates both go through UpdateUI, which reposts itself to the UI thread when called from another
 * thread.
 */
namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
    // <summary>
    // This is Hold command bar in inspector window.
    // </summary>
    public class HoldCallItem : AbstractInspectorCommandBarCallControlItem
    {
        /// <summary>
        /// It's true if the button is to do the Hold Call action
        /// </summary>
        private bool isHold;

        /// <summary>
        /// Initializes a new instance of the HoldCallItem class
        /// </summary>
        /// <param name="commandBar">the base command bar</param>
        /// <param name="addSeparator">Add a new separator item</param>
        public HoldCallItem(Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar.AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator, OutlookIntegrationDataContracts.CallControlButtonType.Hold)
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            // The item starts with the hold bitmaps; UpdateUI may later switch it to the retrieve
            // face.
            this.FeatureName = "Call.Control.Hold";
            this.Image = global::Lorvolin.CA.OutlookIntegration2003.Properties.Resources.Onhold_bmp;
            this.Mask = global::Lorvolin.CA.OutlookIntegration2003.Properties.Resources.Onhold_mask_bmp;
            this.Tag = "CA_ins_HoldCall";
            // Starting as true means a click before any UpdateUI sends HoldCall.
            this.isHold = true;
            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Update captions in each language
        /// </summary>
        protected override void UpdateLanguage()
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            // Caption is set only inside UpdateUI, so a language change is applied by re-running
            // it; the guard avoids touching a control that does not exist or a null CommandBar,
            // which UpdateUI dereferences.
            if (this.IsControlExist() && this.CommandBar != null)
            {
                this.UpdateUI();
            }

            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Check to enable this command bar
        /// </summary>
        /// <returns>True if check pass</returns>
        protected override bool CheckEnabled()
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            bool result = false;
            if (this.currentCallControlInfo != null)
            {
                if (this.currentCallControlInfo.CallControlButton != null)
                {
                    bool isRetrieveEnabled = false;
                    // A button counts only when its key is present and Visible is true; only then
                    // is its Enabled flag used.
                    if (this.currentCallControlInfo.CallControlButton.ContainsKey(OutlookIntegrationDataContracts.CallControlButtonType.Retrieve) && this.currentCallControlInfo.CallControlButton[OutlookIntegrationDataContracts.CallControlButtonType.Retrieve].Visible)
                    {
                        isRetrieveEnabled = this.currentCallControlInfo.CallControlButton[OutlookIntegrationDataContracts.CallControlButtonType.Retrieve].Enabled;
                    }

                    bool isHoldEnabled = false;
                    if (this.currentCallControlInfo.CallControlButton.ContainsKey(OutlookIntegrationDataContracts.CallControlButtonType.Hold) && this.currentCallControlInfo.CallControlButton[OutlookIntegrationDataContracts.CallControlButtonType.Hold].Visible)
                    {
                        isHoldEnabled = this.currentCallControlInfo.CallControlButton[OutlookIntegrationDataContracts.CallControlButtonType.Hold].Enabled;
                    }

                    // Enabled if either action is usable. For example, Hold visible but disabled
                    // with Retrieve visible and enabled gives true, while Hold visible but
                    // disabled with no Retrieve entry gives false.
                    result = isRetrieveEnabled || isHoldEnabled;
                }
            }

            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Check if Command Bar is supported by platform
        /// </summary>
        /// <returns>True if it is supported</returns>
        protected override bool CheckSupported()
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            bool result = false;
            // Support depends only on visibility, not Enabled, so a visible but disabled Hold
            // button still counts as supported.
            if (this.currentCallControlInfo != null)
            {
                if (this.currentCallControlInfo.CallControlButton != null)
                {
                    bool isRetrieveSupported = false;
                    if (this.currentCallControlInfo.CallControlButton.ContainsKey(OutlookIntegrationDataContracts.CallControlButtonType.Retrieve))
                    {
                        isRetrieveSupported = this.currentCallControlInfo.CallControlButton[OutlookIntegrationDataContracts.CallControlButtonType.Retrieve].Visible;
                    }

                    bool isHoldSupported = false;
                    if (this.currentCallControlInfo.CallControlButton.ContainsKey(OutlookIntegrationDataContracts.CallControlButtonType.Hold))
                    {
                        isHoldSupported = this.currentCallControlInfo.CallControlButton[OutlookIntegrationDataContracts.CallControlButtonType.Hold].Visible;
                    }

                    // Missing info, a null dictionary, or neither key present and visible all give
                    // false.
                    result = isRetrieveSupported || isHoldSupported;
                }
            }

            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            return result;
        }

        /// <summary>
        /// Update UI to Retrieve or Hold
        /// </summary>
        protected override void UpdateUI()
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                // The command bar is changed only on the thread that owns UIThreadAccessor; from
                // another thread the call is queued with BeginInvoke and this call returns at
                // once, so the update happens later and asynchronously.
                if (this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
                {
                    System.Windows.Forms.Control uiThread = this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor;
                    uiThread.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate()
                        {
                            this.UpdateUI();
                            return;
                        });
                    return;
                }

                // With no call info, a null dictionary, or neither button visible, nothing changes
                // and isHold keeps its last value.
                if (this.currentCallControlInfo != null)
                {
                    if (this.currentCallControlInfo.CallControlButton != null)
                    {
                        // Retrieve is checked first, so when both buttons are visible the item
                        // shows Retrieve and a click retrieves the call.
                        if (this.currentCallControlInfo.CallControlButton.ContainsKey(OutlookIntegrationDataContracts.CallControlButtonType.Retrieve) && this.currentCallControlInfo.CallControlButton[OutlookIntegrationDataContracts.CallControlButtonType.Retrieve].Visible)
                        {
                            this.SetImage = Lorvolin.CA.OutlookIntegration2003.AddIn.IPictureDispConverter.GetIPictureDispFromPicture(global::Lorvolin.CA.OutlookIntegration2003.Properties.Resources.retrieve_bmp);
                            this.SetMask = Lorvolin.CA.OutlookIntegration2003.AddIn.IPictureDispConverter.GetIPictureDispFromPicture(global::Lorvolin.CA.OutlookIntegration2003.Properties.Resources.retrieve_mask_bmp);
                            this.Caption = global::Lorvolin.CA.OutlookIntegrationCommon.Language.OILanguageController.GetInstance.Call.RetrieveCall;
                            // isHold must match the face shown because ButtonClicked uses it to
                            // choose the call manager action.
                            this.isHold = false;
                        }
                        else if (this.currentCallControlInfo.CallControlButton.ContainsKey(OutlookIntegrationDataContracts.CallControlButtonType.Hold) && this.currentCallControlInfo.CallControlButton[OutlookIntegrationDataContracts.CallControlButtonType.Hold].Visible)
                        {
                            this.SetImage = Lorvolin.CA.OutlookIntegration2003.AddIn.IPictureDispConverter.GetIPictureDispFromPicture(global::Lorvolin.CA.OutlookIntegration2003.Properties.Resources.Onhold_bmp);
                            this.SetMask = Lorvolin.CA.OutlookIntegration2003.AddIn.IPictureDispConverter.GetIPictureDispFromPicture(global::Lorvolin.CA.OutlookIntegration2003.Properties.Resources.Onhold_mask_bmp);
                            this.Caption = global::Lorvolin.CA.OutlookIntegrationCommon.Language.OILanguageController.GetInstance.Call.HoldCall;
                            this.isHold = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Lorvolin.LoggerIF.ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Disable UI
        /// </summary>
        protected override void DisableUI()
        {
            // Disabling is not handled separately: the face is recomputed from the current call
            // info, the same as an update.
            this.UpdateUI();
        }

        /// <summary>
        /// Action when this button is clicked
        /// </summary>
        /// <param name="ctrl">Button UI control</param>
        /// <param name="cancelDefault">To cancel the default action</param>
        protected override void ButtonClicked(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            Lorvolin.LoggerIF.DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            if (ctrl != null)
            {
                // Clicks whose control Parameter differs from this item's parameter field are
                // ignored.
                if (string.Compare(ctrl.Parameter, this.parameter) == 0)
                {
                    try
                    {
                        if (this.currentCallControlInfo != null)
                        {
                            // No request is sent without a call ID; the action follows isHold as
                            // last set by UpdateUI, or the constructor's true.
                            if (!string.IsNullOrEmpty(this.currentCallControlInfo.CallId))
                            {
                                if (this.isHold)
                                {
                                    this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.HoldCall(this.currentCallControlInfo.CallId);
                                }
                                else
                                {
                                    this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.RetrieveCall(this.currentCallControlInfo.CallId);
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Call manager failures are logged and not rethrown from the click
                        // handler.
                        Lorvolin.LoggerIF.ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message, ex);
                    }
                }
            }

            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
