namespace Lorvolin.CA.OutlookIntegrationCommon.Common
{
    public delegate void AvailabilityEventHandler();

    /// <summary>
    /// The client's feature table: whether each feature ("Call.Outgoing", "NS1000.ViewFax", ...) is supported and enabled.
    /// </summary>
    public static class FeatureManager
    {
        public static event AvailabilityEventHandler AvailabilityUpdated;

        /// <summary>False for an unknown feature and while not connected.</summary>
        public static bool CheckSupported(string featureName) { throw new System.NotImplementedException(); }
        /// <summary>False for an unknown feature and while not connected.</summary>
        public static bool CheckEnabled(string featureName) { throw new System.NotImplementedException(); }
    }
}
