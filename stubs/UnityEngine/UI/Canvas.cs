// Stand-in for UnityEngine.Canvas and CanvasGroup (Unity engine UI): keep their values, draw nothing.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        float a = 1f;
        public float alpha { get { return a; } set { a = Mathf.Clamp01(value); } }
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }
}
