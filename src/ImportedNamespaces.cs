// Namespaces of the add-in that ExplorerCommandBar.cs, AnswerItem.cs, DialItem.cs and
// OutlookContactManager.cs import but that hold none of the types those files use. They are
// declared here, empty, so that the imports resolve.

namespace Lorvolin.CA.OutlookIntegration2003.Common
{
}

namespace Lorvolin.CA.OutlookIntegration2003.CommandBarControlWrapper
{
}

namespace Lorvolin.CA.OutlookIntegration2003.AddForm
{
}
