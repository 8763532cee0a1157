namespace Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000
{
    /// <summary>
    /// Kind of a phone-system mail's attachment files; SOUND is another name of Voice.
    /// </summary>
    public enum FileType
    {
        Voice = 0,
        SOUND = Voice,
        Fax = 1
    }
}
