// Stand-in for the Water2D Tool plug-in (Water2DTool): the water's size and simulation limits as fields; no water is simulated.
using UnityEngine;

namespace Water2DTool
{
    public class Water2D_Tool : MonoBehaviour
    {
        public float width;
        public float height;
    }

    public class Water2D_Simulation : MonoBehaviour
    {
        public float maxVelocity;
        public float minVelocity;
    }
}
