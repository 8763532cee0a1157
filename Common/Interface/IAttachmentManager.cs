using System.Collections.Generic;
using System.IO;
using Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000;

namespace Lorvolin.CA.OutlookIntegrationCommon.Interface
{
    /// <summary>
    /// Classifies a phone-system mail by its attachments and saves them to files.
    /// </summary>
    public interface IAttachmentManager
    {
        /// <summary>The mail's voice attachments, saved to files.</summary>
        List<FileInfo> GetAttachedSoundPath(object mailItem);

        /// <summary>The mail's fax attachments, saved to files.</summary>
        List<FileInfo> GetAttachedFaxPath(object mailItem);

        MessageType GetMessageType(object mailItem);
    }
}
