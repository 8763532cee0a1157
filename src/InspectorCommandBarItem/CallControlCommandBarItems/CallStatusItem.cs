/*
 * Shows the state of the call attached to an Outlook inspector as an icon and caption on its
 * command bar. The item is supported and enabled only while the inherited currentCallControlInfo
 * is set. UpdateUI maps the call's status string to a picture, a mask and a localized caption,
 * first moving itself to the UI thread when called from another thread. UpdateLanguage reuses
 * UpdateUI so a language change rewrites the caption, then calls RefreshUI.
 */
using System;
using System.Windows.Forms;
using stdole;
using Office = Microsoft.Office.Core;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems
{
    public class CallStatusItem : AbstractInspectorCommandBarCallControlItem
    {

        #region Constructor
        /// <summary>
        /// Passes CallControlButtonType.Status to the base and sets the feature name and
        /// command-bar tag for this control.
        /// </summary>
        public CallStatusItem(InspectorCommandBar.AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator, CallControlButtonType.Status)
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            this.FeatureName = "Call.Control.Status";
            this.Tag = "CA_ins_CallStatus";

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Update the caption of each command bar item
        /// </summary>
        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            // Nothing is redrawn until the control exists and is attached to a command bar.
            if ((this.IsControlExist()) && (this.CommandBar != null))
            {
                this.UpdateUI();
                this.RefreshUI();
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Supported only while a call is present
        /// </summary>
        /// <returns></returns>
        protected override bool CheckSupported()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            bool result = false;

            // Returns true only while currentCallControlInfo is non-null; CheckEnabled below
            // applies the same test.
            if (this.currentCallControlInfo != null)
            {
                result = true;
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());

            return result;
        }

        /// <summary>
        /// Enabled only while a call is present
        /// </summary>
        /// <returns></returns>
        protected override bool CheckEnabled()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            bool result = false;

            if (this.currentCallControlInfo != null)
            {
                result = true;
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());

            return result;
        }

        protected override void UpdateUI()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                // Off the UI thread, the call is queued with BeginInvoke and this invocation
                // returns at once; the queued call then runs the rest on the UI thread.
                if (this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
                {
                    this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor.BeginInvoke(
                        (MethodInvoker)(() =>
                        {
                            this.UpdateUI();
                        })
                        );
                }
                else if ((this.IsControlExist()) && (this.currentCallControlInfo != null))
                {
                    string callStatus = this.currentCallControlInfo.CallStatus;
                    // A null CallStatus leaves the picture and caption as they were.
                    if (callStatus != null)
                    {
                        IPictureDisp setImage = null;
                        IPictureDisp setMask = null;
                        string setCaption = string.Empty;

                        // Matching is exact and case-sensitive. Incoming, outgoing and recall
                        // ringing share the ringing picture but get different captions, while
                        // Conferenced gets its own picture but the same connected caption as
                        // Talking.
                        switch (callStatus)
                        {
                            case "IncomingRinging":
                                setImage = Properties.Resources.ringing_bmp.GetIPictureDispFromPicture();
                                setMask = Properties.Resources.ringing_mask_bmp.GetIPictureDispFromPicture();
                                setCaption = OILanguageController.GetInstance.Call.StatusIncoming;
                                break;
                            case "OutgoingRinging":
                                setImage = Properties.Resources.ringing_bmp.GetIPictureDispFromPicture();
                                setMask = Properties.Resources.ringing_mask_bmp.GetIPictureDispFromPicture();
                                setCaption = OILanguageController.GetInstance.Call.StatusRinging;
                                break;
                            case "Recall":
                                setImage = Properties.Resources.ringing_bmp.GetIPictureDispFromPicture();
                                setMask = Properties.Resources.ringing_mask_bmp.GetIPictureDispFromPicture();
                                setCaption = OILanguageController.GetInstance.Call.StatusRecall;
                                break;
                            case "Talking":
                                setImage = Properties.Resources.connected_bmp.GetIPictureDispFromPicture();
                                setMask = Properties.Resources.connected_mask_bmp.GetIPictureDispFromPicture();
                                setCaption = OILanguageController.GetInstance.Call.StatusConnected;
                                break;
                            case "Hold":
                                setImage = Properties.Resources.Onhold_bmp.GetIPictureDispFromPicture();
                                setMask = Properties.Resources.Onhold_mask_bmp.GetIPictureDispFromPicture();
                                setCaption = OILanguageController.GetInstance.Call.StatusHold;
                                break;
                            case "Conferenced": 
                                setImage = Properties.Resources.conference_status_bmp.GetIPictureDispFromPicture();
                                setMask = Properties.Resources.conference_status_mask_bmp.GetIPictureDispFromPicture();
                                setCaption = OILanguageController.GetInstance.Call.StatusConnected;
                                break;
                        }

                        // An unlisted status, for example Idle, leaves both values null, so the
                        // previous picture stays while the caption below is set to empty.
                        if ((setImage != null) && (setMask != null))
                        {
                            this.SetImage = setImage;
                            this.SetMask = setMask;
                        }

                        this.Caption = setCaption;
                    }
                }
            }

            catch (Exception exception)
            {
                ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), exception.Message, exception);
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        protected override void ButtonClicked(Office.CommandBarButton ctrl, ref bool cancelDefault)
        {
        }
        #endregion
    }
}
