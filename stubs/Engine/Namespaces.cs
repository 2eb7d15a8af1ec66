// The game's files import these namespaces without using a type from them; a namespace exists only with a type in it.
namespace UnityEngine.Events { internal static class NamespaceMarker { } }
namespace UnityEngine.UI { internal static class NamespaceMarker { } }
namespace FairyGUI.Utils { internal static class NamespaceMarker { } }
namespace ILRuntime.Mono.Cecil.Cil { internal static class NamespaceMarker { } }
namespace XLua.LuaDLL { internal static class NamespaceMarker { } }
