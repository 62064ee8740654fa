/*
 * Treats collisions from the player, or from an object tagged Pickable, as lever presses and
 * passes the body's last recorded velocity to the switch.
 */
using UnityEngine;

public class SwitchLeverBeh : MonoBehaviour {
    public SwitchBeh switchBeh;

    void OnCollisionEnter2D (Collision2D col) {
        if (col.gameObject.tag == "Player") {
            switchBeh.CheckPress (PlayerBeh.PB.LastVel);
        } else if (col.gameObject.tag == "Pickable") {
            switchBeh.CheckPress (col.gameObject.GetComponent <PickableBeh>().LastVel);
        }
    }
}
