using System.Collections.Generic;
using Lorvolin.CA.OutlookIntegrationCommon.Controller;

namespace Lorvolin.CA.OutlookIntegrationCommon.Interface
{
    /// <summary>
    /// A contact menu that AbstractContactMenuManager fills: the mail's sender and recipients (or
    /// the selected contacts) and, for a phone-system mail, the caller's number.
    /// </summary>
    public interface IContactMenu
    {
        /// <summary>The caller's number of a phone-system mail, or empty.</summary>
        string PhoneNumber { get; set; }

        /// <summary>The controller whose managers the entries act through.</summary>
        void SetController(OutlookIntegrationController controller);

        /// <summary>Removes all entries and the phone number.</summary>
        void Clear();

        void AddSenders(IEnumerable<IContactContextMenu> senders);

        void AddRecipients(IEnumerable<IContactContextMenu> recipients);
    }
}
