/*
 * Builds the contact context menu for an Outlook item. PopulateContactMenu creates a fresh menu,
 * gives it the add-in controller and dispatches on the item's type. A mail item is matched by its
 * sender and recipients, or by its caller number when its X-Mailer header contains NS1000. A
 * contact adds one converted entry, and a distribution list adds one entry per member. Each of
 * these three type-specific builders clears the base menu state before appending matches from
 * base.SearchContactList or GetOutlookContacts. PopulateContactMenuForContacts is separate: it
 * appends to contactListItems and distListItems and never clears them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Lorvolin.LoggerIF;

using Outlook = Microsoft.Office.Interop.Outlook;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn {
    public sealed class ContactMenuManager : AbstractContactMenuManager {
        public ContactMenuManager(ThisAddIn thisAddIn) : base(thisAddIn, typeof(ContactMenu)) {
        }

        #region Email Contact Menu

        private void PopulateEmailContactMenuOfSender(Outlook.MailItem mailItem) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (mailItem != null) {
                // The sender's address type is passed so a non-SMTP address can be converted;
                // SearchContactList then gets the display name, the raw address and the SMTP form,
                // so a contact stored under either address can match.
                string senderSmtpAddress = OutlookContactManager.ConvertEmailAddressToSMTPType(mailItem.Application, mailItem.SenderEmailType, mailItem.SenderEmailAddress);
                List<IContactContextMenu> checkedSender = base.SearchContactList(mailItem.SenderName, mailItem.SenderEmailAddress, senderSmtpAddress);

                // return the list with check row data
                base.InsertSenderList(checkedSender);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void PopulateEmailContactMenuOfReceipients(Outlook.MailItem mailItem) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (mailItem != null) {
                foreach (Outlook.Recipient recipient in mailItem.Recipients) {
                    // Only To, CC and BCC recipients are looked up; any other recipient type in
                    // the collection is skipped.
                    if ((recipient.Type == (int)Outlook.OlMailRecipientType.olTo) ||
                         (recipient.Type == (int)Outlook.OlMailRecipientType.olCC) ||
                         (recipient.Type == (int)Outlook.OlMailRecipientType.olBCC)) {
                        string smtpAddress = string.Empty;
                        List<IContactContextMenu> checkedRecipients = new List<IContactContextMenu>();
                        
                        bool isDistributionList = false;
                        // Reading DisplayType can throw for some recipients; the empty catch
                        // leaves the flag false, so that recipient is handled as a single address
                        // instead of the exception ending the whole loop.
                        try {
                            isDistributionList = recipient.DisplayType == Outlook.OlDisplayType.olDistList;
                        } catch {
                        }
                        
                        if (isDistributionList) {
                            bool isMemberRetrievedSuccessfully = true;
                            Outlook.AddressEntries addressEntries = null;

                            // Expanding a distribution list's members can fail; the flag records
                            // this so the list falls back to being looked up as one entry through
                            // its own address entry.
                            try {
                                addressEntries = recipient.AddressEntry.Members;
                            }
                            catch {
                                isMemberRetrievedSuccessfully = false;
                            }

                            if (isMemberRetrievedSuccessfully) {
                                // Each member is looked up and inserted separately, so a list with
                                // 3 members produces 3 InsertRecipientList calls, one per member.
                                foreach (Outlook.AddressEntry addressEntry in addressEntries) {
                                    smtpAddress = OutlookContactManager.ConvertEmailAddressToSMTPType(addressEntry.Application, addressEntry.Type, addressEntry.Address);
                                    checkedRecipients = base.SearchContactList(addressEntry.Name, addressEntry.Address, smtpAddress);

                                    base.InsertRecipientList(checkedRecipients);
                                }
                            }
                            else {
                                smtpAddress = OutlookContactManager.ConvertEmailAddressToSMTPType(recipient.Application, recipient.AddressEntry.Type, recipient.AddressEntry.Address);
                                checkedRecipients = base.SearchContactList(recipient.AddressEntry.Name, recipient.AddressEntry.Address, smtpAddress);
                                
                                base.InsertRecipientList(checkedRecipients);
                            }
                            
                        }
                        else {
                            // A plain recipient is resolved through its AddressEntry in the same
                            // way as the sender, converting its address to SMTP form before the
                            // search.
                            smtpAddress = OutlookContactManager.ConvertEmailAddressToSMTPType(recipient.Application, recipient.AddressEntry.Type, recipient.AddressEntry.Address);
                            checkedRecipients = base.SearchContactList(recipient.AddressEntry.Name, recipient.AddressEntry.Address, smtpAddress);
                            
                            // return the list with check row data
                            base.InsertRecipientList(checkedRecipients);
                        }

                    }
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void PopulateCallerContactMenu(Outlook.MailItem mailItem) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (mailItem != null) {
                // The Caller-ID header of the underlying MAPI message is stored as the menu's
                // phone number, and contacts are then found by that number rather than by email
                // address.
                contactMenu.PhoneNumber = Lorvolin.CA.ExtendedMapiHelper.ExtendedMapiHelper.Instance().ReadMessageHeader(mailItem.MAPIOBJECT, "Caller-ID");

                // When the header is absent or empty, nothing is inserted and the menu keeps only
                // the empty phone number.
                if (!string.IsNullOrEmpty(contactMenu.PhoneNumber)) {
                    List<IContactContextMenu> checkedCaller = base.GetOutlookContacts(contactMenu.PhoneNumber);
                    base.InsertRecipientList(checkedCaller);
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public override Lorvolin.CA.OutlookIntegrationCommon.Interface.IContactMenu PopulateContactMenu(object outlookObject) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // A new menu is built on every call; when outlookObject is null the field is not
            // replaced and whatever contactMenu already held is returned.
            if (outlookObject != null) {
                contactMenu = base.InstantiateContactMenu();
                contactMenu.SetController(thisAddIn.Controller);

                // Each helper returns the contactMenu field itself, so these assignments keep the
                // instance created above; an item of any other type returns that fresh menu
                // unfilled.
                if (outlookObject is Outlook.MailItem) {
                    contactMenu = PopulateEmailContactMenu(outlookObject as Outlook.MailItem);
                }
                else if (outlookObject is Outlook.ContactItem) {
                    contactMenu = PopulateContactContactMenu(outlookObject as Outlook.ContactItem);
                }
                else if (outlookObject is Outlook.DistListItem) {
                    contactMenu = PopulateDistributionListContactMenu(outlookObject as Outlook.DistListItem);

                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
            return contactMenu;
        }

        private Lorvolin.CA.OutlookIntegrationCommon.Interface.IContactMenu PopulateEmailContactMenu(Outlook.MailItem mailItem) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Clearing first stops entries from a previously shown item from carrying over into
            // this menu.
            base.ClearContextMenu();

            if (mailItem != null) {
                string xMailerHeader = Lorvolin.CA.ExtendedMapiHelper.ExtendedMapiHelper.Instance().ReadMessageHeader(mailItem.MAPIOBJECT, "X-Mailer");

                // A message whose X-Mailer contains NS1000 is handled only as a caller message;
                // its sender and recipients are not searched.
                if (!string.IsNullOrEmpty(xMailerHeader) && xMailerHeader.Contains("NS1000")) {
                    PopulateCallerContactMenu(mailItem);

                }
                else {
                    // The sender lookup is skipped when the mail has no sender address, while
                    // recipients are still processed.
                    if (!string.IsNullOrEmpty(mailItem.SenderEmailAddress)) {
                        PopulateEmailContactMenuOfSender(mailItem);
                    }

                    if (mailItem.Recipients != null) {
                        PopulateEmailContactMenuOfReceipients(mailItem);
                    }
                }
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
            return contactMenu;
        }
        #endregion

        #region Contact Contact Menu

        private Lorvolin.CA.OutlookIntegrationCommon.Interface.IContactMenu PopulateContactContactMenu(Outlook.ContactItem contactItem) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            base.ClearContextMenu();

            if (contactItem != null) {
                // A contact item yields exactly one recipient entry, converted by
                // OutlookContactManager.
                base.InsertRecipient(OutlookContactManager.Convert(contactItem));
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
            return contactMenu;
        }
        #endregion

        #region Distribution List

        private Lorvolin.CA.OutlookIntegrationCommon.Interface.IContactMenu PopulateDistributionListContactMenu(Outlook.DistListItem distListItem) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            base.ClearContextMenu();

            if (distListItem != null) {
                // MemberCount is read once, and GetMember is 1-based, so the loop runs from 1 to
                // memberCount: with 3 members it calls GetMember(1), (2) and (3), and with 0 it
                // does nothing.
                int memberCount = distListItem.MemberCount;

                for (int index = 1; index <= memberCount; index++) {
                    Outlook.Recipient item = distListItem.GetMember(index);
                    base.InsertRecipient(OutlookContactManager.Convert(item));
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
            return contactMenu;

        }

        #endregion

        #region Populate Context Menu for All Contact
        /// <summary>
        /// populate the context menu for all contact
        /// </summary>
        public override void PopulateContactMenuForContacts(object outlookObject) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Only contact items and distribution lists contribute; any other object is ignored
            // without error.
            if (outlookObject != null) {
                if (outlookObject is Outlook.ContactItem) {
                    PopulateContextmenuForContacts(outlookObject as Outlook.ContactItem);
                }
                else if (outlookObject is Outlook.DistListItem) {
                    PopulateDummyDistributionListForContacts();
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void PopulateContextmenuForContacts(Outlook.ContactItem contactItem) {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (contactItem != null) {
                // Entries are appended without clearing, so repeated calls accumulate in
                // contactListItems.
                contactListItems.Add(OutlookContactManager.Convert(contactItem));
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void PopulateDummyDistributionListForContacts() {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // Distribution lists are not expanded here: each one adds a single placeholder entry
            // whose Name and Email1 are set to string.Empty, so distListItems grows by one per
            // DistListItem passed in.
            IContactContextMenu dummyDistributionList = new OutlookContactInfo();

            dummyDistributionList.Name = string.Empty;
            dummyDistributionList.Email1 = string.Empty;

            distListItems.Add(dummyDistributionList);

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
        #endregion
    }
}
