using UnityEngine;

//Drives an alien's Animator for the startled/flee and leaving sequences
public class AlienAnimationHelper : MonoBehaviour
{
    Animator anim;
    bool initialised = false;

    void Awake()
    {
        Initialise();
    }

    void Initialise()
    {
        if (!initialised)
        {
            anim = GetComponent<Animator>();
            initialised = true;
        }
    }

    public void SwitchToMoveThrust()
    {
        Initialise();
        anim.SetBool("MoveThrust", true);
    }

    public void TriggerRotateThrustLeft()
    {
        Initialise();
        anim.SetTrigger("RotateThrustLeft");
    }

    public void TriggerMoveEyeLeft()
    {
        Initialise();
        anim.SetTrigger("MoveEyeLeft");
    }

    public void TriggerStartledAndFleeSequence()
    {
        Initialise();
        anim.SetTrigger("StartledAndFleeSequence");
    }

    //back to the alien's start (checkpoint load) so the sequence can play again
    public void ResetStartledAndFleeSequence()
    {
        Initialise();
        anim.ResetTrigger("StartledAndFleeSequence");
        anim.Rebind();
    }
}
