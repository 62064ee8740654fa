// Stand-in for the UnityEngine.Tilemaps namespace (Unity engine): src/ imports it and uses none of its types.
namespace UnityEngine.Tilemaps
{
    internal static class TilemapsNamespace { }
}
