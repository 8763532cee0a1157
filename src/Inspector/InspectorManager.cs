/*
 * Tracks the Outlook inspector windows the add-in wraps, keyed by each wrapper's Guid.
 * OnNewInspector hides the add-in's inspector controls on every new window, then wraps contact
 * items and only those sent mail items whose X-Mailer header contains a specific value. Each
 * wrapper is added to the dictionary, registered with the contact manager and subscribed so that
 * its Closed event removes it again. Wrappers are found either by marking an inspector and testing
 * each stored inspector for the mark, or by matching a contact's EntryID or creation time.
 */
using Lorvolin.LoggerIF;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.Linq;

using Lorvolin.CA.OutlookIntegrationCommon.Common;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;

namespace Lorvolin.CA.OutlookIntegration2003.Inspector
{
    public class InspectorManager
    {
        private ThisAddIn thisAddIn;
        public ThisAddIn ThisAddIn { get { return thisAddIn; } }
        /// <summary>
        /// Keyed by WrappedInspector.Id; because Add uses Dictionary.Add, a repeated Id throws
        /// ArgumentException.
        /// </summary>
        private Dictionary<Guid, WrappedInspector> wrappedInspectors = new Dictionary<Guid, WrappedInspector>();
        private AddIn.Marker activeMarker = new AddIn.Marker();

        /// <summary>
        /// The add-in passed here must be non-null before Add or Remove run, since both call its
        /// OutlookContactManager.
        /// </summary>
        public InspectorManager(ThisAddIn thisAddIn)
        {
            if (this.thisAddIn == null)
            {
                this.thisAddIn = thisAddIn;
            }
        }

        /// <summary>
        /// The initialize function called by start up after collection is created.
        /// </summary>
        public void Initialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());


            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The deinitialize function called by shutdown after collection is destroyed.
        /// </summary>
        public void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            // Each wrapper's Deinitialize runs before the dictionary is cleared. Afterwards
            // thisAddIn is null, so the manager cannot accept new wrappers through Add.
            if (wrappedInspectors != null)
            {
                foreach (KeyValuePair<Guid, WrappedInspector> wrappedInspectorInfo in wrappedInspectors)
                {
                    wrappedInspectorInfo.Value.Deinitialize();
                }
                wrappedInspectors.Clear();

                if (this.thisAddIn != null)
                    thisAddIn = null;
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        public void Add(WrappedInspector wrappedInspector)
        {
            // A null wrapper is ignored. The wrapper is stored and handed to the contact manager
            // before its Closed handler is attached, and OnNewInspector calls Initialize only
            // after Add returns, so the wrapper can already be found while it initializes.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (wrappedInspector != null)
            {
                wrappedInspectors.Add(wrappedInspector.Id, wrappedInspector);
                thisAddIn.OutlookContactManager.AddInspector(wrappedInspector);

                // Register for event.
                wrappedInspector.Closed += new
                    WrappedDelegateEventHandler(OnWrappedInspectorClosed);

                DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), wrappedInspectors.Count);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// This method called when new Inspector was created
        /// </summary>
        /// <param name="inspector"></param>
        public void OnNewInspector(Outlook.Inspector inspector)
        {
            // A null inspector does nothing. Otherwise the controls are hidden on every new
            // inspector, a wrapper is created only when windowType ends up set, and the current
            // item is released in every case.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (inspector != null)
            {
                // Stays null for any item that is not wrapped, such as unsent mail or mail without
                // the expected X-Mailer value.
                WindowType? windowType = null;
                // The add-in's own controls (CA_ins_*) that the window still holds are hidden on
                // every inspector, including items that are not wrapped.
                HideInspectorControls(inspector);

                // Get Inspector item
                object inspectorItem = inspector.CurrentItem;
                if (inspectorItem is Outlook.MailItem)
                {
                    Outlook.MailItem mailItem = inspectorItem as Outlook.MailItem;
                    if (mailItem != null)
                    {
                        // The X-Mailer transport header is read through the message's MAPI object.
                        // Only a sent message whose header contains the specific value is treated
                        // as MailSent.
                        string xmailer = ExtendedMapiHelper.ExtendedMapiHelper.Instance().ReadMessageHeader(
                                                                                                mailItem.MAPIOBJECT,
                                                                                                "X-Mailer");

                        // Check to see message is sent message
                        // and it is 1000 NC specific.
                        if (mailItem.Sent
                            && !string.IsNullOrEmpty(xmailer)
                            && xmailer.Contains("NS1000"))
                        {
                            windowType = WindowType.MailSent;
                        }
                    }
                }
                // Checked separately from the mail branch; a contact item always becomes a
                // ContactWindow, with no header test.
                if (inspectorItem is Outlook.ContactItem)
                {
                    windowType = WindowType.ContactWindow;
                }

                if (windowType != null)
                {
                    WrappedInspector wrappedInspector = new WrappedInspector(
                                                                    inspector,
                                                                    windowType,
                                                                    this);

                    this.Add(wrappedInspector);
                    wrappedInspector.Initialize();
                }

                // Releases this reference to the current item whether or not a wrapper was
                // created.
                Marshal.FinalReleaseComObject(inspectorItem);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }


        /// <summary>
        /// This method ensures that an inspector maps on an unique WrappedInspector instance.
        /// </summary>
        /// <param name="inspector"></param>
        /// <returns></returns>
        public WrappedInspector GetWrappedInspector(Outlook.Inspector inspector)
        {
            // Identity is tested by marking: a marker is set on the given inspector, and each
            // stored wrapper's Inspector is asked whether it carries that mark. The first match in
            // dictionary order is returned. A null inspector or no match returns null.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            if (inspector != null)
            {
                AddIn.Marker marker = new AddIn.Marker();
                marker.SetMarker(inspector, "Call");
                foreach (KeyValuePair<Guid, WrappedInspector> wrappedInspectorInfo in wrappedInspectors)
                {
                    if (marker.HasMarker(wrappedInspectorInfo.Value.Inspector))
                    {
                        marker.RemoveMarker();
                        DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
                        return (wrappedInspectorInfo.Value);
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return null;
        }

        /// <summary>
        /// Matches when both EntryIDs are non-empty and equal ignoring case, or when the creation
        /// times are equal, so an unsaved contact without an EntryID can still be found. Wrappers
        /// whose current item is not a contact are skipped. contactItem is dereferenced, so it must
        /// not be null.
        /// </summary>
        public WrappedInspector GetWrappedInspector(Outlook._ContactItem contactItem)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            foreach (KeyValuePair<Guid, WrappedInspector> wrappedInspectorInfo in wrappedInspectors)
            {
                Outlook._ContactItem cnItem = wrappedInspectorInfo.Value.Inspector.CurrentItem as Outlook._ContactItem;
                if (cnItem != null)
                {
                    if (((!string.IsNullOrEmpty(cnItem.EntryID) && !string.IsNullOrEmpty(contactItem.EntryID))
                         && String.Compare(cnItem.EntryID, contactItem.EntryID, StringComparison.OrdinalIgnoreCase) == 0) ||
                        DateTime.Compare(cnItem.CreationTime, contactItem.CreationTime) == 0)
                    {
                        DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
                        return (wrappedInspectorInfo.Value);
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return null;
        }

        #region Private Methods
        /// <summary>
        /// Called by closed event when WrappedInspector closed.
        /// </summary>
        /// <param name="id"></param>
        protected void OnWrappedInspectorClosed(Guid id)
        {
            // Unknown ids are ignored, so a second Closed for the same wrapper does nothing.
            // ResetManager runs before Remove, and any exception is logged rather than passed back
            // to the wrapper that raised the event.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());
            try
            {
                if (wrappedInspectors != null
                    && wrappedInspectors.ContainsKey(id))
                {
                    wrappedInspectors[id].ResetManager();
                    Remove(id);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Remove WrappedInspector and unregistered all event leaved.
        /// </summary>
        /// <param name="id"></param>
        private void Remove(Guid id)
        {
            // The caller must ensure the id is present, because the indexer throws
            // KeyNotFoundException otherwise. Unsubscribing with a new delegate works because
            // delegates compare by target and method.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            wrappedInspectors[id].Closed -= new
                WrappedDelegateEventHandler(OnWrappedInspectorClosed);

            thisAddIn.OutlookContactManager.RemoveInspector(id);
            wrappedInspectors.Remove(id);

            DebugLog.Instance.Info(MethodBase.GetCurrentMethod(), wrappedInspectors.Count);
            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }

        private void HideInspectorControls(Outlook.Inspector inspector)
        {
            // Walks every tag in Constant.Inspector.Tag.InspectorItems and sets Visible to false
            // on each matching control in this window's command bars.
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            object missing = System.Type.Missing;

            foreach (string strTag in Constant.Inspector.Tag.InspectorItems)
            {
                // The 1 is the Id argument of FindControls, passed together with the tag.
                // Controls hidden here stay hidden for the life of the window.
                Office.CommandBarControls commandBarControls = inspector.CommandBars.FindControls(missing, 1, strTag, missing);
                if (commandBarControls != null)
                {
                    foreach (Office.CommandBarControl commandBarControl in commandBarControls)
                    {
                        if (commandBarControl != null)
                        {
                            commandBarControl.Visible = false;
                        }
                    }
                }
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
