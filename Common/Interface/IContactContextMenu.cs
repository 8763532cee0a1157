/*
 * Describes one contact as a contact menu consumes it: an entry identifier, a display name, up to
 * three e-mail addresses, twelve phone-number slots and a creation time. Every member is a
 * read-write property, so an implementation can be filled field by field.
 */
using System;

namespace Lorvolin.CA.OutlookIntegrationCommon.Interface
{
    /// <summary>
    /// One person of a contact menu: name, e-mail addresses and phone numbers.
    /// </summary>
    public interface IContactContextMenu
    {
        string EntryId { get; set; }
        string Name { get; set; }
        string Email1 { get; set; }
        string Email2 { get; set; }
        string Email3 { get; set; }
        /// <summary>
        /// The twelve Phone* names match the Phone* members of
        /// OILanguageController.ContactMenuSection one for one.
        /// </summary>
        string PhoneAssistant { get; set; }
        string PhoneBusiness { get; set; }
        string PhoneBusiness2 { get; set; }
        string PhoneCallback { get; set; }
        string PhoneCar { get; set; }
        string PhoneCompanyMain { get; set; }
        string PhoneHome { get; set; }
        string PhoneHome2 { get; set; }
        string PhoneISDNNumber { get; set; }
        string PhoneMobile { get; set; }
        string PhoneOther { get; set; }
        string PhonePrimary { get; set; }
        DateTime CreationTime { get; set; }
    }
}
