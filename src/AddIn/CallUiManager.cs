/*
 * Pairs each call with an Outlook contact item and opens that contact in an inspector that carries
 * call controls. InitializeCallUi builds a CallUi through CreateCallUi, which reuses the first
 * contact that matches the caller number or creates a blank contact. It stores the CallUi under
 * the call id and then shows it. ShowCallUi and ActivateCallUi bind the call to a wrapped
 * inspector and mark the contact item occupied. DeinitializeCallUi closes unanswered calls'
 * contacts and removes the entry. The COM object is released only when the item is not occupied.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Outlook;

using Lorvolin.CA.OutlookIntegration2003.Inspector;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationCommon.Features.Call;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationDataContracts;

using Exception = System.Exception;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    public partial class CallUiManager : AbstractCallUiManager
    {
        #region Private Attributes
        /// <summary>
        /// Reached for the Outlook application, the contact manager, the inspector manager and the
        /// call list; Deinitialize sets it to null.
        /// </summary>
        private ThisAddIn thisAddIn;
        #endregion

        #region Constructors
        public CallUiManager(ThisAddIn thisAddIn)
        {
            this.thisAddIn = thisAddIn;
        }
        #endregion

        #region Override methods
        public override void Initialize()
        {
        }


        public override void Deinitialize()
        {
            if (thisAddIn != null)
            {
                thisAddIn = null;
            }
        }


        public override void InitializeCallUi(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                bool isShowCallUi = false;

                // Short-circuit: IsCallIdUpdated runs only when IsContactItemExist returns false,
                // and a new CallUi is built only when both return false. isShowCallUi can change
                // only through the ref argument.
                if (!IsContactItemExist(callControlInfo, ref isShowCallUi) && !IsCallIdUpdated(callControlInfo))
                {
                    CallUi callUi = CreateCallUi(callControlInfo);
                    if (callUi != null)
                    {
                        AddCallUi(callControlInfo.CallId, callUi);
                    }
                }

                // A true isShowCallUi shows with checkSetting false, which skips the occupancy and
                // toolbar-setting checks in ShowCallUi; otherwise those checks apply.
                if (isShowCallUi)
                {
                    ShowCallUi(callControlInfo, false);
                }
                else
                {
                    ShowCallUi(callControlInfo, true);
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so the Exit log below still runs.
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }


        public override void DeinitializeCallUi(CallControlInfo callControlInfo, bool callAnswered)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            CallUi callUi = GetCallUi(callControlInfo);

            if (callUi != null)
            {
                // An answered call keeps its contact window open; only unanswered calls are
                // closed, and CloseCallUi also requires the item to be occupied and shown.
                if (!callAnswered)
                {
                    DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), callControlInfo," Close Outlook contact");
                    CloseCallUi(callUi);
                }
                // Removal is requested with disposal whether or not the window was closed above.
                RemoveCallUi(callControlInfo, true);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }


        public override string GetCallUiName(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            string name = string.Empty;

            CallUi callUi = GetCallUi(callControlInfo);
            if (callUi != null)
            {
                ContactItem contactItem = callUi.ContactItem as ContactItem;
                if (contactItem != null)
                {
                    // FileAs is preferred and FullName is the fallback when FileAs is null or
                    // empty; with no CallUi or a non-ContactItem the result stays an empty string.
                    name = !string.IsNullOrEmpty(contactItem.FileAs) ? contactItem.FileAs : contactItem.FullName;
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());

            return name;
        }


        public override void ShowCallUi(CallControlInfo callControlInfo, bool checkSetting)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            CallUi callUi = GetCallUi(callControlInfo);
            // Nothing happens for a call with no CallUi or no contact info.
            if (callUi != null && callUi.ContactInfo != null)
            {
                ContactItem contactItem = callUi.ContactItem as ContactItem;
                // When the stored item is missing or not a ContactItem, a fresh one is created
                // from the contact info and kept on the CallUi for later calls.
                if (contactItem == null)
                {
                    contactItem = CreateNewContactItem(callUi.ContactInfo);
                    callUi.ContactItem = contactItem;
                }

                try
                {
                    bool isContactItemOccupied = callUi.IsContactItemOccupied;

                    // With checkSetting false the contact is always displayed. With checkSetting
                    // true it is displayed only when it is not already occupied and
                    // DisplayCallControlToolBar, given the contact's saved flag, returns true.
                    if (!checkSetting
                        || (checkSetting
                            && !isContactItemOccupied
                            && DisplayCallControlToolBar(thisAddIn, callControlInfo, callUi.ContactInfo.Saved)))
                    {
                        DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), callControlInfo," Display Outlook contact");
                        contactItem.Display(false);
                    }

                    // Binding runs under the same occupancy rule but does not depend on whether
                    // the item was displayed; the occupied flag is set only when a wrapped
                    // inspector is found for the item.
                    if (!checkSetting || (checkSetting && !isContactItemOccupied))
                    {
                        // Stores the call id on the contact info, tagging the contact with the
                        // call it now serves.
                        callUi.ContactInfo.CustomEntryId = callControlInfo.CallId;

                        WrappedInspector wrappedInspector = thisAddIn.InspectorManager.GetWrappedInspector(contactItem);
                        if (wrappedInspector != null)
                        {
                            wrappedInspector.ActivateCallControl(callControlInfo);
                            callUi.IsContactItemOccupied = true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Failures here are logged as warnings, not errors, and the method still exits
                    // normally.
                    ErrorLog.Instance.Warning(MethodInfo.GetCurrentMethod(), exception.Message);
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }


        // Activate Outlook contact item if contact item has a call control info
        public override void ActivateCallUi(object outlookInspector)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Arguments that are not Outlook inspectors, or inspectors not showing a contact, are
            // ignored.
            Microsoft.Office.Interop.Outlook.Inspector inspector = outlookInspector as Microsoft.Office.Interop.Outlook.Inspector;
            if (inspector != null)
            {
                ContactItem contactItem = inspector.CurrentItem as ContactItem;
                if (contactItem != null)
                {
                    try
                    {
                        CallControlInfo callControlInfo = null;

                        // The contact is first mapped to a call id by EntryID. A contact that has
                        // not been saved has no EntryID yet, so its creation time is tried next.
                        string callId = GetCallId(contactItem.EntryID);
                        if(string.IsNullOrEmpty(callId))
                        {
                            callId = GetCallId(contactItem.CreationTime);
                        }

                        // Contains is checked before the indexer so an id that no longer has a
                        // live call yields no match.
                        if (!string.IsNullOrEmpty(callId) && thisAddIn.Controller.CallManager.CallList.Contains(callId))
                        {
                            callControlInfo = thisAddIn.Controller.CallManager.CallList[callId] as CallControlInfo;
                        }
                        
                        // When no id maps to a live call, the first call whose info matches the
                        // converted contact is used instead.
                        if(callControlInfo == null)
                        {
                            IEnumerable<CallControlInfo> list = AbstractCallUiManager.GetCallControlInfoList(
                                                    thisAddIn.Controller.CallManager.CallList.Values.Cast<CallControlInfo>().ToList(),    // copy list for linq above .NET 3.5
                                                    OutlookContactManager.Convert(contactItem));
                            if (list != null && list.Count() > 0)
                            {
                                callControlInfo = list.FirstOrDefault();
                            }
                        }
                        
                        if (callControlInfo != null)
                        {
                            WrappedInspector wrappedInspector = thisAddIn.InspectorManager.GetWrappedInspector(inspector);
                            if (wrappedInspector != null)
                            {
                                // The CallUi is looked up by the id found from the contact. If
                                // none is found, call control is still activated, but no CallUi is
                                // marked occupied.
                                CallUi callUi = GetCallUi(callId);
                                if (callUi != null)
                                {
                                    callUi.ContactInfo.CustomEntryId = callControlInfo.CallId;
                                    callUi.IsContactItemOccupied = true;
                                }
                                wrappedInspector.ActivateCallControl(callControlInfo);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        ErrorLog.Instance.Warning(MethodInfo.GetCurrentMethod(), exception.Message);
                    }
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        protected override bool CloseCallUi(CallUi callUi)
        {
            try
            {
                // Closes only a contact this manager has occupied and that is shown. olDiscard
                // closes it without saving edits. The method returns true only in that case, and
                // false on any other path, including errors.
                if (callUi != null && callUi.IsContactItemOccupied && callUi.IsShown)
                {
                    ContactItem contactItem = callUi.ContactItem as ContactItem;
                    if (contactItem != null)
                    {
                        contactItem.Close(OlInspectorClose.olDiscard);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
            }
            return false;
        }

        /// <summary>
        /// The inner catch keeps a failed unsubscribe or release from skipping base.RemoveCallUi;
        /// the outer catch covers the lookup and the base removal.
        /// </summary>
        protected override void RemoveCallUi(string callId, bool disposeContactItem)
        {
            try
            {
                CallUi callUi = GetCallUi(callId);
                if (callUi != null)
                {
                    try
                    {
                        if (callUi.ContactItem != null)
                        {
                            ContactItem contactItem = callUi.ContactItem as ContactItem;

                            if (contactItem != null)
                            {
                                UnsubscribeContactItemEvents(callUi);

                                // The COM reference is released only when disposal is asked for
                                // and no inspector occupies the item, so an open window keeps its
                                // object.
                                if (disposeContactItem && !callUi.IsContactItemOccupied)
                                {
                                    Marshal.ReleaseComObject(contactItem);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
                    }

                    // The base removal runs only when a CallUi was found for the id.
                    base.RemoveCallUi(callId, disposeContactItem);
                }
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
            }
        }
        #endregion Override methods

        #region Private methods
        private CallUi CreateCallUi(CallControlInfo callControlInfo)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // A CallUi is always returned, even if an exception stops it partway, in which case
            // its contact info or item may be unset.
            CallUi callUi = new CallUi();
            callUi.CallControlInfo = callControlInfo;

            try
            {
                ContactItem contactItem = null;

                // Get Outlook contact info by phone number
                if (!string.IsNullOrEmpty(callControlInfo.CallerNumber))
                {
                    // Only the first contact matching the caller number is used.
                    callUi.ContactInfo = thisAddIn.OutlookContactManager.GetAllOutlookContactInfoByNumber(callControlInfo.CallerNumber).FirstOrDefault();

                    // Get Outlook contact item from contact info
                    if (callUi.ContactInfo != null)
                    {
                        contactItem = thisAddIn.OutlookContactManager.GetOutlookContactItemByEntryId(callUi.ContactInfo.EntryId) as ContactItem;
                    }

                    // Check if Outlook contact item is already opened or not
                    if (contactItem != null)
                    {
                        // Every other CallUi holding the same contact, matched by EntryID ignoring
                        // case or by equal creation time, has its state copied here. Afterwards
                        // each such CallUi and the new one share one ContactInfo object, so later
                        // changes such as CustomEntryId in ShowCallUi are seen by all of them.
                        foreach (KeyValuePair<string, CallUi> item in CallUiList)
                        {
                            ContactItem otherContactItem = item.Value.ContactItem as ContactItem;

                            if (otherContactItem != null)
                            {
                                // Check with EntryID first, if that cannot find contact item, check again with CreationTime(For new contact that has EntryID null)
                                if (string.Compare(otherContactItem.EntryID, contactItem.EntryID, StringComparison.OrdinalIgnoreCase) == 0 || DateTime.Compare(otherContactItem.CreationTime, contactItem.CreationTime) == 0)
                                {
                                    // If it is, synchronize this UI with opened UI
                                    callUi.ContactInfo.Displayed = item.Value.ContactInfo.Displayed;
                                    callUi.ContactInfo.CustomEntryId = item.Value.ContactInfo.CustomEntryId;
                                    callUi.ContactInfo.Occupied = item.Value.ContactInfo.Occupied;
                                    item.Value.ContactInfo = callUi.ContactInfo;
                                }
                            }
                        }
                    }
                }

                // Create Outlook contact item if it's not created
                if (contactItem == null)
                {
                    DebugLog.Instance.Info(MethodInfo.GetCurrentMethod()," Create new Outlook contact");
                    // Reached also when the caller number is empty, so such calls get a blank
                    // contact whose business phone is that empty value.
                    callUi.ContactInfo = new OutlookContactInfo();
                    callUi.ContactInfo.PhoneBusiness = callControlInfo.CallerNumber;
                    contactItem = CreateNewContactItem(callUi.ContactInfo);
                }

                callUi.ContactItem = contactItem;

                // Paired with UnsubscribeContactItemEvents in RemoveCallUi.
                SubscribeContactItemEvents(callUi);
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());

            return callUi;
        }
        

        /// <summary>
        /// Returns null when contactInfo is null or item creation fails; the error is logged.
        /// </summary>
        private ContactItem CreateNewContactItem(IContactContextMenu contactInfo)
        {
            ContactItem contactItem = null;

            try
            {
                if (contactInfo != null)
                {
                    contactItem = thisAddIn.Application.CreateItem(OlItemType.olContactItem) as ContactItem;
                    contactItem.BusinessTelephoneNumber = contactInfo.PhoneBusiness;
                    // The creation time is copied onto the contact info so an unsaved contact,
                    // which has no EntryID yet, can still be matched by creation time.
                    contactInfo.CreationTime = contactItem.CreationTime;
                }
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
            }
            return contactItem;
        }
        #endregion Private methods


    }
}
