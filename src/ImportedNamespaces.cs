// Namespaces of the add-in that files of the first commit import (ExplorerCommandBar.cs,
// AnswerItem.cs, DialItem.cs, OutlookContactManager.cs) but that hold none of the types those
// files use. They are declared here, empty, so that the imports resolve.

namespace Lorvolin.CA.OutlookIntegration2003.Common
{
}

namespace Lorvolin.CA.OutlookIntegration2003.CommandBarControlWrapper
{
}

namespace Lorvolin.CA.OutlookIntegration2003.AddForm
{
}
