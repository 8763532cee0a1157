/*
 * Call-control toolbar for an inspector window that binds to one call at a time. The constructor
 * adds eleven child items in display order. Once events are connected, the bar waits for the
 * inspector's activation request. The first non-null call info becomes the current call, and the
 * bar stops listening for activation. Later commands from the call manager replace the stored info
 * when the call ID matches or is flagged as changed. An "Idle" status, or a "Log Out" login
 * status, clears the call and starts listening for activation again.
 */
using System;
using System.Reflection;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationCommon.Login;
using Lorvolin.CA.OutlookIntegration2003.Inspector;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem;
using Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem.CallControlCommandBarItems;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBar
{
    internal class InspectorCallControlCommandBar : AbstractInspectorCommandBar
    {
        #region Members

        /// <summary>
        /// The call this bar is bound to; null means unbound and listening for
        /// ActivateCallControlRequest.
        /// </summary>
        private CallControlInfo currentCallControlInfo;

        #endregion

        #region Constructor

        internal InspectorCallControlCommandBar(WrappedInspector wrappedInspector)
            : base(wrappedInspector)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // Becomes the Office bar name when the base Initialize creates the bar.
            Name = "Call Control";

            // Add child items 
            CommandBarItems.Add(new InspectorContactCallControlItem(this, false));
            CommandBarItems.Add(new CallStatusItem(this, false));
            CommandBarItems.Add(new AnswerCallItem(this, false));
            CommandBarItems.Add(new RedirectCallItem(this, false));
            CommandBarItems.Add(new HangUpCallItem(this, false));
            CommandBarItems.Add(new TransferCallComboBoxItem(this, false));
            CommandBarItems.Add(new HoldCallItem(this, false));
            CommandBarItems.Add(new CallParkItem(this, false));
            CommandBarItems.Add(new RecordToVMItem(this, false));
            CommandBarItems.Add(new TransferVMCallItem(this, false));
            CommandBarItems.Add(new MemoItem(this, false));

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Events

        protected override void ConnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                // The base hookup runs first and subscribes to language changes.
                base.ConnectEvents();

                // Connect events.
                WrappedInspector.ActivateCallControlRequest += new CallControlDelegateEventHandler(Activate);
                WrappedInspector.Manager.ThisAddIn.Controller.CallManager.CallControlCommandReceived += new CallControlDelegateEventHandler(OnCallControlCommandReceived);

                // Handle LoginStatusChanged
                WrappedInspector.Manager.ThisAddIn.Controller.AccountManager.LoginStatusChanged += new LoginStatusChangeEventHandler(AccountManagerLoginStatusChanged);
            }
            catch (NullReferenceException err)
            {
                // A missing link in the inspector, manager or controller chain is logged only as a
                // warning; any handlers added before the null was reached stay attached.
                ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), err.Message, err);
            }
            catch (Exception err)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), err.Message, err);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected override void DisconnectEvents()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            try
            {
                // This is harmless when Activate has already detached itself after binding to a
                // call.
                WrappedInspector.ActivateCallControlRequest -= new CallControlDelegateEventHandler(Activate);
                WrappedInspector.Manager.ThisAddIn.Controller.CallManager.CallControlCommandReceived -= new CallControlDelegateEventHandler(OnCallControlCommandReceived);

                // Handle LoginStatusChanged
                WrappedInspector.Manager.ThisAddIn.Controller.AccountManager.LoginStatusChanged -= new LoginStatusChangeEventHandler(AccountManagerLoginStatusChanged);

                // The base unhook runs last and is skipped if an earlier line throws.
                base.DisconnectEvents();

            }
            catch (Exception err)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), err.Message, err);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Control Event Handlers

        private void Activate(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            
            // Binds only while unbound, so a second activation request cannot replace the current
            // call.
            if((currentCallControlInfo == null) && (callControlInfo != null) && (WrappedInspector != null))
	        {
                currentCallControlInfo = callControlInfo;
                UpdateUI();
                // If UpdateUI found the call idle, Deactivate has already cleared it and added
                // Activate a second time; this removal takes one copy off, leaving the bar unbound
                // and still listening once.
                WrappedInspector.ActivateCallControlRequest -= new CallControlDelegateEventHandler(Activate);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void Deactivate()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // Acts only while bound, so repeated Idle or log-out signals add Activate just once.
            if ((currentCallControlInfo != null) && (WrappedInspector != null))
	        {
                currentCallControlInfo = null;
                WrappedInspector.ActivateCallControlRequest += new CallControlDelegateEventHandler(Activate);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        protected override void UpdateLanguage()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // The caption does not depend on the call; it always uses the common label from the
            // language controller.
            Caption = OILanguageController.GetInstance.Common.LorvolinPBX;

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Ignored while unbound; commands for another call ID are dropped unless IsCallIdChanged
        /// is set, which lets a call whose ID changes keep the binding.
        /// </summary>
        private void OnCallControlCommandReceived(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // if there is a call and data is not null
            if (
                (currentCallControlInfo != null) &&
                (callControlInfo != null)
                )
            {
                // if call Id is same or call ID is updated
                if ((string.Compare(callControlInfo.CallId, currentCallControlInfo.CallId) == 0) || (callControlInfo.IsCallIdChanged == true))
                {

                    // if info is updated
                    if (callControlInfo.CompareTo(currentCallControlInfo) != 0)
                    {
                        currentCallControlInfo = callControlInfo;

                        // update UI
                        UpdateUI();
                    }
                    else// not updated
                    {
                        // The new info is stored even when CompareTo reports it equal, so the
                        // newest object is kept, but the UI is not refreshed.
                        currentCallControlInfo = callControlInfo;
                    }
                }
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void UpdateUI()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // if command bar is exist 
            if (
                (CommandBar != null) &&
                (currentCallControlInfo != null)
                )
            {

                // Only "Idle" has an effect; any other status, including null or empty, leaves the
                // binding as it is.
                string callStatus = currentCallControlInfo.CallStatus;

                if (!string.IsNullOrEmpty(callStatus))
                {
                    switch (callStatus)
                    {
                        // when the phone is "Idle" state
                        case "Idle":
                            // Unbinds so that the next activation request can attach another call.
                            Deactivate();
                            break;

                        default:
                            break;
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #region Handlers
        private void AccountManagerLoginStatusChanged(string loginStatus)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // An exact, case-sensitive match on "Log Out"; any other status is ignored.
            if (loginStatus == "Log Out")
            {
                // Clear current call info; the next call can take the toolbar again
                Deactivate();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
