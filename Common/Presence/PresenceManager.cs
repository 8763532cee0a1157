using System.Collections.Generic;
using System.Reflection;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Presence
{
    public delegate void OwnPresenceStatusUpdatedEventHandler(PresenceStatus presenceStatus);

    /// <summary>
    /// The presence statuses the user can choose and the user's own one, as the client reports them.
    /// </summary>
    public class PresenceManager
    {
        #region Private Attributes
        private List<PresenceStatus> presenceStatusList = new List<PresenceStatus>();
        #endregion

        /// <summary>Raised on the UI thread when the client reports the user's own status.</summary>
        public event OwnPresenceStatusUpdatedEventHandler OwnPresenceStatusUpdated;

        /// <summary>A copy of the statuses the user can choose; empty while not connected.</summary>
        public List<PresenceStatus> PresenceStatusList { get { return new List<PresenceStatus>(presenceStatusList); } }

        /// <summary>The own status, or null while unknown (not connected).</summary>
        public PresenceStatus PresenceStatus { get; private set; }

        /// <summary>Asks the client to set the user's status; the client answers with the own status (OwnPresenceStatusUpdated).</summary>
        public void SetPresenceStatus(PresenceStatus presenceStatus)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            if (presenceStatus != null)
            {
                DataConnectorManager.Instance.Send(new ConnectorMessage { Command = ConnectorCommand.SetPresenceStatus, Presence = presenceStatus });
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        #region Internal methods
        internal void SetPresenceStatusList(List<PresenceStatus> statuses)
        {
            presenceStatusList = statuses != null ? new List<PresenceStatus>(statuses) : new List<PresenceStatus>();
        }

        internal void SetOwnPresenceStatus(PresenceStatus presenceStatus)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            PresenceStatus = presenceStatus;
            OwnPresenceStatusUpdatedEventHandler handler = OwnPresenceStatusUpdated;
            if (handler != null && presenceStatus != null)
            {
                handler(presenceStatus);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>Forgets the statuses (the connection is gone); raises nothing.</summary>
        internal void Clear()
        {
            presenceStatusList = new List<PresenceStatus>();
            PresenceStatus = null;
        }
        #endregion
    }
}
