// Stand-in for the VSTO runtime (Visual Studio Tools for Office 3.0, Microsoft.Office.Tools.Outlook.v9.0 and
// Microsoft.Office.Tools.Common.v9.0): the add-in base class the host starts, and the form-region and ribbon
// collections the add-in's generated code derives from. Own design where VSTO's is not needed: the host
// (OutlookHost.AddInHost) sets HostApplication, calls Initialize() and raises Startup; Shutdown on exit.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using OutlookHost;

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>The base of an Outlook add-in's ThisAddIn.</summary>
    public abstract class OutlookAddIn
    {
        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>The host's Application; set before Initialize() is called.</summary>
        protected global::Microsoft.Office.Interop.Outlook.Application HostApplication { get; private set; }

        /// <summary>Called by the host before Startup is raised.</summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>The form regions shown in the window: none in this host.</summary>
        public T GetFormRegions<T>(global::Microsoft.Office.Interop.Outlook.Explorer explorer)
            where T : FormRegionReadOnlyCollection, new()
        {
            return new T();
        }

        public T GetFormRegions<T>(global::Microsoft.Office.Interop.Outlook.Inspector inspector)
            where T : FormRegionReadOnlyCollection, new()
        {
            return new T();
        }

        internal void HostInitialize(global::Microsoft.Office.Interop.Outlook.Application application)
        {
            HostApplication = application;
            Initialize();
        }

        internal void RaiseStartup()
        {
            HostEvents.Raise(Startup, this, EventArgs.Empty);
        }

        internal void RaiseShutdown()
        {
            HostEvents.Raise(Shutdown, this, EventArgs.Empty);
        }
    }

    public interface IFormRegion
    {
    }

    public class FormRegionReadOnlyCollection : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionReadOnlyCollection()
            : base(new List<IFormRegion>())
        {
        }

        public FormRegionReadOnlyCollection(IList<IFormRegion> list)
            : base(list)
        {
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonReadOnlyCollection
    {
        public RibbonReadOnlyCollection()
        {
        }

        /// <summary>The ribbons of a window (context): none in this host.</summary>
        public T GetRibbonContextCollection<T>(object context)
            where T : RibbonReadOnlyCollection, new()
        {
            return new T();
        }
    }
}
