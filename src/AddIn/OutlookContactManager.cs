/*
 * Loads the default Outlook contacts folder into the base class's in-memory contact list and keeps
 * that list in step with Outlook while the add-in runs. GetOutlookContacts takes the folder and
 * starts a background STA thread that converts each contact with Convert; the thread then posts
 * cleanup and the closing of the progress box back to the UI thread. Item add, change and remove
 * events, explorer selection events and an inspector's BeforeDelete update the list by entry id.
 * Remove events rely on the selection recorded most recently, plus a flag set by BeforeDelete, to
 * know which entries to drop. Connector requests for caller names are answered by number lookups
 * on the same list, and Deinitialize undoes all of this in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.CA.OutlookIntegrationCommon.Common.MessageBox;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.CA.OutlookIntegration2003.AddForm;
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegration2003.Explorer;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    /// <summary>
    /// Outlook Contact Manager
    /// </summary>
    public partial class OutlookContactManager : AbstractOutlookContactManager
    {
        #region Private Members

        /// <summary>
        /// Source of the Outlook Application used for folder and item lookups, and of the UI-thread
        /// accessor that the loader thread posts its completion work to.
        /// </summary>
        private ThisAddIn thisAddIn;
        /// <summary>
        /// Default contacts folder, set by GetOutlookContacts; it stays null until then, so lookups
        /// by entry id and selection tracking do nothing before loading.
        /// </summary>
        private Outlook.MAPIFolder contactFolder = null;
        /// <summary>
        /// Items collection of the contacts folder, which the loader thread indexes from one to
        /// Count.
        /// </summary>
        private Outlook.Items contactItems = null;
        private Outlook.Application outlookApplication = null;
        /// <summary>
        /// Background loader thread; it is set back to null on the UI thread once it has been
        /// joined, so a non-null value means loading may still be in progress.
        /// </summary>
        private Thread retrieveContactThread;
        private Dictionary<Guid, WrappedExplorer> explorerDict;
        /// <summary>
        /// Most recent non-empty selection of contacts in an explorer showing the contacts folder;
        /// ItemRemove removes these entries because that event does not say which item went away.
        /// </summary>
        private List<Outlook.ContactItem> lastSelectedContactItems;
        private Dictionary<Guid, Outlook.ContactItem> inspectorContactItems;
        /// <summary>
        /// Set by an inspector's BeforeDelete, which has already removed the entry itself, so that
        /// the ItemRemove which follows only resets the flag and does not also drop the stored
        /// selection.
        /// </summary>
        private bool inspectorDeleteContactItemEvent = false;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="thisAddIn"></param>
        public OutlookContactManager(ThisAddIn thisAddIn)
        {
            // Only the add-in is stored here; Outlook objects are obtained later, when
            // GetOutlookContacts runs.
            this.thisAddIn = thisAddIn;
        }

        /// <summary>
        /// Deinitialize
        /// </summary>
        override public void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Events are disconnected before the list is unloaded, so no add, change or remove
                // handler can touch the list while it is being cleared.
                this.DisconnectEvents();

                // Unloading also aborts and joins a loader thread that is still running, so the
                // Items collection is no longer being read when it is released below.
                this.UnloadOutlookContacts();

                // The COM references are released from the most specific object out: items, then
                // folder, then application. Each field is set to null so it cannot be used after
                // release; one that was never obtained is skipped.
                if (this.contactItems != null)
                    Marshal.ReleaseComObject(this.contactItems);
                this.contactItems = null;

                if (this.contactFolder != null)
                    Marshal.ReleaseComObject(this.contactFolder);
                this.contactFolder = null;

                this.lastSelectedContactItems = null;
                this.inspectorContactItems = null;
                this.explorerDict = null;
                
                // The thread has already been stopped by UnloadOutlookContacts, so only the
                // reference is dropped here.
                this.retrieveContactThread = null;

                if (this.outlookApplication != null)
                    Marshal.ReleaseComObject(this.outlookApplication);
                this.outlookApplication = null;

                this.thisAddIn = null;

                // Handlers are detached with new delegate instances; removal still matches because
                // delegate equality compares the target and method, not the instance.
                DataConnectorManager.Instance.ContactConnector.NotifyGetOutlookContactName -= new GetOutlookContactNameEventHandler(this.ContactConnector_NotifyGetOutlookContactName);
                DataConnectorManager.Instance.ContactConnector.NotifyGetOutlookContactNameList -= new GetOutlookContactNameListEventHandler(this.ContactConnector_NotifyGetOutlookContactNameList);
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            // Every exception is logged and swallowed, so Deinitialize always returns normally; a
            // failure partway leaves the later steps undone.
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Get Outlook contact item by entry id
        /// </summary>
        /// <param name="entryId"></param>
        /// <returns></returns>
        override public object GetOutlookContactItemByEntryId(string entryId)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Without a loaded contacts folder there is no StoreID to search, so the method
                // falls through and returns null.
                if (this.contactFolder != null)
                {
                    // The lookup is scoped to the store of the contacts folder; an item that is
                    // found but is not a ContactItem yields null through the as cast.
                    Outlook.ContactItem item = this.thisAddIn.Application.Session.GetItemFromID(entryId, this.contactFolder.StoreID) as Outlook.ContactItem;
                    DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
                    return item;
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
            // Null is returned when the folder is not loaded, when the item is not a contact, or
            // when the lookup throws.
            return null;
        }

        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="recipient"></param>
        /// <returns></returns>
        public static OutlookContactInfo Convert(Outlook.Recipient recipient)
        {
            // A null recipient still yields an empty OutlookContactInfo rather than null, so
            // callers need no null check.
            OutlookContactInfo outlookContactInfo = new OutlookContactInfo();
            
            if (recipient != null)
            {
                outlookContactInfo.Name = recipient.AddressEntry.Name;
                // Only the name and first address are filled; the address is passed with its type
                // so Exchange-style entries can be turned into SMTP form.
                outlookContactInfo.Email1 = ConvertEmailAddressToSMTPType(recipient.Application, recipient.AddressEntry.Type, recipient.AddressEntry.Address);
            }

            return outlookContactInfo;
        }

        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="contactItem"></param>
        /// <returns></returns>
        public static OutlookContactInfo Convert(Outlook._ContactItem contactItem)
        {
            // As with the recipient overload, a null contact gives an empty object whose Saved
            // flag stays at its default.
            OutlookContactInfo outlookContactInfo = new OutlookContactInfo();

            if (contactItem != null)
            {
                outlookContactInfo.EntryId = contactItem.EntryID;
                // FileAs is preferred as the display name, and FullName is used only when FileAs
                // is null or empty.
                outlookContactInfo.Name = string.IsNullOrEmpty(contactItem.FileAs) ? contactItem.FullName : contactItem.FileAs;
                // All three address slots go through the same SMTP conversion, each paired with
                // its own address type.
                outlookContactInfo.Email1 = ConvertEmailAddressToSMTPType(contactItem.Application, contactItem.Email1AddressType, contactItem.Email1Address);
                outlookContactInfo.Email2 = ConvertEmailAddressToSMTPType(contactItem.Application, contactItem.Email2AddressType, contactItem.Email2Address);
                outlookContactInfo.Email3 = ConvertEmailAddressToSMTPType(contactItem.Application, contactItem.Email3AddressType, contactItem.Email3Address);
                outlookContactInfo.PhoneAssistant = contactItem.AssistantTelephoneNumber;
                outlookContactInfo.PhoneBusiness = contactItem.BusinessTelephoneNumber;
                outlookContactInfo.PhoneBusiness2 = contactItem.Business2TelephoneNumber;
                outlookContactInfo.PhoneCallback = contactItem.CallbackTelephoneNumber;
                outlookContactInfo.PhoneCar = contactItem.CarTelephoneNumber;
                outlookContactInfo.PhoneCompanyMain = contactItem.CompanyMainTelephoneNumber;
                outlookContactInfo.PhoneHome = contactItem.HomeTelephoneNumber;
                outlookContactInfo.PhoneHome2 = contactItem.Home2TelephoneNumber;
                outlookContactInfo.PhoneISDNNumber = contactItem.ISDNNumber;
                outlookContactInfo.PhoneMobile = contactItem.MobileTelephoneNumber;
                outlookContactInfo.PhoneOther = contactItem.OtherTelephoneNumber;
                outlookContactInfo.PhonePrimary = contactItem.PrimaryTelephoneNumber;
                outlookContactInfo.CreationTime = contactItem.CreationTime;
                // Saved is set to true because the data comes from an item that already exists in
                // Outlook.
                outlookContactInfo.Saved = true;
            }
            
            return outlookContactInfo;
        }

        /// <summary>
        /// Convert email address to SMTP format
        /// </summary>
        /// <param name="application"></param>
        /// <param name="emailAddressType"></param>
        /// <param name="emailAddress"></param>
        /// <returns></returns>
        public static string ConvertEmailAddressToSMTPType(Outlook._Application application, string emailAddressType, string emailAddress)
        {
            // Delegates to the shared Exchange wrapper, which receives the application, the
            // address type and the raw address.
            return ExchangeServerWrapper.Instance.ConvertToSMTP(application, emailAddressType, emailAddress);
        }

        /// <summary>
        /// Get Outlook contact items
        /// </summary>
        private void GetOutlookContacts()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // The modeless box stays open while the loader thread runs; it is closed from the
                // loader's finally block, or in the catch below if setup fails.
                MessageBoxManager.Instance.ShowModelessMessageBox(
                    OILanguageController.GetInstance.InfoMessage.Category,
                    OILanguageController.GetInstance.InfoMessage.RetrievingContact,
                    OILanguageController.GetInstance.Common.LorvolinPBX);

                this.contactFolder = this.thisAddIn.Application.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                this.contactItems = this.contactFolder.Items;
                // Capacity is sized from the folder's total item count, which may include items
                // that are not contacts.
                this.SetOutlookContactItemsCapacity(this.contactItems.Count);
                DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "Contacts folder has total " + this.contactItems.Count + " items");

                // The loader runs on its own thread so the UI thread is not held while every
                // contact is read and converted.
                this.retrieveContactThread = new Thread(delegate()
                {
                    LoadOutlookContacts();
                });
                // STA is set because the thread works with Outlook COM objects; IsBackground lets
                // the process exit without waiting for it.
                this.retrieveContactThread.SetApartmentState(ApartmentState.STA);
                this.retrieveContactThread.IsBackground = true;
                this.retrieveContactThread.Start();
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
                // If setup fails before the thread starts, nothing else would close the progress
                // box, so it is closed here.
                MessageBoxManager.Instance.CloseModelessMessageBox();
            }
            finally
            {
                // Events are connected whenever the Items collection was obtained, even if
                // starting the thread failed afterwards.
                if (this.contactItems != null)
                    ConnectEvents();
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Load Outlook contact items
        /// </summary>
        private void LoadOutlookContacts()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // The list is allocated at the maximum size because the loop below stops once it
                // holds that many entries.
                List<IContactContextMenu> outlookContactItems = new List<IContactContextMenu>(MaximumContactItems);

                // Items is a one-based COM collection, so the index runs from 1 to Count
                // inclusive. The loop ends when the folder runs out or once the in-memory list has
                // reached 5000, and the list then holds at most 5000 entries.
                for (int i = 1; outlookContactItems.Count < MaximumContactItems && i <= this.contactItems.Count; i++)
                {
                    // Items that are not contacts, such as distribution lists, fail the cast and
                    // are skipped, so they do not count towards the limit.
                    Outlook.ContactItem contactItem = this.contactItems[i] as Outlook.ContactItem;
                    if (contactItem != null)
                    {
                        outlookContactItems.Add(OutlookContactManager.Convert(contactItem));
                    }
                }

                // The whole list is handed to the base class in one call, after the loop has
                // finished.
                this.SetOutlookContactItems(outlookContactItems);
                DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "Total contacts loaded into memory = " + this.TotalOutlookContactItems() + " items");

                // The join is posted to the UI thread because a thread cannot join itself; it runs
                // once this thread has finished, and it clears the field that marks loading as in
                // progress.
                this.thisAddIn.Controller.UIThreadAccessor.BeginInvoke(new MethodInvoker(delegate()
                    {
                        this.retrieveContactThread.Join();
                        this.retrieveContactThread = null;
                    }));
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            finally
            {
                // Runs on the UI thread after success or failure alike, so the progress box is
                // always closed once loading ends.
                this.thisAddIn.Controller.UIThreadAccessor.BeginInvoke(new MethodInvoker(delegate()
                {
                    MessageBoxManager.Instance.CloseModelessMessageBox();

                    // A list at or above the maximum means some contacts may have been left out,
                    // so the user is warned once.
                    if (this.TotalOutlookContactItems() >= MaximumContactItems)
                    {
                        MessageBoxManager.Instance.ShowModalMessageBox(
                            OILanguageController.GetInstance.InfoMessage.Category,
                            OILanguageController.GetInstance.InfoMessage.ContactLimitReached,
                            MessageBoxForm.ButtonType.OK,
                            MessageBoxForm.IconType.Warning);
                    }
                }));
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Outlook ContactItems.ItemRemove event handler
        /// </summary>
        private void ContactItems_ItemRemove()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // When the flag is clear, the removal came from an explorer, and the stored
                // selection is taken to be what was deleted.
                if (!this.inspectorDeleteContactItemEvent)
                {
                    //Remove last selected contact items
                    if (this.lastSelectedContactItems != null)
                    {
                        lock (this.lastSelectedContactItems)
                        {
                            foreach (Outlook.ContactItem contactItem in this.lastSelectedContactItems)
                            {
                                // Each selected contact is looked up by its EntryID; only the
                                // first matching entry in the list is removed.
                                base.RemoveFirstOutlookContactItemByEntryId(contactItem.EntryID);
                            }
                            // The selection is cleared after use so that a later remove event
                            // cannot drop the same entries again.
                            this.lastSelectedContactItems.Clear();
                        }
                    }
                }
                else
                {
                    // BeforeDelete has already removed the entry, so this event only consumes the
                    // flag it set.
                    this.inspectorDeleteContactItemEvent = false;
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Outlook ContactItems.ItemChange event handler
        /// </summary>
        /// <param name="Item"></param>
        private void ContactItems_ItemChange(Object Item)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Non-contact items are ignored; a contact is converted again in full and replaces
                // the first entry with the same EntryID.
                Outlook.ContactItem contactItem = Item as Outlook.ContactItem;
                if (contactItem != null)
                {
                    OutlookContactInfo outlookContactInfo = OutlookContactManager.Convert(contactItem);
                    base.UpdateFirstOutlookContactItemByEntryId(outlookContactInfo.EntryId, outlookContactInfo);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Outlook ContactItems.ItemAdd event handler
        /// </summary>
        /// <param name="Item"></param>
        private void ContactItems_ItemAdd(Object Item)
        {
            //Note: the Item can be ContactItem or MsgItem or ... 
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // As the note says, the folder can receive other item types, and only ContactItems
                // are converted and added.
                Outlook.ContactItem contactItem = Item as Outlook.ContactItem;
                if (contactItem != null)
                {
                    OutlookContactInfo outlookContactInfo = OutlookContactManager.Convert(contactItem);

                    // A false result means the base list is at its limit, and the new contact is
                    // only logged as not added.
                    if (base.AddOutlookContactItem(outlookContactInfo) == false)
                    {
                        ErrorLog.Instance.Warning(MethodInfo.GetCurrentMethod(), "Outlook contacts buffer is full, not able to add the new contact");
                    }
                    else
                    {
                        DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "Contact (" + outlookContactInfo.Name + ") added into memory");
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Unload Outlook contacts
        /// </summary>
        private void UnloadOutlookContacts()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // The base list is emptied first, then the local tracking collections, each only
                // if it was created.
                base.ClearOutlookContactItems();

                if (this.lastSelectedContactItems != null)
                {
                    this.lastSelectedContactItems.Clear();
                }

                if (this.inspectorContactItems != null)
                {
                    this.inspectorContactItems.Clear();
                }

                if (this.explorerDict != null)
                {
                    this.explorerDict.Clear();
                }

                // A loader still running is aborted and then joined, so it has ended before the
                // method returns.
                if ((this.retrieveContactThread != null) && (this.retrieveContactThread.IsAlive))
                {
                    this.retrieveContactThread.Abort();
                    this.retrieveContactThread.Join();
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// contactItem BeforeDelete event handler
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="Cancel"></param>
        private void contactItem_BeforeDelete(Object Item, ref bool Cancel)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // The flag is set before the removal so that the ItemRemove that follows skips the
                // stored selection even if the lookup below throws.
                this.inspectorDeleteContactItemEvent = true;
                
                Outlook.ContactItem contactItem = Item as Outlook.ContactItem;
                if (contactItem != null)
                {
                    // The entry is removed by EntryID straight away, before Outlook actually
                    // deletes the item.
                    base.RemoveFirstOutlookContactItemByEntryId(contactItem.EntryID);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// WrappedExplorer Activated event handler
        /// </summary>
        private void WrappedExplorer_Activated(Guid id)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Activating a wrapped explorer refreshes the stored selection, so a later remove
                // event matches what is shown in that window.
                this.GetSelectedContactItemsFromActiveExplorer();
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Outlook Explorer Activate event handler
        /// </summary>
        private void explorer_Activate()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Refreshing on Activate covers switching back to an explorer whose selection did
                // not change.
                this.GetSelectedContactItemsFromActiveExplorer();
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Outlook Explorer SelectionChange event handler. This event will occur when the view switches to another selected contact item. 
        /// </summary>
        private void explorer_SelectionChange()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Each change of selection replaces the stored list, as long as contacts are
                // selected.
                this.GetSelectedContactItemsFromActiveExplorer();
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Get selected contact items from the active explore
        /// </summary>
        private void GetSelectedContactItemsFromActiveExplorer()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Only an active Explorer counts; when an inspector or other window is active, the
                // cast gives null and nothing is recorded.
                Outlook.Explorer explorer = this.thisAddIn.Application.ActiveWindow() as Outlook.Explorer;
                // The folder is matched by display name, so another folder with the same name as
                // the contacts folder also passes this check.
                if ((explorer != null) && (this.contactFolder != null) && (explorer.CurrentFolder != null) && (explorer.CurrentFolder.Name == this.contactFolder.Name))
                {
                    Outlook.Selection selection = explorer.Selection;
                    List<Outlook.ContactItem> contactItems = new List<Outlook.ContactItem>(selection.Count);
                    foreach (object item in selection)
                    {
                        Outlook.ContactItem contactItem = item as Outlook.ContactItem;
                        if (contactItem != null)
                        {
                            // Non-contact items in the selection are skipped, so a mixed selection
                            // records only its contacts.
                            contactItems.Add(contactItem);
                            DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "Selected contact: " + contactItem.FullName);
                        }
                    }

                    // An empty selection leaves the previous list in place rather than clearing
                    // it.
                    if (contactItems.Count > 0)
                    {
                        lock (this.lastSelectedContactItems)
                        {
                            this.lastSelectedContactItems = contactItems;
                            DebugLog.Instance.Info(MethodInfo.GetCurrentMethod(), "Total selected contact items = " + contactItems.Count);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        #region Connector event handlers

        /// <summary>
        /// ContactConnector NotifyGetOutlookContactName event handler
        /// </summary>
        /// <param name="callerNumber"></param>
        private void ContactConnector_NotifyGetOutlookContactName(string callerNumber)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            // The first contact whose number matches is used; with no match an empty name is sent,
            // so every request gets a reply.
            IContactContextMenu item = base.GetFirstOutlookContactInfoByNumber(callerNumber);
            if (item != null)
            {
                DataConnectorManager.Instance.ContactConnector.GetOutlookContactNameResponse(callerNumber, item.Name);
            }
            else
            {
                DataConnectorManager.Instance.ContactConnector.GetOutlookContactNameResponse(callerNumber, string.Empty);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// ContactConnector NotifyGetOutlookContactNameList event handler
        /// </summary>
        /// <param name="callerNumbers"></param>
        private void ContactConnector_NotifyGetOutlookContactNameList(List<string> callerNumbers)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            //Remove duplicated callerNumbers
            List<string> callerNumberList = callerNumbers.Distinct().ToList<string>();

            Dictionary<string, string> nameNumberMap = new Dictionary<string, string>();
            foreach (string number in callerNumberList)
            {
                IContactContextMenu item = base.GetFirstOutlookContactInfoByNumber(number);
                if (item != null)
                {
                    // With only "100" matching, the map becomes {"100": that contact's name,
                    // "200": ""}, so every requested number has a key.
                    nameNumberMap[number] = item.Name;
                }
                else
                {
                    nameNumberMap[number] = string.Empty;
                }
            }
            // All numbers are answered together in a single response.
            DataConnectorManager.Instance.ContactConnector.GetOutlookContactNameListResponse(nameNumberMap);
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion

    }
}
