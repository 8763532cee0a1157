using Lorvolin.CA.OutlookIntegrationCommon.Controller;

namespace Lorvolin.CA.OutlookIntegrationCommon.AddIn
{
    /// <summary>
    /// What the shared library needs of the Outlook add-in that hosts it.
    /// </summary>
    public interface IOutlookAddIn
    {
        OutlookIntegrationController Controller { get; }
    }
}
