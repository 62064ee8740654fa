/*
 * Triggers the alien's startled-and-flee sequence on the first frame that input is enabled and
 * IsVisibleFrom(Camera.main) returns true for this object's sprite. Start shows that sprite tinted
 * with the trans colour, and Load re-arms the trigger.
 */
using UnityEngine;


public class AlienStartledTrigger : MonoBehaviour
{
    public AlienAnimationHelper alienAnim;
    public Color trans; //transparancy to reveal bonus heart placeholder
    Collider2D col;
    bool state = true;

    // Use this for initialization
    void Start()
    {
        col = gameObject.GetComponent<BoxCollider2D>();
        gameObject.GetComponent<SpriteRenderer>().enabled = true;
        gameObject.GetComponent<SpriteRenderer>().color = trans;
    }

    // Update is called once per frame
    void Update()
    {
        

        if (state)
        {
            if (InputBeh.IB.InputEnabled)
            {
                if (GetComponent<SpriteRenderer>().IsVisibleFrom(Camera.main))
                {
                    TriggerEvent();
                }
            }
        }

    }

    void TriggerEvent()
    {
        // Cleared first so Update fires the sequence only once, until Load sets it back to true
        // and resets the animation.
        state = false;
        alienAnim.TriggerStartledAndFleeSequence();
    }

    public void Load()
    {
        state = true;
        alienAnim.ResetStartledAndFleeSequence();
    }
}
