/*
 * A contact button in an inspector whose support and enabled checks pass only while no call is
 * tied to the inspector. The inspector raises ActivateCallControlRequest to attach a call, and
 * Activate stores it in currentCallControlInfo. Later commands from the call manager replace it
 * when they concern the same call, and an Idle status or a log-out clears it through Deactivate.
 * ConnectEvents and DisconnectEvents add and remove three handlers together with the base class's.
 */
using System;
using System.Windows.Forms;
using Lorvolin.CA.OutlookIntegrationCommon.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Login;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegration2003.InspectorCommandBarItem
{
    public class InspectorContactCallControlItem : InspectorContactItem
    {
        /// <summary>
        /// The call currently tied to the inspector, or null. Activate sets it,
        /// OnCallControlCommandReceived replaces it and Deactivate clears it.
        /// </summary>
        private CallControlInfo currentCallControlInfo;

        public InspectorContactCallControlItem(InspectorCommandBar.AbstractInspectorCommandBar commandBar, bool addSeparator)
            : base(commandBar, addSeparator)
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());
            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        protected override void ConnectEvents()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            base.ConnectEvents();

            // Every call-control command reaches this item, and OnCallControlCommandReceived
            // filters them by call id.
            this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.CallControlCommandReceived += new CallControlDelegateEventHandler(OnCallControlCommandReceived);
            this.CommandBar.WrappedInspector.ActivateCallControlRequest += new CallControlDelegateEventHandler(this.Activate);

            this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.AccountManager.LoginStatusChanged += new LoginStatusChangeEventHandler(this.AccountManagerLoginStatusChanged);

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        protected override void DisconnectEvents()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            base.DisconnectEvents();

            // Removal uses the same method groups as ConnectEvents, so each subscription added
            // there is undone.
            this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.CallManager.CallControlCommandReceived -= OnCallControlCommandReceived;
            this.CommandBar.WrappedInspector.ActivateCallControlRequest -= this.Activate;
            
            this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.AccountManager.LoginStatusChanged -= this.AccountManagerLoginStatusChanged;

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        protected override void UpdateAvailability()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            try
            {
                // Called from a non-UI thread, the work is queued to the UI thread with
                // BeginInvoke and this call returns without updating.
                if (this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor.InvokeRequired)
                {
                    this.CommandBar.WrappedInspector.Manager.ThisAddIn.Controller.UIThreadAccessor.BeginInvoke(
                        (MethodInvoker)(() =>
                        {
                            this.UpdateAvailability();
                        })
                        );
                }
                else if ((this.IsControlExist()) && (this.currentCallControlInfo != null) && (this.currentCallControlInfo.CallStatus == "Idle"))
                {
                    this.Deactivate();
                    base.UpdateAvailability();
                }
                else if (this.IsControlExist())
                {
                    base.UpdateAvailability();
                }
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), exception.Message, exception);
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        protected override bool CheckSupported()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            bool result = false;

            // True only with no call. For example, after Activate with a Talking call it returns
            // false until an Idle status or a log-out clears the call.
            if (this.currentCallControlInfo == null)
            {
                result = true;
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());

            return result;
        }

        protected override bool CheckEnabled()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            bool result = false;

            if (this.currentCallControlInfo == null)
            {
                result = true;
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());

            return result;
        }

        private void Activate(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            try
            {
                // A null request is ignored and the current call, if any, is kept.
                if (callControlInfo != null)
                {
                    this.currentCallControlInfo = callControlInfo;
                    this.UpdateAvailability();
                }
            }
            catch (NullReferenceException nullrefexception)
            {
                // Null-reference failures are logged as warnings and everything else as errors;
                // neither reaches the event source.
                ErrorLog.Instance.Warning(System.Reflection.MethodBase.GetCurrentMethod(), nullrefexception.Message, nullrefexception);
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), exception.Message, exception);
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void Deactivate()
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            try
            {
                this.currentCallControlInfo = null;
                // Removing before adding leaves Activate attached once, whether it was attached
                // once or not at all.
                this.CommandBar.WrappedInspector.ActivateCallControlRequest -= this.Activate;
                this.CommandBar.WrappedInspector.ActivateCallControlRequest += new CallControlDelegateEventHandler(this.Activate);
            }
            catch (NullReferenceException nullrefexception)
            {
                ErrorLog.Instance.Warning(System.Reflection.MethodBase.GetCurrentMethod(), nullrefexception.Message, nullrefexception);
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), exception.Message, exception);
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void OnCallControlCommandReceived(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            // Commands arriving before Activate or after Deactivate are dropped.
            if ((this.currentCallControlInfo != null) && (callControlInfo != null))
            {
                // A matching CallId, or a command flagged IsCallIdChanged whatever its id, is
                // taken as this inspector's call, so the stored info follows a call whose id
                // changes.
                if ((string.Compare(callControlInfo.CallId, this.currentCallControlInfo.CallId) == 0) || callControlInfo.IsCallIdChanged)
                {
                    // Only a change detected by CompareTo triggers an update. An equal command
                    // still replaces the stored object, so later comparisons start from the newest
                    // instance.
                    if (callControlInfo.CompareTo(this.currentCallControlInfo) != 0)
                    {
                        this.currentCallControlInfo = callControlInfo;
                        this.UpdateAvailability();
                    }
                    else
                    {
                        this.currentCallControlInfo = callControlInfo;
                    }
                }
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }

        private void AccountManagerLoginStatusChanged(string loginStatus)
        {
            DebugLog.Instance.Enter(System.Reflection.MethodBase.GetCurrentMethod());

            // Only the exact string Log Out clears the call, and this path does not call
            // UpdateAvailability itself.
            if (loginStatus == "Log Out")
            {
                this.Deactivate();
            }

            DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
