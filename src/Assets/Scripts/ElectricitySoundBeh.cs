/*
 * Plays a looping positional electricity hum. SetState mutes or restores it by volume, so the loop
 * keeps running.
 */
using UnityEngine;

public class ElectricitySoundBeh : MonoBehaviour {

    bool state = false;

    AudioSource AS;

    bool initialised = false;

    public float soundRadius = 3;
    public float soundOuterRadiusMulti = 4;

    void Start() {
        Initialise();
    }

    private void Initialise() {


        if (!initialised) {
            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = true;
            AS.playOnAwake = false;
            AS.clip = AudioMan.AM.electricityLoop;
            AS.volume = AudioMan.AM.electricityLoopVol;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;
            AS.Play();

            initialised = true;
        }
    }

    public void SetState(bool newState) {

        // Initialise is guarded, so SetState called before Start creates the source first.
        Initialise();

        state = newState;

        if (state) {
            AS.volume = AudioMan.AM.electricityLoopVol;
        } else {
            AS.volume = 0;
        }
    }
}
