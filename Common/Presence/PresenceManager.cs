using System.Collections.Generic;
using Lorvolin.CA.OutlookIntegrationDataContracts;

namespace Lorvolin.CA.OutlookIntegrationCommon.Presence
{
    public delegate void OwnPresenceStatusUpdatedEventHandler(PresenceStatus presenceStatus);

    /// <summary>
    /// The presence statuses the user can choose and the user's own one.
    /// </summary>
    public class PresenceManager
    {
        public event OwnPresenceStatusUpdatedEventHandler OwnPresenceStatusUpdated;

        public List<PresenceStatus> PresenceStatusList { get { throw new System.NotImplementedException(); } }
        /// <summary>The own status, or null while unknown (not connected).</summary>
        public PresenceStatus PresenceStatus { get { throw new System.NotImplementedException(); } }
        public void SetPresenceStatus(PresenceStatus presenceStatus) { throw new System.NotImplementedException(); }
    }
}
