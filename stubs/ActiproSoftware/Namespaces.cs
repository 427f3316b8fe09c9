// Stand-in for ActiproSoftware (outside UI library): namespaces that 002 names only in using
// directives and uses nothing from. Each holds an internal marker so that the namespace exists.
namespace ActiproSoftware.Windows.Converters { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Extensions { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Input { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.IO { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Media { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Media.Animation { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Media.Imaging { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Serialization { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Serialization.Schema { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Skinning { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Controls.Docking.Auxiliary { internal static class NamespaceMarker { } }
