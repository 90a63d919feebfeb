// Stand-in for UnityEngine.LayerMask: layer names to indices (Unity's built-in layers, then the game's own from 8).
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Part", "ModularPart", "ModularRail", "Riser"
        };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : System.Array.IndexOf(names, layerName);
    }
}
