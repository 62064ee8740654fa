/*
 * Kills a player or pickable inside this trigger only while it is also touching the head. It
 * removes the body from the head's list before sending Death with CRUSH, so each contact kills
 * once, then recomputes Colliding.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrusherKillTriggerBeh : MonoBehaviour {

    public CrusherHeadBeh crusherHead;

    public CrusherHeadBeh CrusherHead {
        get {
            return crusherHead;
        }
    }

    private void Awake() {

        // The sprite is hidden at runtime.
        GetComponent<SpriteRenderer>().enabled = false;
    }

    void OnTriggerStay2D(Collider2D col) {

        if (col.tag == "Player" || col.tag == "Pickable") {
            if (crusherHead.Colliding) {
                if (crusherHead.colObjs.Contains(col.gameObject)) {
                    crusherHead.colObjs.Remove(col.gameObject);
                    col.gameObject.SendMessage("Death", DeathTypes.CRUSH, SendMessageOptions.DontRequireReceiver);
                    crusherHead.Colliding = crusherHead.colObjs.Count > 0;
                }
            }
        }
    }
}
