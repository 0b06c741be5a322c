// The IBPM module's namespaces that the plug-ins' using lines name but from which they call nothing.
namespace Kingdee.BOS.IBPM.Model.Definition { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.IBPM.Model.Runtime { internal class NamespacePlaceholder { } }
