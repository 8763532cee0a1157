/*
 * Wires the contact manager to Outlook at start-up and to the explorer, inspector and
 * contacts-folder events it listens to. Initialize creates the explorer and inspector
 * dictionaries, hooks the connector's two contact-name requests and starts the folder load.
 * ConnectEvents later attaches the folder's ItemAdd, ItemChange and ItemRemove. Explorers are kept
 * by WrappedExplorer.Id and inspectors' contact items by WrappedInspector.Id, and each Add and
 * Remove pair attaches and detaches the same handlers. DisconnectEvents detaches all three groups
 * but leaves the dictionaries filled.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lorvolin.LoggerIF;
using Lorvolin.CA.OutlookIntegrationCommon.Connection;
using Lorvolin.CA.OutlookIntegration2003.Explorer;
using Lorvolin.CA.OutlookIntegration2003.Inspector;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    /// <summary>
    /// Outlook Contact Manager: start-up and the Outlook events that keep the memory list of
    /// contacts current.
    /// </summary>
    public partial class OutlookContactManager
    {
        #region Initialize

        /// <summary>
        /// Prepares the lists, answers the client's contact-name questions and starts loading the
        /// contacts folder.
        /// </summary>
        public override void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                this.outlookApplication = this.thisAddIn.Application;
                // The dictionaries are created before anything can arrive. AddExplorer,
                // RemoveExplorer, AddInspector, RemoveInspector and DisconnectEvents do nothing
                // with them while they are null.
                this.explorerDict = new Dictionary<Guid, WrappedExplorer>();
                this.lastSelectedContactItems = new List<Outlook.ContactItem>();
                this.inspectorContactItems = new Dictionary<Guid, Outlook.ContactItem>();

                DataConnectorManager.Instance.ContactConnector.NotifyGetOutlookContactName += new GetOutlookContactNameEventHandler(this.ContactConnector_NotifyGetOutlookContactName);
                DataConnectorManager.Instance.ContactConnector.NotifyGetOutlookContactNameList += new GetOutlookContactNameListEventHandler(this.ContactConnector_NotifyGetOutlookContactNameList);

                // The folder load comes last. If it or an earlier step throws, the error is only
                // logged and the steps after the failing one do not run.
                this.GetOutlookContacts();
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        #endregion

        #region Explorers and inspectors

        /// <summary>
        /// Follows the selection of the explorer, so that a contact deleted there can be removed
        /// from the memory list.
        /// </summary>
        public void AddExplorer(WrappedExplorer wrappedExplorer)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // An explorer already held under its Id is skipped, so a second AddExplorer for
                // the same wrapper does not attach the three handlers again.
                if (wrappedExplorer != null && this.explorerDict != null && !this.explorerDict.ContainsKey(wrappedExplorer.Id))
                {
                    this.explorerDict.Add(wrappedExplorer.Id, wrappedExplorer);
                    // Both the wrapper's Activated and the Outlook explorer's own Activate are
                    // followed, together with SelectionChange. DisconnectExplorer detaches exactly
                    // these three.
                    wrappedExplorer.Activated += this.WrappedExplorer_Activated;
                    ((Outlook.ExplorerEvents_10_Event)wrappedExplorer.Explorer).Activate += this.explorer_Activate;
                    ((Outlook.ExplorerEvents_10_Event)wrappedExplorer.Explorer).SelectionChange += this.explorer_SelectionChange;
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public void RemoveExplorer(Guid id)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                if (this.explorerDict != null && this.explorerDict.ContainsKey(id))
                {
                    // The handlers are detached before the entry is dropped, because afterwards no
                    // reference to the wrapper is left here to detach them from.
                    this.DisconnectExplorer(this.explorerDict[id]);
                    this.explorerDict.Remove(id);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// A contact open in the inspector is watched for deletion from its window.
        /// </summary>
        public void AddInspector(WrappedInspector wrappedInspector)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                if (wrappedInspector != null && wrappedInspector.Inspector != null && this.inspectorContactItems != null)
                {
                    // An inspector showing anything other than a contact, or nothing, gives null
                    // here and is not tracked.
                    Outlook.ContactItem contactItem = wrappedInspector.Inspector.CurrentItem as Outlook.ContactItem;
                    if (contactItem != null && !this.inspectorContactItems.ContainsKey(wrappedInspector.Id))
                    {
                        // The ContactItem itself is stored so that RemoveInspector and
                        // DisconnectEvents detach BeforeDelete from the same object it was
                        // attached to. A second call for the same inspector Id is skipped.
                        this.inspectorContactItems.Add(wrappedInspector.Id, contactItem);
                        ((Outlook.ItemEvents_10_Event)contactItem).BeforeDelete += this.contactItem_BeforeDelete;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public void RemoveInspector(Guid id)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // An id whose inspector held no contact was never added, so it is ignored here.
                if (this.inspectorContactItems != null && this.inspectorContactItems.ContainsKey(id))
                {
                    ((Outlook.ItemEvents_10_Event)this.inspectorContactItems[id]).BeforeDelete -= this.contactItem_BeforeDelete;
                    this.inspectorContactItems.Remove(id);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);
            }
            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Expects a non-null wrapper and Explorer. Callers pass only wrappers taken from
        /// explorerDict, which AddExplorer fills only with non-null ones.
        /// </summary>
        private void DisconnectExplorer(WrappedExplorer wrappedExplorer)
        {
            wrappedExplorer.Activated -= this.WrappedExplorer_Activated;
            ((Outlook.ExplorerEvents_10_Event)wrappedExplorer.Explorer).Activate -= this.explorer_Activate;
            ((Outlook.ExplorerEvents_10_Event)wrappedExplorer.Explorer).SelectionChange -= this.explorer_SelectionChange;
        }

        #endregion

        #region Events

        /// <summary>
        /// Called once the contacts folder's Items are known.
        /// </summary>
        private void ConnectEvents()
        {
            // contactItems must be set before this runs. The casts to ItemsEvents_Event expose the
            // folder's item events.
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            ((Outlook.ItemsEvents_Event)this.contactItems).ItemAdd += this.ContactItems_ItemAdd;
            ((Outlook.ItemsEvents_Event)this.contactItems).ItemChange += this.ContactItems_ItemChange;
            ((Outlook.ItemsEvents_Event)this.contactItems).ItemRemove += this.ContactItems_ItemRemove;

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Disconnects the folder, explorer and inspector events before Deinitialize clears the
        /// lists.
        /// </summary>
        private void DisconnectEvents()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            // The folder handlers are removed only when contactItems is set, while the explorer
            // and inspector handlers below are removed either way.
            if (this.contactItems != null)
            {
                ((Outlook.ItemsEvents_Event)this.contactItems).ItemAdd -= this.ContactItems_ItemAdd;
                ((Outlook.ItemsEvents_Event)this.contactItems).ItemChange -= this.ContactItems_ItemChange;
                ((Outlook.ItemsEvents_Event)this.contactItems).ItemRemove -= this.ContactItems_ItemRemove;
            }

            if (this.explorerDict != null)
            {
                // Only handlers are detached here; explorerDict and inspectorContactItems keep
                // their entries.
                foreach (WrappedExplorer wrappedExplorer in this.explorerDict.Values)
                {
                    this.DisconnectExplorer(wrappedExplorer);
                }
            }

            if (this.inspectorContactItems != null)
            {
                foreach (Outlook.ContactItem contactItem in this.inspectorContactItems.Values)
                {
                    ((Outlook.ItemEvents_10_Event)contactItem).BeforeDelete -= this.contactItem_BeforeDelete;
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        #endregion
    }
}
