using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.Outlook;

namespace Lorvolin.CA.OutlookIntegration2003 {
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
    internal sealed class ThisRibbonCollection : RibbonReadOnlyCollection {
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector] {
            get {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }
    }
}
