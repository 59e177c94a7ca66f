// Stand-in for the Poderosa platform: namespaces the program imports whose types it does not name, each with a placeholder.
namespace Poderosa.Data { public static class NamespacePlaceholder { } }
namespace Poderosa.Document { public static class NamespacePlaceholder { } }
namespace Poderosa.Forms.UiUtil { public static class NamespacePlaceholder { } }
namespace Poderosa.Guides { public static class NamespacePlaceholder { } }
namespace Poderosa.MainWindow { public static class NamespacePlaceholder { } }
namespace Poderosa.Protocols { public static class NamespacePlaceholder { } }
namespace Poderosa.Serializing { public static class NamespacePlaceholder { } }
namespace Poderosa.Terminal { public static class NamespacePlaceholder { } }
namespace Poderosa.Toolkit { public static class NamespacePlaceholder { } }
namespace Poderosa.Util.Data { public static class NamespacePlaceholder { } }
namespace Poderosa.Util.Drawing { public static class NamespacePlaceholder { } }
namespace Poderosa.Util.Text { public static class NamespacePlaceholder { } }
namespace Poderosa.Xml { public static class NamespacePlaceholder { } }
