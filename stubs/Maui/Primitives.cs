// Stand-in for Microsoft.Maui.Core's Microsoft.Maui.Primitives namespace (the real package is not served here).
namespace Microsoft.Maui.Primitives;

/// <summary>How a view is placed in the space its parent gives it.</summary>
public enum LayoutAlignment { Start, Center, End, Fill }
