/*
 * When the player enters this trigger, every thought bubble is cancelled and the trigger object
 * deactivates itself, so it acts once.
 */
using UnityEngine;

public class ThoughtBubbleCloseTrigger : MonoBehaviour {

    private Collider2D trigger;

    void Start() {
        trigger = gameObject.GetComponent <Collider2D> ();
    }

    void OnTriggerEnter2D (Collider2D col) {
        if (col.tag == "Player") {
            HUDMan.HM.CancelAllThoughtBubbles (false);
            gameObject.SetActive (false);
        }
    }
}
