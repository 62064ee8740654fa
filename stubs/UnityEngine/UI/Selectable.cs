// Stand-in for UnityEngine.UI.Selectable, Button, Slider, Toggle, ToggleGroup and Dropdown (Unity UI package):
// keep their values; no events, no input (the host calls a button's wired method itself).
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable { }

    public class Slider : Selectable
    {
        public float minValue, maxValue = 1f;
        float val;
        public float value { get { return Mathf.Clamp(val, minValue, maxValue); } set { val = Mathf.Clamp(value, minValue, maxValue); } }
    }

    public class Toggle : Selectable
    {
        public ToggleGroup group;
        bool on;
        /// <summary>
        /// Any toggle turns off; Unity's group may keep its last one on.
        /// </summary>
        public bool isOn
        {
            get { return on; }
            set { on = value; if (value && group != null) group.TurnOthersOff(this); }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal void TurnOthersOff(Toggle keep)
        {
            foreach (GameObject go in Engine.Objects)
                foreach (Component c in go.components) if (c is Toggle t && t != keep && t.group == this) t.isOn = false;
        }
    }

    public class Dropdown : Selectable
    {
        public int value;
    }
}
