/*
 * Builds a context menu of call and e-mail entries for the people gathered in two lists and opens
 * it at a screen position. Callers fill the lists through AddSenders and AddRecipients, may set
 * PhoneNumber, and then call ShowEmailContextMenu or ShowContactContextMenu; Clear empties both
 * lists and the number. Each show call builds a fresh list of items, one block per contact with
 * separators between blocks, and passes it to a single reused ContextMenuStrip. Clicking an entry
 * runs MakeCall or Compose through the controller given to SetController, and any failure there is
 * logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Controller;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.CA.OutlookIntegrationCommon.Language;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Contact
{
    /// <summary>
    /// The contact context menu: for each person a bold (disabled) name line followed by "Call
    /// &lt;kind&gt;: &lt;number&gt;" entries, which dial through the CallManager, and "Send E-mail:
    /// &lt;address&gt;" entries, which compose a mail through the add-in's IMessageManager.
    /// Show it on the UI thread.
    /// </summary>
    public class ContactMenu : IContactMenu
    {
        #region Private Attributes
        /// <summary>
        /// The order in which contacts are added is the order of their blocks in the menu. The
        /// contents stay across show calls until Clear.
        /// </summary>
        private readonly List<IContactContextMenu> senders = new List<IContactContextMenu>();
        private readonly List<IContactContextMenu> recipients = new List<IContactContextMenu>();
        /// <summary>
        /// Stays null until SetController is called; until then, clicking an entry only logs a
        /// warning.
        /// </summary>
        private OutlookIntegrationController controller;
        private ContextMenuStrip contextMenu;
        #endregion

        #region Public properties
        /// <summary>
        /// Only ShowEmailContextMenu reads this. Null and empty both mean there is no call entry at
        /// the top.
        /// </summary>
        public string PhoneNumber { get; set; }
        #endregion

        #region Public methods
        public void SetController(OutlookIntegrationController controller)
        {
            this.controller = controller;
        }

        public void Clear()
        {
            senders.Clear();
            recipients.Clear();
            PhoneNumber = string.Empty;
        }

        public void AddSenders(IEnumerable<IContactContextMenu> senders)
        {
            // Nulls are skipped, and so are contacts the list already contains by Equals. Adding
            // the same contact twice gives one block.
            AddDistinct(this.senders, senders);
        }

        public void AddRecipients(IEnumerable<IContactContextMenu> recipients)
        {
            AddDistinct(this.recipients, recipients);
        }

        /// <summary>
        /// Shows the menu of a mail at screen position (left, top): the caller's number of a
        /// phone-system mail, then the sender's entries, then the recipients'.
        /// </summary>
        public void ShowEmailContextMenu(int left, int top)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            List<ToolStripItem> items = new List<ToolStripItem>();
            if (!string.IsNullOrEmpty(PhoneNumber))
            {
                // Copied into a local so that the click dials the number shown when the menu was
                // built, even if PhoneNumber changes or Clear runs before the click.
                string number = PhoneNumber;
                items.Add(CreateItem(string.Format(OILanguageController.GetInstance.ContactMenu.CallNumberFormat, number), delegate { MakeCall(number); }));
            }
            // Duplicates are removed only within each list, so a contact who is both sender and
            // recipient appears in two blocks.
            AddContactItems(items, senders);
            AddContactItems(items, recipients);
            Show(items, left, top);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Shows the menu of the contacts at screen position (left, top).
        /// </summary>
        /// <param name="offerEmailToAll">true (explorer selection): with two or more e-mail
        /// addresses a last entry composes one mail to all of them</param>
        public void ShowContactContextMenu(int left, int top, bool offerEmailToAll)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            List<ToolStripItem> items = new List<ToolStripItem>();
            // Only recipients are listed here; senders are ignored by this menu.
            AddContactItems(items, recipients);

            // Takes the first address of each recipient, skips recipients without one and merges
            // addresses that differ only in case. For example, A {a@x, b@x}, B {A@X} and C {} give
            // [a@x], so no send-to-all entry appears.
            List<string> addresses = recipients.Select(contact => GetEmails(contact).FirstOrDefault()).Where(address => address != null).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // The entry is added only when there are at least two distinct addresses; a single
            // address already has its own entry.
            if (offerEmailToAll && addresses.Count > 1)
            {
                items.Add(new ToolStripSeparator());
                items.Add(CreateItem(OILanguageController.GetInstance.ContactMenu.SendEmailToAll, delegate { Compose(addresses); }));
            }
            Show(items, left, top);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Private methods
        private static void AddDistinct(List<IContactContextMenu> list, IEnumerable<IContactContextMenu> contacts)
        {
            if (contacts != null)
            {
                foreach (IContactContextMenu contact in contacts)
                {
                    if (contact != null && !list.Contains(contact))
                    {
                        list.Add(contact);
                    }
                }
            }
        }

        /// <summary>
        /// Adds each contact's name line and its call and e-mail entries, separated from the
        /// entries before; contacts without name, number and address are left out.
        /// </summary>
        private void AddContactItems(List<ToolStripItem> items, List<IContactContextMenu> contacts)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            OILanguageController.ContactMenuSection texts = OILanguageController.GetInstance.ContactMenu;
            foreach (IContactContextMenu contact in contacts)
            {
                // Empty numbers are dropped, and the rest keep the kind order of GetPhones.
                List<KeyValuePair<string, string>> phones = GetPhones(contact).Where(phone => !string.IsNullOrEmpty(phone.Value)).ToList();
                List<string> emails = GetEmails(contact).ToList();
                // Without a name, the contact's first e-mail address is used as the title. This
                // means the skip below applies only to a contact with no name, no address and no
                // number.
                string name = !string.IsNullOrEmpty(contact.Name) ? contact.Name : emails.FirstOrDefault();
                if (string.IsNullOrEmpty(name) && phones.Count == 0)
                {
                    continue;
                }

                // Separators go only between blocks, never before the first. In the e-mail menu,
                // the caller's call entry counts as an earlier entry.
                if (items.Count > 0)
                {
                    items.Add(new ToolStripSeparator());
                }
                // Name is null only when the contact has no name and no address; then the first
                // non-empty number titles the block.
                ToolStripMenuItem nameItem = new ToolStripMenuItem(name ?? phones[0].Value);
                nameItem.Font = new Font(nameItem.Font, FontStyle.Bold);
                // Disabled so that the bold title is a heading and cannot be clicked.
                nameItem.Enabled = false;
                items.Add(nameItem);

                foreach (KeyValuePair<string, string> phone in phones)
                {
                    // Each click delegate captures its own number.
                    string number = phone.Value;
                    items.Add(CreateItem(string.Format(texts.CallPhoneFormat, phone.Key, number), delegate { MakeCall(number); }));
                }
                foreach (string address in emails)
                {
                    // Each address composes a mail with just that one recipient.
                    items.Add(CreateItem(string.Format(texts.SendEmailFormat, address), delegate { Compose(new List<string> { address }); }));
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>The contact's phone numbers with the names of their kinds, in menu order.</summary>
        private static IEnumerable<KeyValuePair<string, string>> GetPhones(IContactContextMenu contact)
        {
            // Labels come from the language controller, so entries read as "kind: number" in the
            // current language.
            OILanguageController.ContactMenuSection texts = OILanguageController.GetInstance.ContactMenu;
            yield return new KeyValuePair<string, string>(texts.PhoneBusiness, contact.PhoneBusiness);
            yield return new KeyValuePair<string, string>(texts.PhoneBusiness2, contact.PhoneBusiness2);
            yield return new KeyValuePair<string, string>(texts.PhoneCompanyMain, contact.PhoneCompanyMain);
            yield return new KeyValuePair<string, string>(texts.PhoneMobile, contact.PhoneMobile);
            yield return new KeyValuePair<string, string>(texts.PhoneHome, contact.PhoneHome);
            yield return new KeyValuePair<string, string>(texts.PhoneHome2, contact.PhoneHome2);
            yield return new KeyValuePair<string, string>(texts.PhonePrimary, contact.PhonePrimary);
            yield return new KeyValuePair<string, string>(texts.PhoneCar, contact.PhoneCar);
            yield return new KeyValuePair<string, string>(texts.PhoneAssistant, contact.PhoneAssistant);
            yield return new KeyValuePair<string, string>(texts.PhoneCallback, contact.PhoneCallback);
            yield return new KeyValuePair<string, string>(texts.PhoneISDNNumber, contact.PhoneISDNNumber);
            yield return new KeyValuePair<string, string>(texts.PhoneOther, contact.PhoneOther);
        }

        /// <summary>The contact's distinct non-empty e-mail addresses.</summary>
        private static IEnumerable<string> GetEmails(IContactContextMenu contact)
        {
            // Distinct with the case-insensitive comparer keeps the first spelling it sees. For
            // example, Email1 "Ann@x" and Email3 "ann@x" yield only "Ann@x".
            return new string[] { contact.Email1, contact.Email2, contact.Email3 }
                .Where(address => !string.IsNullOrEmpty(address))
                .Distinct(StringComparer.OrdinalIgnoreCase);
        }

        private static ToolStripMenuItem CreateItem(string text, EventHandler onClick)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Click += onClick;
            return item;
        }

        /// <summary>
        /// Replaces the menu's entries and opens it; without entries it shows one disabled line
        /// saying so.
        /// </summary>
        private void Show(List<ToolStripItem> items, int left, int top)
        {
            // Created on the first show and reused afterwards; the items passed in replace the
            // entries of the previous show.
            if (contextMenu == null)
            {
                contextMenu = new ContextMenuStrip();
            }

            // Without this line, a contact list that was empty or fully skipped would still open a
            // menu, showing a disabled notice instead of nothing.
            if (items.Count == 0)
            {
                ToolStripMenuItem emptyItem = new ToolStripMenuItem(OILanguageController.GetInstance.ContactMenu.NoContactInformation);
                emptyItem.Enabled = false;
                items.Add(emptyItem);
            }
            contextMenu.ShowItems(items, left, top);
        }

        private void MakeCall(string number)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                // Without a controller or a CallManager, the click only logs a warning. Exceptions
                // are caught so that none escapes the menu's click handler.
                if (controller != null && controller.CallManager != null)
                {
                    // Trimmed because contact fields may carry surrounding spaces. The
                    // ShowEmailContextMenu number goes through the same path.
                    controller.CallManager.MakeCall(number.Trim());
                }
                else
                {
                    ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "No controller to call " + number);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void Compose(List<string> addresses)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                if (controller != null && controller.MessageManager != null)
                {
                    // Each address is wrapped in its own EmailInfo, so the send-to-all entry
                    // passes one EmailInfo per distinct address.
                    controller.MessageManager.Compose(addresses.Select(address => new EmailInfo(address)).ToList());
                }
                else
                {
                    ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "No message manager to compose a mail");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
