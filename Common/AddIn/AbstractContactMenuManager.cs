using System;
using System.Collections.Generic;
using System.Reflection;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    /// <summary>
    /// Fills the contact menu: the add-in reads the Outlook items, this base finds the matching
    /// contacts among those in memory (AbstractOutlookContactManager) and puts them in the menu.
    /// </summary>
    public abstract class AbstractContactMenuManager
    {
        #region Protected Attributes
        protected IOutlookAddIn thisAddIn;
        /// <summary>The menu being filled.</summary>
        protected IContactMenu contactMenu;
        /// <summary>Contacts of a multiple selection (PopulateContactMenuForContacts).</summary>
        protected List<IContactContextMenu> contactListItems = new List<IContactContextMenu>();
        /// <summary>Distribution lists of a multiple selection.</summary>
        protected List<IContactContextMenu> distListItems = new List<IContactContextMenu>();
        #endregion

        #region Private Attributes
        private readonly Type contactMenuType;
        #endregion

        #region Constructors
        /// <param name="thisAddIn">the add-in (for its controller)</param>
        /// <param name="contactMenuType">the IContactMenu class to create</param>
        protected AbstractContactMenuManager(IOutlookAddIn thisAddIn, Type contactMenuType)
        {
            this.thisAddIn = thisAddIn;
            this.contactMenuType = contactMenuType;
        }
        #endregion

        #region Public methods
        /// <summary>A new menu for one Outlook item (mail, contact or distribution list).</summary>
        public abstract IContactMenu PopulateContactMenu(object outlookObject);

        /// <summary>Adds one item of a multiple selection to contactListItems or distListItems.</summary>
        public abstract void PopulateContactMenuForContacts(object outlookObject);

        /// <summary>Forgets the items of the last multiple selection.</summary>
        public void ClearListItems()
        {
            contactListItems.Clear();
            distListItems.Clear();
        }

        /// <summary>A new menu with the contacts and distribution lists of the multiple selection.</summary>
        public IContactMenu GetContactMenu()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            contactMenu = InstantiateContactMenu();
            contactMenu.SetController(thisAddIn.Controller);
            InsertRecipientList(contactListItems);
            InsertRecipientList(distListItems);

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return contactMenu;
        }
        #endregion

        #region Protected methods
        protected IContactMenu InstantiateContactMenu()
        {
            return (IContactMenu)Activator.CreateInstance(contactMenuType);
        }

        /// <summary>Empties the menu.</summary>
        protected void ClearContextMenu()
        {
            if (contactMenu != null)
            {
                contactMenu.Clear();
            }
        }

        /// <summary>
        /// The contacts in memory with this address (or its SMTP form); when there are none, those
        /// with this name; when there are none either, one entry with the name and the address.
        /// </summary>
        protected List<IContactContextMenu> SearchContactList(string name, string address, string smtpAddress)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            List<IContactContextMenu> found = new List<IContactContextMenu>();
            AbstractOutlookContactManager contactManager = AbstractOutlookContactManager.Current;
            if (contactManager != null)
            {
                found = contactManager.FindByAddressOrName(name, smtpAddress, address);
            }
            if (found.Count == 0)
            {
                OutlookContactInfo contactInfo = new OutlookContactInfo();
                contactInfo.Name = name;
                contactInfo.Email1 = !string.IsNullOrEmpty(smtpAddress) ? smtpAddress : address;
                found.Add(contactInfo);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return found;
        }

        /// <summary>The contacts in memory with this phone number (compared by digits).</summary>
        protected List<IContactContextMenu> GetOutlookContacts(string phoneNumber)
        {
            AbstractOutlookContactManager contactManager = AbstractOutlookContactManager.Current;
            return contactManager != null ? contactManager.FindByNumber(phoneNumber) : new List<IContactContextMenu>();
        }

        /// <summary>Adds the mail's sender entries to the menu.</summary>
        protected void InsertSenderList(List<IContactContextMenu> senders)
        {
            if (contactMenu != null && senders != null)
            {
                contactMenu.AddSenders(senders);
            }
        }

        /// <summary>Adds recipient or contact entries to the menu.</summary>
        protected void InsertRecipientList(List<IContactContextMenu> recipients)
        {
            if (contactMenu != null && recipients != null)
            {
                contactMenu.AddRecipients(recipients);
            }
        }

        protected void InsertRecipient(IContactContextMenu recipient)
        {
            if (recipient != null)
            {
                InsertRecipientList(new List<IContactContextMenu> { recipient });
            }
        }
        #endregion
    }
}
