using System;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    /// <summary>
    /// Raised by a wrapped Outlook window (explorer or inspector), with the wrapper's id.
    /// </summary>
    public delegate void WrappedDelegateEventHandler(Guid id);
}
