/*
 * Keeps the calls handed to AddCall and, on each Show, builds a fresh context menu from them: a
 * bold disabled header per call, then one entry per action that the call's button map marks
 * visible. Clicking an entry runs a request on the CallManager of the controller set through
 * SetController, looked up at click time, so clicks with no controller only log a warning. The
 * list, the controller and one reused ContextMenuStrip are the state the public methods share, and
 * ClearAll empties the list and the open menu together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Controller;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Call
{
    /// <summary>
    /// The menu of the active calls: for each call a bold (disabled) "number - status" line
    /// followed by the actions its button map shows (Answer, Hang Up, Hold, Retrieve, Park,
    /// Redirect, Record to / Stop Recording, Transfer to Voice Mail, Write Memo; disabled where
    /// the map says so). An entry acts on its call through the CallManager. Use it on the UI
    /// thread.
    /// </summary>
    public class CallMenu
    {
        #region Private Attributes
        /// <summary>
        /// Menu order follows this list, and because AddCall removes before appending, an updated
        /// call moves to the end.
        /// </summary>
        private readonly List<CallControlInfo> calls = new List<CallControlInfo>();
        /// <summary>
        /// Read only in Run, so entries of an already open menu act through whatever controller is
        /// set at the moment they are clicked.
        /// </summary>
        private OutlookIntegrationController controller;
        /// <summary>
        /// Created on the first Show that has calls and reused afterwards; ShowItems disposes the
        /// previous entries each time.
        /// </summary>
        private ContextMenuStrip contextMenu;
        #endregion

        #region Public methods
        public void SetController(OutlookIntegrationController controller)
        {
            this.controller = controller;
        }

        public void ResetController()
        {
            controller = null;
        }

        /// <summary>Adds a call, or replaces the one with the same id.</summary>
        public void AddCall(CallControlInfo callControlInfo)
        {
            if (callControlInfo != null)
            {
                // Keeps at most one entry per call id; for example, with calls A and B, AddCall
                // with a newer A gives B then the newer A.
                calls.RemoveAll(call => call.CallId == callControlInfo.CallId);
                calls.Add(callControlInfo);
            }
        }

        /// <summary>Removes all calls and closes the menu if it is open.</summary>
        public void ClearAll()
        {
            calls.Clear();
            if (contextMenu != null)
            {
                // Closing first keeps the menu from staying on screen while its entries are
                // removed and disposed.
                contextMenu.Close();
                contextMenu.ClearItems();
            }
        }

        /// <summary>Opens the menu at screen position (left, top); without calls nothing opens.</summary>
        public void Show(int left, int top)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            List<ToolStripItem> items = new List<ToolStripItem>();
            foreach (CallControlInfo call in calls)
            {
                // Separators go only between call blocks, never before the first one.
                if (items.Count > 0)
                {
                    items.Add(new ToolStripSeparator());
                }
                ToolStripMenuItem callItem = new ToolStripMenuItem(GetCallText(call));
                callItem.Font = new Font(callItem.Font, FontStyle.Bold);
                // Disabled so the header reads as a label and cannot be clicked.
                callItem.Enabled = false;
                items.Add(callItem);
                AddActionItems(items, call);
            }

            // Every call adds at least its header, so items is empty only when there are no calls,
            // and then no menu is created or shown.
            if (items.Count > 0)
            {
                if (contextMenu == null)
                {
                    contextMenu = new ContextMenuStrip();
                }
                contextMenu.ShowItems(items, left, top);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Private methods
        /// <summary>"number - status", with the status as the call status button shows it.</summary>
        private static string GetCallText(CallControlInfo call)
        {
            OILanguageController.CallSection texts = OILanguageController.GetInstance.Call;
            string status;
            switch (call.CallStatus)
            {
                case CallState.IncomingRinging:
                    status = texts.StatusIncoming;
                    break;
                case CallState.OutgoingRinging:
                    status = texts.StatusRinging;
                    break;
                case CallState.Recall:
                    status = texts.StatusRecall;
                    break;
                case CallState.Talking:
                case CallState.Conferenced:
                    status = texts.StatusConnected;
                    break;
                case CallState.Hold:
                    status = texts.StatusHold;
                    break;
                default:
                    // Any other status, such as Idle or one not listed, is shown as the raw status
                    // value.
                    status = call.CallStatus;
                    break;
            }
            string number = string.IsNullOrEmpty(call.CallerNumber) ? "?" : call.CallerNumber;
            // For example, an empty number with an empty status gives "?", and number 201 on hold
            // gives "201 - " followed by the localized hold text.
            return string.IsNullOrEmpty(status) ? number : number + " - " + status;
        }

        /// <summary>Adds an entry for each action whose button the call's map shows.</summary>
        private void AddActionItems(List<ToolStripItem> items, CallControlInfo call)
        {
            OILanguageController.CallSection texts = OILanguageController.GetInstance.Call;
            // Copied into a local so each action captures the id of this call as it was when the
            // menu was built.
            string callId = call.CallId;
            AddActionItem(items, call, CallControlButtonType.Answer, texts.AnswerCall, delegate(CallManager manager) { manager.AnswerCall(callId); });
            AddActionItem(items, call, CallControlButtonType.HangUp, texts.HangUpCall, delegate(CallManager manager) { manager.HangUpCall(callId); });
            AddActionItem(items, call, CallControlButtonType.Hold, texts.HoldCall, delegate(CallManager manager) { manager.HoldCall(callId); });
            AddActionItem(items, call, CallControlButtonType.Retrieve, texts.RetrieveCall, delegate(CallManager manager) { manager.RetrieveCall(callId); });
            AddActionItem(items, call, CallControlButtonType.Park, texts.ParkCall, delegate(CallManager manager) { manager.ParkCall(callId); });
            AddActionItem(items, call, CallControlButtonType.Redirect_Direct, texts.RedirectCall, delegate(CallManager manager) { manager.RedirectCall(callId); });
            AddActionItem(items, call, CallControlButtonType.RecordToVM, texts.RecordToVM, delegate(CallManager manager) { manager.RecordToVM(callId); });
            // Stop Recording sends the same RecordToVM request, because that request stops
            // recording when the call is already recording.
            AddActionItem(items, call, CallControlButtonType.StopRecordToVM, texts.StopRecording, delegate(CallManager manager) { manager.RecordToVM(callId); });
            AddActionItem(items, call, CallControlButtonType.TransferToVM, texts.TransferToVM, delegate(CallManager manager) { manager.TransferToVM(callId); });
            AddActionItem(items, call, CallControlButtonType.Memo, texts.WriteMemo, delegate(CallManager manager) { manager.WriteMemo(callId); });
        }

        private void AddActionItem(List<ToolStripItem> items, CallControlInfo call, CallControlButtonType buttonType, string text, Action<CallManager> action)
        {
            CallControlButtonState state;
            // A call with no button map, no entry for this button, a null state or an invisible
            // state gets no entry; its Enabled flag comes straight from the state.
            if (call.CallControlButton != null && call.CallControlButton.TryGetValue(buttonType, out state) && state != null && state.Visible)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(text);
                item.Enabled = state.Enabled;
                item.Click += delegate { Run(buttonType, action); };
                items.Add(item);
            }
        }

        private void Run(CallControlButtonType buttonType, Action<CallManager> action)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // A null controller or CallManager only logs a warning, so the click does nothing.
                if (controller != null && controller.CallManager != null)
                {
                    action(controller.CallManager);
                }
                else
                {
                    ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "No controller for " + buttonType);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request are logged and not rethrown, so they never escape
                // the menu's click handler.
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
