using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    /// <summary>
    /// Shows the caller's contact for each call. This base keeps the call id -> CallUi table; the
    /// add-in does the Outlook part.
    /// </summary>
    public abstract class AbstractCallUiManager
    {
        #region Private Attributes
        private readonly Dictionary<string, CallUi> callUiList = new Dictionary<string, CallUi>();
        #endregion

        #region Protected properties
        /// <summary>Call id -> CallUi.</summary>
        protected Dictionary<string, CallUi> CallUiList
        {
            get { return callUiList; }
        }
        #endregion

        #region Abstract methods
        public abstract void Initialize();

        public abstract void Deinitialize();

        /// <summary>A call started ringing: create its CallUi and show the contact.</summary>
        public abstract void InitializeCallUi(CallControlInfo callControlInfo);

        /// <summary>A call ended: close the contact unless the call was answered, and drop its CallUi.</summary>
        public abstract void DeinitializeCallUi(CallControlInfo callControlInfo, bool callAnswered);

        /// <summary>The name of the contact shown for the call, or empty.</summary>
        public abstract string GetCallUiName(CallControlInfo callControlInfo);

        public abstract void ShowCallUi(CallControlInfo callControlInfo, bool checkSetting);

        /// <summary>Links a contact window the user opened to its caller's call.</summary>
        public abstract void ActivateCallUi(object outlookInspector);

        /// <summary>Closes the contact window; false when nothing was closed.</summary>
        protected abstract bool CloseCallUi(CallUi callUi);
        #endregion

        #region Protected methods
        /// <summary>Adds or replaces the CallUi of a call.</summary>
        protected void AddCallUi(string callId, CallUi callUi)
        {
            if (!string.IsNullOrEmpty(callId) && callUi != null)
            {
                callUiList[callId] = callUi;
            }
        }

        protected CallUi GetCallUi(CallControlInfo callControlInfo)
        {
            return callControlInfo != null ? GetCallUi(callControlInfo.CallId) : null;
        }

        /// <summary>The CallUi of the call, or null.</summary>
        protected CallUi GetCallUi(string callId)
        {
            CallUi callUi = null;
            if (!string.IsNullOrEmpty(callId))
            {
                callUiList.TryGetValue(callId, out callUi);
            }
            return callUi;
        }

        /// <summary>Drops the CallUi of the call.</summary>
        protected virtual void RemoveCallUi(string callId, bool disposeContactItem)
        {
            if (!string.IsNullOrEmpty(callId))
            {
                callUiList.Remove(callId);
            }
        }

        protected void RemoveCallUi(CallControlInfo callControlInfo, bool disposeContactItem)
        {
            if (callControlInfo != null)
            {
                RemoveCallUi(callControlInfo.CallId, disposeContactItem);
            }
        }

        /// <summary>
        /// True when the call already has a CallUi with a contact item; isShowCallUi then tells
        /// whether that contact window is open.
        /// </summary>
        protected bool IsContactItemExist(CallControlInfo callControlInfo, ref bool isShowCallUi)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool exists = false;
            CallUi callUi = GetCallUi(callControlInfo);
            if (callUi != null && callUi.ContactItem != null)
            {
                isShowCallUi = callUi.IsShown;
                exists = true;
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return exists;
        }

        /// <summary>
        /// When the phone system gave a call a new id (IsCallIdChanged), moves the CallUi of the
        /// same caller to the new id and returns true; otherwise false.
        /// </summary>
        protected bool IsCallIdUpdated(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool updated = false;
            if (callControlInfo != null && callControlInfo.IsCallIdChanged
                && !string.IsNullOrEmpty(callControlInfo.CallId) && !callUiList.ContainsKey(callControlInfo.CallId))
            {
                KeyValuePair<string, CallUi> previous = callUiList.FirstOrDefault(item =>
                    item.Value.CallControlInfo != null
                    && string.Equals(item.Value.CallControlInfo.CallerNumber, callControlInfo.CallerNumber, StringComparison.Ordinal));
                if (previous.Value != null)
                {
                    callUiList.Remove(previous.Key);
                    previous.Value.CallControlInfo = callControlInfo;
                    if (previous.Value.ContactInfo != null && previous.Value.ContactInfo.CustomEntryId == previous.Key)
                    {
                        previous.Value.ContactInfo.CustomEntryId = callControlInfo.CallId;
                    }
                    callUiList[callControlInfo.CallId] = previous.Value;
                    updated = true;
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return updated;
        }

        /// <summary>The id of the call whose contact has this EntryID, or empty.</summary>
        protected string GetCallId(string entryId)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            string callId = string.Empty;
            if (!string.IsNullOrEmpty(entryId))
            {
                foreach (KeyValuePair<string, CallUi> item in callUiList)
                {
                    if (item.Value.ContactInfo != null && string.Equals(item.Value.ContactInfo.EntryId, entryId, StringComparison.OrdinalIgnoreCase))
                    {
                        callId = item.Key;
                        break;
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return callId;
        }

        /// <summary>The id of the call whose contact was created at this time (an unsaved contact has no EntryID), or empty.</summary>
        protected string GetCallId(DateTime creationTime)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            string callId = string.Empty;
            if (creationTime != default(DateTime))
            {
                foreach (KeyValuePair<string, CallUi> item in callUiList)
                {
                    if (item.Value.ContactInfo != null && item.Value.ContactInfo.CreationTime == creationTime)
                    {
                        callId = item.Key;
                        break;
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return callId;
        }

        /// <summary>
        /// The calls whose caller number is one of the contact's phone numbers (compared by their
        /// digits).
        /// </summary>
        protected static IEnumerable<CallControlInfo> GetCallControlInfoList(List<CallControlInfo> callControlInfoList, OutlookContactInfo contactInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            List<CallControlInfo> result = new List<CallControlInfo>();
            if (callControlInfoList != null && contactInfo != null)
            {
                foreach (CallControlInfo callControlInfo in callControlInfoList)
                {
                    if (callControlInfo != null && AbstractOutlookContactManager.HasNumber(contactInfo, callControlInfo.CallerNumber))
                    {
                        result.Add(callControlInfo);
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return result;
        }
        #endregion
    }
}
