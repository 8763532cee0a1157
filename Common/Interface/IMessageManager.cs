using System.Collections.Generic;
using Lorvolin.CA.OutlookIntegrationCommon.Contact;

namespace Lorvolin.CA.OutlookIntegrationCommon.Interface
{
    /// <summary>
    /// The add-in's mail side: composes new mails and reads phone-system mails' attachments.
    /// </summary>
    public interface IMessageManager
    {
        IAttachmentManager AttachmentManager { get; }

        void Initialize();

        void Deinitialize();

        /// <summary>Opens a new mail addressed to these addresses.</summary>
        void Compose(List<EmailInfo> emailInfoList);
    }
}
