namespace Lorvolin.CA.OutlookIntegrationCommon.Common
{
    /// <summary>
    /// How a button shows in a window: enabled, disabled, or not at all.
    /// </summary>
    public enum DisplayType
    {
        Hide,
        Disable,
        Enable
    }
}
