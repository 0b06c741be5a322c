// Stand-in for the Kingdee BOS Cloud platform: namespaces that the plug-ins' using lines name but from which they call nothing.
namespace Kingdee.BOS.Contracts.Security { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.Core.CommonFilter.PlugIn.Args { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.Core.Convert { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Home { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.Core.DynamicForm.PlugIn.MobileControlModel { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.Core.Localization { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.Core.Metadata.ElementSubClass { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.Core.Metadata.QingCloud { internal class NamespacePlaceholder { } }
namespace Kingdee.BOS.Orm.Metadata.DataEntity { internal class NamespacePlaceholder { } }
