/*
 * Tags an Outlook explorer or inspector window by adding a hidden popup command bar to it, named
 * from a fixed prefix plus caller-supplied marker text. It later tests whether a window carries
 * that tag by matching both name and id, and deletes the bar when done. SetMarker must succeed
 * before HasMarker can return true. The bar, its id and the marker text are held as instance state
 * until RemoveMarker clears them.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Lorvolin.LoggerIF;
using Exception = System.Exception;
using Outlook=Microsoft.Office.Interop.Outlook;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    class Marker
    {
        /// <summary>
        /// Prefix joined with the marker text to form the bar name, e.g. marker "abc" gives "CA
        /// MarkerText CommandBar:abc".
        /// </summary>
        private string name = "CA MarkerText CommandBar:";
        private CommandBar commandBar;
        /// <summary>
        /// Id captured at creation so HasMarker can match on id as well as name; reset to 0 by
        /// RemoveMarker.
        /// </summary>
        private int id;
        private string markerText;

        public void SetMarker(Outlook.Explorer explorer, string marker)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod()); 

            // A null window or a null or empty marker leaves all state untouched, so IsMarked
            // keeps its previous value.
            if (explorer != null && !string.IsNullOrEmpty(marker))
            {
                this.markerText = marker;
                // Arguments are name, popup position, not a menu bar, and temporary.
                this.commandBar = explorer.CommandBars.Add(this.name + marker, MsoBarPosition.msoBarPopup, false, true);
                this.id = this.commandBar.Id;
                // Hidden so the marker never appears to the user.
                this.commandBar.Visible = false;
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod()); 
        }

        /// <summary>
        /// Same as the explorer overload, but the bar is added to an inspector's command bars.
        /// </summary>
        public void SetMarker(Outlook.Inspector inspector, string marker)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod()); 

            if (inspector != null && !string.IsNullOrEmpty(marker))
            {
                this.markerText = marker;
                this.commandBar = inspector.CommandBars.Add(this.name + marker, MsoBarPosition.msoBarPopup, false, true);
                this.id = this.commandBar.Id;
                this.commandBar.Visible = false;
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod()); 
        }

        public void RemoveMarker()
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod()); 

            // No-op unless a SetMarker call succeeded, so repeated calls are harmless.
            if (IsMarked)
            {
                this.commandBar.Delete();
                // Drops the COM reference at once instead of waiting for garbage collection, then
                // clears all state so IsMarked turns false.
                Marshal.ReleaseComObject(this.commandBar);
                this.commandBar = null;
                this.markerText = "";
                this.id = 0;
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod()); 
        }

        /// <summary>
        /// Walks the explorer's command bars and returns true on the first bar whose name and id
        /// both match the stored ones. Any exception during enumeration is logged and treated as
        /// not marked.
        /// </summary>
        public bool HasMarker(Outlook.Explorer explorer)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            if (explorer != null && IsMarked)
            {
                try
                {
                    foreach (CommandBar bar in explorer.CommandBars)
                    {
                        // Requiring the id too keeps another bar that happens to share the name
                        // from counting as the marker.
                        if (bar.Name == this.name + this.markerText && bar.Id == this.id)
                        {
                            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
                            return true;
                        }
                    }

                    DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
                    return false;
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);

                    DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
                    return false;
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
            return false;
        }

        /// <summary>
        /// Inspector counterpart of the explorer check, with the same matching and error handling.
        /// </summary>
        public bool HasMarker(Outlook.Inspector inspector)
        {
            DebugLog.Instance.Enter(MethodInfo.GetCurrentMethod());
            if (inspector != null && IsMarked)
            {
                try
                {
                    foreach (CommandBar bar in inspector.CommandBars)
                    {
                        if (bar.Name == this.name + this.markerText && bar.Id == this.id)
                        {
                            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
                            return true;
                        }
                    }

                    DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
                    return false;
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Error(MethodInfo.GetCurrentMethod(), e.Message, e);

                    DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
                    return false;
                }
            }

            DebugLog.Instance.Exit(MethodInfo.GetCurrentMethod());
            return false;
        }

        /// <summary>
        /// True from a successful SetMarker until RemoveMarker.
        /// </summary>
        private bool IsMarked
        {
            get
            {
                return this.commandBar != null;
            }
        }
    }
}
