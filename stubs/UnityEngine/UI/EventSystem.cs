// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI package): `current` is the last enabled one;
// the pointer is never over a UI object (the host presses UI by calling the wired methods).
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }
}
