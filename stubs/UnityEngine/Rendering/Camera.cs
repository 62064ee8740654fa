// Stand-in for UnityEngine.Camera and GeometryUtility (Unity engine): an orthographic view box, no rendering but a clear to the background colour.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float? aspectOverride;
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        // The enabled camera on the first active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects)
                    if (go.activeInHierarchy && go.CompareTag("MainCamera"))
                        foreach (Camera c in go.GetComponents<Camera>()) if (c.enabled) return c;
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get { return aspectOverride ?? (float)pixelWidth / pixelHeight; } set { aspectOverride = value; } }

        float HalfHeight => orthographicSize;
        float HalfWidth => orthographicSize * aspect;

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            return transform.position + transform.right * ((v.x - 0.5f) * 2f * HalfWidth) + transform.up * ((v.y - 0.5f) * 2f * HalfHeight) + transform.forward * v.z;
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 d = p - transform.position;
            return new Vector3(Vector3.Dot(d, transform.right) / (2f * HalfWidth) + 0.5f, Vector3.Dot(d, transform.up) / (2f * HalfHeight) + 0.5f, Vector3.Dot(d, transform.forward));
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z)); }
        public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }

        // Draws nothing: a target texture is only cleared to the background colour.
        public void Render() { targetTexture?.Fill(backgroundColor); }

        // The six planes of the view box (left, right, bottom, top, near, far), normals pointing inwards.
        internal Plane[] FrustumPlanes()
        {
            Vector3 p = transform.position, r = transform.right, u = transform.up, f = transform.forward;
            return new[]
            {
                new Plane(r, p - r * HalfWidth), new Plane(-r, p + r * HalfWidth),
                new Plane(u, p - u * HalfHeight), new Plane(-u, p + u * HalfHeight),
                new Plane(f, p + f * nearClipPlane), new Plane(-f, p + f * farClipPlane)
            };
        }
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) { return camera.FrustumPlanes(); }

        // False when the box lies wholly behind any plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            return planes.All(pl =>
            {
                Vector3 n = pl.normal, e = bounds.extents;
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
                return pl.GetDistanceToPoint(bounds.center) + reach >= 0f;
            });
        }
    }
}
