// Stand-in for UnityEngine.LayerMask: a 32-bit mask of layers, and the table of the 32 layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>Names of layers 0 to 31: the engine's built-in layers; unnamed layers are empty.</summary>
        internal static readonly string[] LayerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        /// <summary>The layer index of the named layer, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return System.Array.IndexOf(LayerNames, layerName);
        }
    }
}
