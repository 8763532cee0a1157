using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    /// <summary>
    /// The Outlook contacts kept in memory (at most MaximumContactItems) to find callers by phone
    /// number and mail senders by address. The add-in loads and updates them. Thread-safe.
    /// </summary>
    public abstract class AbstractOutlookContactManager
    {
        #region Private Attributes
        /// <summary>The most contacts kept; more are not added.</summary>
        protected const int MaximumContactItems = 5000;

        private static AbstractOutlookContactManager current;
        private readonly object syncRoot = new object();
        private readonly List<IContactContextMenu> outlookContactItems = new List<IContactContextMenu>();
        #endregion

        #region Constructors
        protected AbstractOutlookContactManager()
        {
            current = this;
        }
        #endregion

        #region Internal properties
        /// <summary>The add-in's contact manager (the one created last), for the contact menus.</summary>
        internal static AbstractOutlookContactManager Current
        {
            get { return current; }
        }
        #endregion

        #region Public methods
        public virtual void Initialize()
        {
        }

        public abstract void Deinitialize();

        /// <summary>The Outlook contact item with this EntryID, or null.</summary>
        public abstract object GetOutlookContactItemByEntryId(string entryId);

        /// <summary>
        /// The contacts that have this phone number (compared by digits only, so "+49 (30) 1234"
        /// matches "49301234").
        /// </summary>
        public IEnumerable<OutlookContactInfo> GetAllOutlookContactInfoByNumber(string number)
        {
            return FindByNumber(number).OfType<OutlookContactInfo>().ToList();
        }
        #endregion

        #region Protected methods
        /// <summary>Reserves room for this many contacts (at most MaximumContactItems).</summary>
        protected void SetOutlookContactItemsCapacity(int capacity)
        {
            lock (syncRoot)
            {
                int wanted = Math.Min(Math.Max(capacity, 0), MaximumContactItems);
                if (wanted > outlookContactItems.Capacity)
                {
                    outlookContactItems.Capacity = wanted;
                }
            }
        }

        /// <summary>Replaces the contacts in memory.</summary>
        protected void SetOutlookContactItems(List<IContactContextMenu> contactItems)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            lock (syncRoot)
            {
                outlookContactItems.Clear();
                if (contactItems != null)
                {
                    outlookContactItems.AddRange(contactItems.Where(item => item != null));
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected int TotalOutlookContactItems()
        {
            lock (syncRoot)
            {
                return outlookContactItems.Count;
            }
        }

        /// <summary>Adds a contact; false when MaximumContactItems are already kept.</summary>
        protected bool AddOutlookContactItem(OutlookContactInfo contactInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            bool added = false;
            lock (syncRoot)
            {
                if (contactInfo != null && outlookContactItems.Count < MaximumContactItems)
                {
                    outlookContactItems.Add(contactInfo);
                    added = true;
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return added;
        }

        /// <summary>Replaces the first contact with this EntryID; nothing when there is none.</summary>
        protected void UpdateFirstOutlookContactItemByEntryId(string entryId, OutlookContactInfo contactInfo)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            lock (syncRoot)
            {
                int index = IndexOfEntryId(entryId);
                if (index >= 0 && contactInfo != null)
                {
                    outlookContactItems[index] = contactInfo;
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>Removes the first contact with this EntryID.</summary>
        protected void RemoveFirstOutlookContactItemByEntryId(string entryId)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            lock (syncRoot)
            {
                int index = IndexOfEntryId(entryId);
                if (index >= 0)
                {
                    outlookContactItems.RemoveAt(index);
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        protected void ClearOutlookContactItems()
        {
            lock (syncRoot)
            {
                outlookContactItems.Clear();
            }
        }

        /// <summary>The first contact with this phone number, or null.</summary>
        protected IContactContextMenu GetFirstOutlookContactInfoByNumber(string number)
        {
            return FindByNumber(number).FirstOrDefault();
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// The contacts with one of these e-mail addresses (case-insensitive); when none has, those
        /// with this name.
        /// </summary>
        internal List<IContactContextMenu> FindByAddressOrName(string name, params string[] addresses)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            List<string> wanted = addresses.Where(address => !string.IsNullOrEmpty(address)).ToList();
            List<IContactContextMenu> found;
            lock (syncRoot)
            {
                found = outlookContactItems.Where(item =>
                    wanted.Any(address => EqualsIgnoreCase(item.Email1, address) || EqualsIgnoreCase(item.Email2, address) || EqualsIgnoreCase(item.Email3, address))).ToList();
                if (found.Count == 0 && !string.IsNullOrEmpty(name))
                {
                    found = outlookContactItems.Where(item => EqualsIgnoreCase(item.Name, name)).ToList();
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return found;
        }

        /// <summary>The contacts with this phone number (compared by digits only).</summary>
        internal List<IContactContextMenu> FindByNumber(string number)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            List<IContactContextMenu> found;
            lock (syncRoot)
            {
                found = outlookContactItems.Where(item => HasNumber(item, number)).ToList();
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return found;
        }

        /// <summary>True when one of the contact's phone numbers has the same digits as number.</summary>
        internal static bool HasNumber(IContactContextMenu contact, string number)
        {
            string digits = Digits(number);
            if (contact == null || digits.Length == 0)
            {
                return false;
            }
            return GetPhoneNumbers(contact).Any(phone => Digits(phone) == digits);
        }

        /// <summary>The contact's phone numbers, in the order the contact menu lists them.</summary>
        internal static string[] GetPhoneNumbers(IContactContextMenu contact)
        {
            return new string[]
            {
                contact.PhoneBusiness, contact.PhoneBusiness2, contact.PhoneCompanyMain, contact.PhoneMobile,
                contact.PhoneHome, contact.PhoneHome2, contact.PhonePrimary, contact.PhoneCar, contact.PhoneAssistant,
                contact.PhoneCallback, contact.PhoneISDNNumber, contact.PhoneOther
            };
        }
        #endregion

        #region Private methods
        private int IndexOfEntryId(string entryId)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return -1;
            }
            return outlookContactItems.FindIndex(item => string.Equals(item.EntryId, entryId, StringComparison.OrdinalIgnoreCase));
        }

        private static bool EqualsIgnoreCase(string left, string right)
        {
            return !string.IsNullOrEmpty(left) && string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        private static string Digits(string number)
        {
            StringBuilder digits = new StringBuilder();
            if (number != null)
            {
                foreach (char c in number)
                {
                    if (c >= '0' && c <= '9')
                    {
                        digits.Append(c);
                    }
                }
            }
            return digits.ToString();
        }
        #endregion
    }
}
