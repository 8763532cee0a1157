/*
 * Gives typed access to the add-in's form regions. ThisFormRegionCollection wraps the given list,
 * and its two indexers fetch the WindowFormRegionCollection for one explorer or one inspector
 * window through Globals.ThisAddIn.GetFormRegions. WindowFormRegionCollection adds only a
 * parameterless constructor to its read-only base.
 */
using System.Collections.Generic;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Interop.Outlook;

namespace Lorvolin.CA.OutlookIntegration2003 {
    [System.Diagnostics.DebuggerNonUserCode()]
    internal sealed class ThisFormRegionCollection : FormRegionReadOnlyCollection {
        public ThisFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : base(list) {
        }

        /// <summary>
        /// Neither indexer uses the wrapped list; each one asks the add-in for that window's
        /// regions on every access.
        /// </summary>
        internal Lorvolin.CA.OutlookIntegration2003.WindowFormRegionCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer] {
            get {
                return Globals.ThisAddIn.GetFormRegions<Lorvolin.CA.OutlookIntegration2003.WindowFormRegionCollection>(explorer);
            }
        }
        internal Lorvolin.CA.OutlookIntegration2003.WindowFormRegionCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector] {
            get {
                return Globals.ThisAddIn.GetFormRegions<Lorvolin.CA.OutlookIntegration2003.WindowFormRegionCollection>(inspector);
            }
        }
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    internal sealed class WindowFormRegionCollection : FormRegionReadOnlyCollection {
        
        public WindowFormRegionCollection() {
        }
    }
}
