using System;
using Lorvolin.CA.OutlookIntegrationCommon.Interface;

namespace Lorvolin.CA.OutlookIntegrationCommon.Contact
{
    /// <summary>
    /// The data of one Outlook contact (or of a mail address without a contact), and the call
    /// state of its window while a call shows it.
    /// </summary>
    public class OutlookContactInfo : IContactContextMenu
    {
        public string EntryId { get; set; }
        public string Name { get; set; }
        public string Email1 { get; set; }
        public string Email2 { get; set; }
        public string Email3 { get; set; }
        public string PhoneAssistant { get; set; }
        public string PhoneBusiness { get; set; }
        public string PhoneBusiness2 { get; set; }
        public string PhoneCallback { get; set; }
        public string PhoneCar { get; set; }
        public string PhoneCompanyMain { get; set; }
        public string PhoneHome { get; set; }
        public string PhoneHome2 { get; set; }
        public string PhoneISDNNumber { get; set; }
        public string PhoneMobile { get; set; }
        public string PhoneOther { get; set; }
        public string PhonePrimary { get; set; }
        public DateTime CreationTime { get; set; }

        /// <summary>True when the contact exists in Outlook (not a new unsaved one).</summary>
        public bool Saved { get; set; }

        /// <summary>The id of the call whose window shows this contact.</summary>
        public string CustomEntryId { get; set; }

        /// <summary>True while the contact's window is open.</summary>
        public bool Displayed { get; set; }

        /// <summary>True while a call holds the contact's window.</summary>
        public bool Occupied { get; set; }
    }
}
