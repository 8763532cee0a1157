using System;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    /// <summary>
    /// Kinds of inspector window the add-in wraps; one window can be both. A contact window is a
    /// call window and a sent phone-system mail is an NS1000 window, so those names are aliases.
    /// </summary>
    [Flags]
    public enum WindowType
    {
        Call = 1,
        NS1000 = 2,
        ContactWindow = Call,
        MailSent = NS1000
    }
}
