/*
 * Implements a lever switch that pushes an on or off state to its targets. SwitchLeverBeh reports
 * hits through CheckPress. A hit flips the switch only after the cooldown, and only if it is fast
 * enough and points roughly down when on or up when off. SetSwitchDirection plays a sound, fires
 * the Up or Down animator trigger and sends SetState to every target. Setup is lazy, so Save and
 * Load work even if called before Start. Save records the current state, and Load reapplies it.
 */
using UnityEngine;

public class SwitchBeh : MonoBehaviour {

    public GameObject[] targets;

    public float switchCooldown;

    public Transform lever;
    public SpriteRenderer powerIndicator;
    public Sprite powerOnSprite;
    public Sprite powerOffSprite;

    private Animator anim;
    private bool initialised;

    private float lastSwitch;
    private AudioSource AS;

    private bool saved;
    private bool savedState;

    public bool startState = true;
    private bool state = true;

    public float switchVel = 4.0f;
    public float switchVectorMinDot = 0.5f;

    public float soundRadius = 4.0f;
    public float soundOuterRadiusMulti = 5.0f;

    void Start () {
        Initialise ();

    }

    void Initialise () {
        if (!initialised) {
            AS = gameObject.AddComponent <AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            // The sound is fully 3D with linear rolloff. With the defaults it is full volume
            // within 4 units and fades out by 20.
            AS.spatialBlend = 1.0f;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            anim = gameObject.GetComponent <Animator>();
            SetSwitchDirection (startState);

            initialised = true;
        }
    }
	
    private void SwitchState () {
        SetSwitchDirection (!state);
    }

    public void SetSwitchDirection (bool newState) {
        // A call with an unchanged state still goes through while the base layer is in the Idle
        // state. This lets Initialise and Load push the state to the targets even when it has not
        // changed.
        if (newState != state || anim.GetCurrentAnimatorStateInfo (0).IsName ("Idle")) {
            AS.PlayOneShot (AudioMan.AM.tractorBeamSwitch, AudioMan.AM.tractorBeamSwitchVol);
            
            if (newState) {
                anim.SetTrigger ("Up");
            } else {
                anim.SetTrigger ("Down");
            }
            
            state = newState;
            
            foreach (GameObject target in targets) {
                // Targets without a SetState receiver are skipped without error.
                target.SendMessage ("SetState", state, SendMessageOptions.DontRequireReceiver);
            }

            lastSwitch = Time.time;
        }
    }

    public void UpdateIndicators () {
        if (state) {
            powerIndicator.sprite = powerOnSprite;
        } else {
            powerIndicator.sprite = powerOffSprite;
        }
    }

    public void CheckPress (Vector2 vel) {
        if (Time.time - lastSwitch > switchCooldown) {
            if (state) {
                // With switchVel 4 and switchVectorMinDot 0.5, a hit needs a speed of at least 4
                // and a direction within about 60 degrees of the switch's down axis (or its up
                // axis when off).
                if (vel.magnitude >= switchVel && Vector2.Dot (-transform.up, vel.normalized) > switchVectorMinDot) {
                    SwitchState ();
                }
            } else {
                if (vel.magnitude >= switchVel && Vector2.Dot (transform.up, vel.normalized) > switchVectorMinDot) {
                    SwitchState ();
                }
            }
        }
    }

    public void Save () {
        Initialise ();

        savedState = state;

        saved = true;
    }

    public void Load () {
        if (!initialised) Initialise ();

        // If Save was never called, Load changes nothing.
        if (saved) {
            SetSwitchDirection (savedState);
        }
    }
}
