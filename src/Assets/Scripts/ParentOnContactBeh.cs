/*
 * Makes bodies that touch this object ride along by parenting them to it, and releases them when
 * contact ends.
 */
using UnityEngine;

public class ParentOnContactBeh : MonoBehaviour
{
    public bool shouldParent = true;

    private void OnCollisionStay2D(Collision2D col)
    {
        // Only bodies with gravityScale exactly 1 qualify, so a held PickableBeh, whose gravity
        // Pickup sets to 0, is not captured. Stay re-parents every frame in case something else
        // unparented the body.
        if (shouldParent && col.gameObject.GetComponent<Rigidbody2D>() != null && col.gameObject.GetComponent<Rigidbody2D>().gravityScale == 1)
        {
            col.transform.SetParent(gameObject.transform);
        }
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        if (shouldParent && col.gameObject.GetComponent<Rigidbody2D>() != null && col.gameObject.GetComponent<Rigidbody2D>().gravityScale == 1)
        {
            col.transform.SetParent(gameObject.transform);
        }
    }

    private void OnCollisionExit2D(Collision2D col)
    {
        // Only objects still parented here are released.
        if (shouldParent && col.transform.parent == transform)
        {
            col.transform.SetParent(null);
        }
    }
}
