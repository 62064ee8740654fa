// Stand-in for UnityEngine.Rect (Unity engine value type): only the members that src/ calls.
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public override string ToString() =>
            "(x:" + MathFormat.F(x, "F2") + ", y:" + MathFormat.F(y, "F2") + ", width:" + MathFormat.F(width, "F2") + ", height:" + MathFormat.F(height, "F2") + ")";
    }
}
