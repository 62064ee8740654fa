/*
 * Gives an acid pool a looping, positional pool sound, set up once in Awake, whose audible range
 * scales with the width of the object's BoxCollider2D.
 */
using UnityEngine;

public class AcidAudioBeh : MonoBehaviour
{
    bool initialised = false;

    AudioSource AS;
    float size;
    public float sizeMod = 0.7f;
    public float soundOuterRadiusMulti = 3;

    private void Awake() {
        Initialise();
    }
    private void Initialise() {
        if ( !initialised ) {
            // Example: a collider 4 wide with sizeMod 0.7 gives size 2.8. That means full volume
            // within 1.4 units and, with the default multiplier of 3, silence beyond 4.2.
            size = gameObject.GetComponent<BoxCollider2D>().size.x * sizeMod;
            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = true;
            AS.clip = AudioMan.AM.acidPool;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = size * 0.5f;
            AS.maxDistance = AS.minDistance * soundOuterRadiusMulti;
            AS.volume = AudioMan.AM.acidPoolVol;
            AS.Play();
            initialised = true;
        }
    }
    void Update() {

    }
}
