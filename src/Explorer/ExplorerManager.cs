/*
 * Tracks every Outlook explorer window the add-in wraps, keyed by each wrapper's Id, and keeps the
 * contact manager's explorer list in step with it. Add wraps a window, registers it and listens
 * for its Closed event, and the close handler later unregisters it by the same Id. A shared marker
 * lets SetActiveMarker flag one window in advance, so that Add initializes that window's wrapper
 * at once and then clears the flag. Deinitialize tears down all wrappers and drops the add-in
 * reference, after which Add would fail on the null add-in.
 */
using Lorvolin.CA.OutlookIntegration2003.AddIn;
using Lorvolin.CA.OutlookIntegrationCommon.AddIn;
using Lorvolin.LoggerIF;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Lorvolin.CA.OutlookIntegration2003.Explorer
{
    public class ExplorerManager
    {
        public ThisAddIn ThisAddIn
        {
            get
            {
                return thisAddIn;
            }
        }

        /// <summary>
        /// Set once by the constructor. The field is always null at that point, so the argument is
        /// always stored, even when it is null.
        /// </summary>
        private ThisAddIn thisAddIn;
        /// <summary>
        /// Keyed by WrappedExplorer.Id. Dictionary.Add throws if the same Id is added twice.
        /// </summary>
        private Dictionary<Guid, WrappedExplorer> wrappedExplorers = new Dictionary<Guid, WrappedExplorer>();
        /// <summary>
        /// One marker shared between SetActiveMarker, which sets it, and Add, which tests it and
        /// then removes it.
        /// </summary>
        private Marker activeMarker = new Marker();

        public ExplorerManager(ThisAddIn thisAddIn)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (null == this.thisAddIn)
            {
                this.thisAddIn = thisAddIn;
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public void Initialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Deinitializes every wrapper, empties the map and releases the add-in reference.
        /// </summary>
        public void Deinitialize()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (null != wrappedExplorers)
            {
                foreach (KeyValuePair<Guid, WrappedExplorer> item in wrappedExplorers)
                {
                    item.Value.Deinitialize();
                }

                wrappedExplorers.Clear();

                if (null != thisAddIn)
                {
                    thisAddIn = null;
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public void Add(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            WrappedExplorer wrappedExplorer = null;
            // A window flagged earlier by SetActiveMarker is wrapped with true, and every other
            // window with false.
            if (activeMarker.HasMarker(explorer))
            {
                wrappedExplorer = new WrappedExplorer(explorer, true);
            }
            else
            {
                wrappedExplorer = new WrappedExplorer(explorer, false);
            }

            if (null != wrappedExplorer)
            {
                wrappedExplorers.Add(wrappedExplorer.Id, wrappedExplorer);
                wrappedExplorer.Manager = this;
                // The contact manager gets the same wrapper, and Remove later unregisters it by
                // the same Id.
                thisAddIn.OutlookContactManager.AddExplorer(wrappedExplorer);

                wrappedExplorer.Closed += OnWrappedExplorerClosed;

                // Only the flagged window is initialized here. Removing the marker afterwards
                // means a window added later is not treated as active.
                if (activeMarker.HasMarker(wrappedExplorer.Explorer))
                {
                    wrappedExplorer.Initialize();
                    activeMarker.RemoveMarker();
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public void OnNewExplorer(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (null != explorer)
            {
                Add(explorer);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        public void SetActiveMarker(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if ((null != explorer) && (null != activeMarker))
            {
                activeMarker.SetMarker(explorer, "Active");
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Tags the given window with a temporary "Call" marker and looks for the wrapped window
        /// that carries it, so the match is made through the marker rather than by reference.
        /// Returns null for a null window or when no wrapper matches.
        /// </summary>
        public WrappedExplorer GetWrappedExplorer(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (null != explorer)
            {
                Marker marker = new Marker();
                marker.SetMarker(explorer, "Call");

                foreach (KeyValuePair<Guid, WrappedExplorer> item in wrappedExplorers)
                {
                    if (marker.HasMarker(item.Value.Explorer))
                    {
                        marker.RemoveMarker();
                        return item.Value;
                    }
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
            return null;
        }

        /// <summary>
        /// Requires id to be present, because the indexer throws KeyNotFoundException otherwise;
        /// this is why the close handler checks ContainsKey first. The event is detached before the
        /// entry is dropped, so the wrapper no longer calls back into this manager.
        /// </summary>
        private void Remove(Guid id)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            wrappedExplorers[id].Closed -= OnWrappedExplorerClosed;
            thisAddIn.OutlookContactManager.RemoveExplorer(id);
            wrappedExplorers.Remove(id);

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }

        private void OnWrappedExplorerClosed(Guid id)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());

            if (null != wrappedExplorers && wrappedExplorers.ContainsKey(id))
            {
                // The wrapper's link back to this manager is cleared before its entry is removed.
                wrappedExplorers[id].ResetManager();
                Remove(id);
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
        }
    }
}
