// Stand-in for the SplineTool plug-in (Spline, FollowSpline, MoveObject): the follower really moves its object
// along the spline's points (straight between them) at MoveObject's speed, in Update, and stops at the last point.
using UnityEngine;

namespace SplineTool
{
    // The path: the world points in `points`, or when that is empty the positions of the spline's children in order.
    public class Spline : MonoBehaviour
    {
        public Vector3[] points = new Vector3[0];

        internal Vector3[] WorldPoints()
        {
            if (points != null && points.Length > 0) return points;
            Vector3[] found = new Vector3[transform.childCount];
            for (int i = 0; i < found.Length; i++) found[i] = transform.GetChild(i).position;
            return found;
        }
    }

    public class MoveObject : MonoBehaviour
    {
        public float speed = 1f;
    }

    // Moves the object it sits on; the MoveObject on the same object gives the speed when moveObject is left empty.
    public class FollowSpline : MonoBehaviour
    {
        public Spline spline;
        public MoveObject moveObject;

        Vector3[] path;
        int next;
        bool moving;

        // startPoint: the first point headed for. The game moves forward, with no delay and no loop, so those are not kept.
        public void StartMoving(int startPoint, int direction, float delay, bool loop)
        {
            if (spline == null) { Debug.LogWarning("[SplineTool] FollowSpline on " + name + " has no spline"); return; }
            path = spline.WorldPoints();
            if (path.Length == 0) return;
            next = Mathf.Clamp(startPoint, 0, path.Length - 1);
            moving = true;
        }

        public void Stop() { moving = false; }

        void Update()
        {
            if (!moving) return;
            MoveObject mover = moveObject != null ? moveObject : GetComponent<MoveObject>();
            float left = (mover != null ? mover.speed : 0f) * Time.deltaTime;
            while (moving && left > 0f)
            {
                Vector3 target = path[next];
                float dist = Vector3.Distance(transform.position, target);
                transform.position = Vector3.MoveTowards(transform.position, target, left);
                left -= dist;
                if (left < 0f) break;
                if (++next >= path.Length) moving = false;
            }
        }
    }
}
