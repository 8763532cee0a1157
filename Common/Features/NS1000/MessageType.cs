namespace Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000
{
    /// <summary>
    /// Kind of phone-system (NS1000) mail, from its attachments. Each kind has two names: the
    /// attachment manager's and the unified messaging bar's.
    /// </summary>
    public enum MessageType
    {
        /// <summary>Attachments that fit no kind.</summary>
        UNKNOWN = 0,
        /// <summary>One voice file.</summary>
        SOUND = 1,
        VoiceMailMessage = SOUND,
        /// <summary>One fax file.</summary>
        FAX = 2,
        FaxMessage = FAX,
        /// <summary>One fax and one voice file.</summary>
        FAX_AND_SOUND = 3,
        AutoAttendantMessage = FAX_AND_SOUND,
        /// <summary>Two versions of one voice message.</summary>
        SOUND_CONVERT = 4,
        ConfirmationMessage = SOUND_CONVERT,
        VMU = SOUND_CONVERT
    }
}
