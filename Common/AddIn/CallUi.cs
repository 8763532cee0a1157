using Lorvolin.CA.OutlookIntegrationCommon.Contact;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    /// <summary>
    /// The contact window the add-in shows for one call.
    /// </summary>
    public class CallUi
    {
        /// <summary>The call.</summary>
        public CallControlInfo CallControlInfo { get; set; }

        /// <summary>The Outlook contact item shown for the call.</summary>
        public object ContactItem { get; set; }

        /// <summary>The contact's data; its CustomEntryId holds the id of the call shown in it.</summary>
        public OutlookContactInfo ContactInfo { get; set; }

        /// <summary>True while the contact window is linked to this call.</summary>
        public bool IsContactItemOccupied { get; set; }

        /// <summary>True while the contact window is open.</summary>
        public bool IsShown { get; set; }
    }
}
