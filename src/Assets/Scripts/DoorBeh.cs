/*
 * Drives a door animator through DoorOpen and DoorClose triggers and plays a positional metal
 * sound.
 */
using UnityEngine;

public class DoorBeh : MonoBehaviour {

    public GameObject door;
    public float animSpeedMulti = 1;
    bool state = false;
    bool initialised = false;
    Animator anim;

    public float soundRadius = 4;
    public float soundOuterRadiusMulti = 5;
    AudioSource AS;

    private void Awake() {

        if (!initialised) Initialise();
    }

    public void SetState(bool newState) {

        if (!initialised) Initialise();

        // A trigger fires when the requested state differs, or whenever the animator is in Idle
        // even if the state is the same. The sound plays only when the animator is not in Idle.
        if (state != newState || anim.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {

            if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
                AS.Play();
            }

            if (newState) {
                anim.SetTrigger("DoorOpen");
            } else {
                anim.SetTrigger("DoorClose");
            }
        }

        state = newState;
    }

    private void Initialise() {

        // The animator is fetched only when a door is assigned. The audio source is added either
        // way.
        if (door != null) {
            anim = door.GetComponent<Animator>();
            anim.speed = animSpeedMulti;
        }

        AS = gameObject.AddComponent<AudioSource>();
        AS.loop = false;
        AS.playOnAwake = false;
        AS.clip = AudioMan.AM.metalDoorMed;
        AS.volume = AudioMan.AM.metalDoorVol;
        AS.spatialBlend = 1;
        AS.rolloffMode = AudioRolloffMode.Linear;
        AS.minDistance = soundRadius;
        AS.maxDistance = soundRadius * soundOuterRadiusMulti;

        initialised = true;
    }

    public void ToggleState() {

        SetState(!state);
    }
}
