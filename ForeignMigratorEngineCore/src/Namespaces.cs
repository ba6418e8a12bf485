// Namespaces of this assembly that the transformers only name in using directives. A namespace
// reaches another assembly only through a type in it, hence one empty internal type in each.
namespace ForeignMigratorEngineCore.Common.AbstractStratagies { internal class NamespaceMarker { } }
namespace ForeignMigratorEngineCore.Common.AbstractStratagies.Interfaces { internal class NamespaceMarker { } }
namespace ForeignMigratorEngineCore.Common.DataContainers { internal class NamespaceMarker { } }
namespace ForeignMigratorEngineCore.Common.Loggers { internal class NamespaceMarker { } }
namespace ForeignMigratorEngineCore.Schema { internal class NamespaceMarker { } }
namespace ForeignMigratorEngineCore.Util { internal class NamespaceMarker { } }
