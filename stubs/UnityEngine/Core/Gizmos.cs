// Stands in for the Unity engine's Gizmos: editor scene-view drawing; the colour is kept, nothing is drawn.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
