/*
 * Controls an electrified hazard. Turning it on or off swaps sprites, toggles particle objects and
 * the kill trigger, and switches the layer between Deadly and Default. A live player entering the
 * trigger is parented to the block or detached, then killed with ELEC. An uncharged battery
 * entering is charged.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElectrifiedBlockBeh : MonoBehaviour {

    public GameObject particles;
    public Sprite onSprite;
    public Sprite offSprite;
    public Collider2D trigger;
    public Collider2D col;

    bool initialised = false;

    public bool shouldParentOnDeath = true;
    bool state = true;

    List<SpriteRenderer> srs = new List<SpriteRenderer>();
    List<GameObject> pss = new List<GameObject>();

    private void Start() {

        Initialise();
    }

    private void Initialise() {

        if (!initialised) {

            // With a box collider, each child is one segment holding a sprite renderer and a
            // particle object as its first child. Both colliders are stretched over all segments.
            // Children at y 0, 1 and 2 give an offset of 1, a solid height of 2.8 and a trigger
            // height of 3.
            if (col.GetType() == typeof(BoxCollider2D)) {
                float total = 0;
                
                foreach (Transform child in transform) {
                    if (child.gameObject != gameObject) {
                        total += child.localPosition.y;
                        srs.Add(child.gameObject.GetComponent<SpriteRenderer>());
                        pss.Add(child.GetChild(0).gameObject);
                    }
                }

                int count = srs.Count;
                float average = total / count;
                BoxCollider2D newCol = col as BoxCollider2D;
                newCol.size = new Vector2(newCol.size.x, count - 0.2f);
                newCol.offset = new Vector2(newCol.offset.x, average);

                BoxCollider2D newTrigger = trigger as BoxCollider2D;
                newTrigger.size = new Vector2(newTrigger.size.x, count);
                newTrigger.offset = new Vector2(newTrigger.offset.x, average);
            } else {
                // A single block uses its own renderer and its first child as the particle object.
                srs.Add(gameObject.GetComponent<SpriteRenderer>());
                pss.Add(transform.GetChild(0).gameObject);
            }

            

            initialised = true;
        }
    }

    private void OnTriggerEnter2D(Collider2D col) {

        if (col.gameObject.tag == "Player") {
            // Ignored if the player is already dead.
            if (!PlayerBeh.PB.Dead) {
                if (shouldParentOnDeath) {
                    col.transform.SetParent(this.transform);
                } else {
                    col.transform.SetParent(null);
                }

                PlayerDeathMan.PDM.Death(DeathTypes.ELEC);
            }
        }

        if (col.gameObject.tag == "Pickable") {
            if (col.gameObject.GetComponent<BatteryBeh>() != null) {
                var battBeh = col.gameObject.GetComponent<BatteryBeh>();
                if (!battBeh.Charged) {
                    battBeh.SetCharged(true);
                }
            }
        }
    }

    public void SetState(bool newState) {

        // Initialise is guarded, so SetState works before Start has run.
        Initialise();

        state = newState;

        foreach (GameObject particleSystem in pss) {
            particleSystem.SetActive(state);
        }

        trigger.enabled = state;

        if (state) {
            foreach (SpriteRenderer sr in srs) {
                sr.sprite = onSprite;
            }
            // The layer follows the state, so only a powered block sits on Deadly.
            gameObject.layer = LayerMask.NameToLayer("Deadly");
        } else {
            foreach (SpriteRenderer sr in srs) {
                sr.sprite = offSprite;
            }
            gameObject.layer = LayerMask.NameToLayer("Default");
        }
    }

    public void ToggleState() {

        SetState(!state);
    }
}
