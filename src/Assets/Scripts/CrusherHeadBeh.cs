/*
 * Keeps a list of player and pickable bodies touching the crusher head, and holds Colliding true
 * while any remain. CrusherKillTriggerBeh reads and edits that list. Zero-gravity, non-kinematic
 * bodies in contact are pushed along the head's up axis.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrusherHeadBeh : MonoBehaviour {

    public CrusherBeh crusherBeh;

    bool colliding = false;
    float forceMulti;

    public List<GameObject> colObjs = new List<GameObject>();

    public bool Colliding {
        get {
            return colliding;
        }

        set {
            colliding = value;
        }
    }

    private void Start() {

        // The multiplier is copied once, so later changes on the crusher are not seen.
        forceMulti = crusherBeh.zeroGravForceMulti;
    }

    private void OnCollisionStay2D(Collision2D col) {

        if (col.collider.tag == "Player" || col.collider.tag == "Pickable") {

            var prb = col.gameObject.GetComponent<Rigidbody2D>();

            if (prb.gravityScale == 0 && !prb.isKinematic) {
                // The push scales with the crusher's current speed, so it is zero while the
                // crusher is paused.
                prb.AddForce(transform.up * crusherBeh.Speed * forceMulti);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D col) {

        if (col.gameObject.tag == "Player" || col.gameObject.tag == "Pickable") {
            // Contains keeps each body listed only once, even if it re-enters.
            if (!colObjs.Contains(col.gameObject)) {
                colObjs.Add(col.gameObject);
            }

            colliding = true;
        }
    }

    void OnCollisionExit2D(Collision2D col) {

        if (col.gameObject.tag == "Player" || col.gameObject.tag == "Pickable") {
            if (colObjs.Contains(col.gameObject)) {
                colObjs.Remove(col.gameObject);
            }
            if (colObjs.Count <= 0) {
                colliding = false;
            }
        }
    }
}
