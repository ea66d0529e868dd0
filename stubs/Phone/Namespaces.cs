// The app imports these phone namespaces without using a type from them; a namespace exists for an
// import only when it holds a type, so each gets an empty marker.
namespace System.Windows.Automation { internal static class Marker { } }
namespace System.Windows.Automation.Peers { internal static class Marker { } }
namespace System.Windows.Automation.Provider { internal static class Marker { } }
namespace System.Windows.Ink { internal static class Marker { } }
namespace System.Windows.Resources { internal static class Marker { } }
namespace Microsoft.Phone.Tasks { internal static class Marker { } }
namespace Microsoft.Phone.Notification { internal static class Marker { } }
namespace Microsoft.Phone.Controls.LocalizedResources { internal static class Marker { } }
namespace Microsoft.Xna.Framework.Audio { internal static class Marker { } }
namespace Microsoft.Xna.Framework.Media { internal static class Marker { } }
