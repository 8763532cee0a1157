/*
 * Builds and opens a context menu of presence statuses and turns a click on an entry into a status
 * change request. Show takes the statuses to list and checks the entry whose Status text equals
 * the PresenceManager's own status. It then hands the items to a ContextMenuStrip that is created
 * on first use and kept for later calls. Each entry's click goes through the private
 * SetPresenceStatus, which reads the controller at click time. So SetController must come before
 * clicks take effect, and after ResetController a click only logs a warning.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.Controller;
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.OutlookIntegrationCommon.Presence
{
    /// <summary>
    /// The menu of the presence statuses the user can choose, the own one checked; an entry sets
    /// that status through the PresenceManager. Use it on the UI thread.
    /// </summary>
    public class PresenceMenu
    {
        #region Private Attributes
        private OutlookIntegrationController controller;
        private ContextMenuStrip contextMenu;
        #endregion

        #region Public methods
        public void SetController(OutlookIntegrationController controller)
        {
            this.controller = controller;
        }

        public void ResetController()
        {
            controller = null;
        }

        /// <summary>Removes the entries and closes the menu if it is open.</summary>
        public void ClearAll()
        {
            if (contextMenu != null)
            {
                contextMenu.Close();
                contextMenu.ClearItems();
            }
        }

        /// <summary>Opens the menu of these statuses at screen position (left, top); without statuses nothing opens.</summary>
        public void Show(List<PresenceStatus> presenceStatuses, int left, int top)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // Without a controller or its PresenceManager, no entry is checked, but the menu still
            // opens.
            PresenceStatus own = controller != null && controller.PresenceManager != null ? controller.PresenceManager.PresenceStatus : null;
            List<ToolStripItem> items = new List<ToolStripItem>();
            if (presenceStatuses != null)
            {
                foreach (PresenceStatus presenceStatus in presenceStatuses)
                {
                    if (presenceStatus == null)
                    {
                        continue;
                    }
                    ToolStripMenuItem item = new ToolStripMenuItem(presenceStatus.Status, presenceStatus.PresenceImage);
                    // Entries are matched by Status text rather than by reference, so a list
                    // received apart from the own status still checks it. For example, an own
                    // status "Away" and an entry "Away" give a checked entry.
                    item.Checked = own != null && own.Status == presenceStatus.Status;
                    item.Click += delegate { SetPresenceStatus(presenceStatus); };
                    items.Add(item);
                }
            }

            // With a null list or only null entries, nothing is shown and an earlier menu is left
            // as it is.
            if (items.Count > 0)
            {
                if (contextMenu == null)
                {
                    contextMenu = new ContextMenuStrip();
                }
                contextMenu.ShowItems(items, left, top);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Private methods
        private void SetPresenceStatus(PresenceStatus presenceStatus)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            // A failure while sending is logged here and goes no further into the menu item's
            // Click handling.
            try
            {
                if (controller != null && controller.PresenceManager != null)
                {
                    controller.PresenceManager.SetPresenceStatus(presenceStatus);
                }
                else
                {
                    // presenceStatus is never null here, because Show skips null entries before
                    // attaching a click handler.
                    ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "No controller to set " + presenceStatus.Status);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
