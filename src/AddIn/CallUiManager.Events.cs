using System.Collections.Generic;
using System.Reflection;

using Microsoft.Office.Interop.Outlook;

using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationDataContracts;

using Exception = System.Exception;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    /// <summary>
    /// Call UI manager: the contact item events that keep each CallUi current, and the display
    /// rule for the contact window.
    /// </summary>
    public partial class CallUiManager
    {
        #region Private Attributes
        /// <summary>
        /// The event handlers connected for each CallUi's contact item.
        /// </summary>
        private readonly Dictionary<CallUi, ContactItemEvents> contactItemEvents = new Dictionary<CallUi, ContactItemEvents>();
        #endregion

        #region Private methods
        /// <summary>
        /// Follows the contact item of the CallUi: opening and closing its window, and saving it.
        /// </summary>
        private void SubscribeContactItemEvents(CallUi callUi)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            ContactItem contactItem = callUi.ContactItem as ContactItem;
            if (contactItem != null && !contactItemEvents.ContainsKey(callUi))
            {
                ContactItemEvents events = new ContactItemEvents(callUi, contactItem);
                events.Connect();
                contactItemEvents.Add(callUi, events);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void UnsubscribeContactItemEvents(CallUi callUi)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            ContactItemEvents events;
            if (contactItemEvents.TryGetValue(callUi, out events))
            {
                events.Disconnect();
                contactItemEvents.Remove(callUi);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// The contact window carries the call-control toolbar, so it is shown for a call only while
        /// the phone system offers that toolbar (feature "Call.Control.Status"). A saved contact and
        /// a new one for an unknown caller are treated alike.
        /// </summary>
        private static bool DisplayCallControlToolBar(ThisAddIn thisAddIn, CallControlInfo callControlInfo, bool contactSaved)
        {
            return thisAddIn != null && callControlInfo != null && FeatureManager.CheckEnabled("Call.Control.Status");
        }
        #endregion

        #region Nested types
        /// <summary>
        /// Handlers of one contact item's events for one CallUi.
        /// </summary>
        private sealed class ContactItemEvents
        {
            private readonly CallUi callUi;
            private readonly ContactItem contactItem;

            internal ContactItemEvents(CallUi callUi, ContactItem contactItem)
            {
                this.callUi = callUi;
                this.contactItem = contactItem;
            }

            internal void Connect()
            {
                ((ItemEvents_10_Event)contactItem).Open += ContactItemOpen;
                ((ItemEvents_10_Event)contactItem).Close += ContactItemClose;
                ((ItemEvents_10_Event)contactItem).Write += ContactItemWrite;
            }

            internal void Disconnect()
            {
                ((ItemEvents_10_Event)contactItem).Open -= ContactItemOpen;
                ((ItemEvents_10_Event)contactItem).Close -= ContactItemClose;
                ((ItemEvents_10_Event)contactItem).Write -= ContactItemWrite;
            }

            private void ContactItemOpen(ref bool cancel)
            {
                callUi.IsShown = true;
            }

            /// <summary>
            /// A closed window is no longer linked to the call.
            /// </summary>
            private void ContactItemClose(ref bool cancel)
            {
                callUi.IsShown = false;
                callUi.IsContactItemOccupied = false;
            }

            /// <summary>
            /// Saving gives a new contact its EntryID.
            /// </summary>
            private void ContactItemWrite(ref bool cancel)
            {
                try
                {
                    if (callUi.ContactInfo != null)
                    {
                        callUi.ContactInfo.Saved = true;
                        callUi.ContactInfo.EntryId = contactItem.EntryID;
                    }
                }
                catch (Exception exception)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), exception.Message, exception);
                }
            }
        }
        #endregion
    }
}
