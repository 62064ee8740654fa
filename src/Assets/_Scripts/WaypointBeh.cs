using UnityEngine;

public class WaypointBeh : MonoBehaviour {

    //the time this object waits before the movable object moves towards the next waypoint
    public float waitTime = 0.5f;

    //The speed at which the object moves between this point and the last point.
    public float speed = 4;

    private void Awake()
    {
        // Hides the marker at runtime. A SpriteRenderer is required.
        gameObject.GetComponent<SpriteRenderer>().sprite = null;
    }
}
