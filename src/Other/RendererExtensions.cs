/// <summary>
/// Tests whether a sprite's world bounds box intersects a camera's frustum, rebuilding the frustum
/// planes on every call.
/// </summary>
public static class RendererExtensions
{
    public static bool IsVisibleFrom(this UnityEngine.SpriteRenderer renderer, UnityEngine.Camera camera)
    {
        UnityEngine.Plane[] frustumPlanes = UnityEngine.GeometryUtility.CalculateFrustumPlanes(camera);
        return UnityEngine.GeometryUtility.TestPlanesAABB(frustumPlanes, renderer.bounds);
    }
    
}
