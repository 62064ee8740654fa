// Stand-in for UnityEngine.Renderer, SpriteRenderer, Sprite, Material, LineRenderer, MeshRenderer, MeshFilter (Unity engine): keep their values, draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteAlignment { Center, TopLeft, TopCenter, TopRight, LeftCenter, RightCenter, BottomLeft, BottomCenter, BottomRight, Custom }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Material material { get; set; }
        // The box the renderer covers: centred on the transform, its local size scaled by the transform's scale.
        public Bounds bounds
        {
            get
            {
                // Rotation and any pivot offset are ignored here, unlike Unity, whose bounds are a
                // world-space box around the rotated, pivoted shape.
                Vector3 s = Vector3.Scale(LocalSize(), transform.lossyScale);
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
        internal virtual Vector3 LocalSize() { return Vector3.zero; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector3 LocalSize()
        {
            if (drawMode != SpriteDrawMode.Simple) return size;
            return sprite != null ? sprite.bounds.size : Vector3.zero;
        }
    }

    /// <summary>
    /// No mesh is kept, so this stub always gives zero-sized bounds, unlike Unity, where a
    /// MeshRenderer's bounds enclose its mesh.
    /// </summary>
    public sealed class MeshRenderer : Renderer { }
    public sealed class MeshFilter : Component { }

    // A blank placeholder sprite: the host makes one with `new Sprite { name = "..." }` (1 unit square).
    public sealed class Sprite : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
        public Texture2D texture { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color { get; set; } = Color.white;
        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out float v) ? v : 0f; }
    }

    public sealed class LineRenderer : Renderer
    {
        List<Vector3> points = new List<Vector3> { Vector3.zero, Vector3.zero };
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }
}
