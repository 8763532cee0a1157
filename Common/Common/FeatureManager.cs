using System.Collections.Generic;
using System.Reflection;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Common
{
    public delegate void AvailabilityEventHandler();

    /// <summary>
    /// The client's feature table: whether each feature ("Call.Outgoing", "NS1000.ViewFax", ...) is supported and enabled.
    /// Empty while not connected to the client.
    /// </summary>
    public static class FeatureManager
    {
        private static readonly object tableLock = new object();
        private static Dictionary<string, FeatureState> features = new Dictionary<string, FeatureState>();

        /// <summary>Raised on the UI thread when the table changes (also when the connection comes or goes).</summary>
        public static event AvailabilityEventHandler AvailabilityUpdated;

        /// <summary>False for an unknown feature and while not connected.</summary>
        public static bool CheckSupported(string featureName)
        {
            FeatureState state = Find(featureName);
            return state != null && state.Supported;
        }

        /// <summary>False for an unknown feature and while not connected.</summary>
        public static bool CheckEnabled(string featureName)
        {
            FeatureState state = Find(featureName);
            return state != null && state.Supported && state.Enabled;
        }

        /// <summary>
        /// Replaces the table with the one the client sent; null or empty empties it. Raises AvailabilityUpdated
        /// when anything changed.
        /// </summary>
        internal static void Update(List<FeatureState> table)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            Dictionary<string, FeatureState> newFeatures = new Dictionary<string, FeatureState>();
            if (table != null)
            {
                foreach (FeatureState state in table)
                {
                    if (state != null && !string.IsNullOrEmpty(state.Name))
                    {
                        newFeatures[state.Name] = state;
                    }
                }
            }

            bool changed;
            lock (tableLock)
            {
                changed = !SameTable(features, newFeatures);
                features = newFeatures;
            }

            if (changed)
            {
                DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), "feature table changed: " + newFeatures.Count + " features");
                AvailabilityEventHandler handler = AvailabilityUpdated;
                if (handler != null)
                {
                    handler();
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private static FeatureState Find(string featureName)
        {
            if (featureName == null)
            {
                return null;
            }
            lock (tableLock)
            {
                FeatureState state;
                return features.TryGetValue(featureName, out state) ? state : null;
            }
        }

        private static bool SameTable(Dictionary<string, FeatureState> oldTable, Dictionary<string, FeatureState> newTable)
        {
            if (oldTable.Count != newTable.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, FeatureState> entry in newTable)
            {
                FeatureState old;
                if (!oldTable.TryGetValue(entry.Key, out old) || old.Supported != entry.Value.Supported || old.Enabled != entry.Value.Enabled)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
