/*
 * Switches the shared wall material between zero-gravity and normal friction and bounciness,
 * depending on whether the gravity value passed in is exactly zero.
 */
using UnityEngine;

public class PlayerPhysicsMaterialModifier : MonoBehaviour
{
    public PhysicsMaterial2D wallMat;
    public float normalBounciness;

    public float zeroGravFriction = 0.1f;
    public float zeroGravBounciness = 0.05f;

    public float normalFriction = 1.25f;

    public void UpdatePhysicsMaterial(float gravity)
    {
        // This is an exact comparison: any nonzero scale, even 0.01, selects the normal values.
        if (gravity == 0)
        {
            wallMat.friction = zeroGravFriction;
            wallMat.bounciness = zeroGravBounciness;
        }
        else
        {
            wallMat.friction = normalFriction;
            wallMat.bounciness = normalBounciness;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
