/*
 * Plays a set of sounds once, the first time the player enters a trigger. It builds a 3D looping
 * AudioSource and hides the object's sprite. Needs a Collider2D, which it forces on as a trigger.
 */
using UnityEngine;

public class SoundTriggerBeh : MonoBehaviour 
{
    public AudioClip[] sounds;
    public float[] vols;

    public float soundRadius = 4f;
    public float soundOuterRadiusMulti = 5f;

    private AudioSource AS;
    private Collider2D trigger;

    private void Start()
    {
        AS = gameObject.AddComponent<AudioSource>();

        AS.loop = true;
        AS.playOnAwake = false;
        AS.spatialBlend = 1.0f;
        AS.rolloffMode = AudioRolloffMode.Linear;
        // With linear rolloff and the defaults, volume fades from full at 4 units to silent at 20.
        AS.minDistance = soundRadius;
        AS.maxDistance = soundRadius * soundOuterRadiusMulti;

        //Turn off object sprite, if it has one
        if (gameObject.GetComponent<SpriteRenderer>())
        {
            gameObject.GetComponent<SpriteRenderer>().enabled = false;
        }

        //Trigger
        trigger = gameObject.GetComponent<Collider2D>();
        trigger.enabled = true;
        trigger.isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.tag == "Player")
        {
            // Turning the trigger off keeps the sounds from playing on later entries. vols must
            // have an entry for each sound.
            trigger.enabled = false;

            for (int i = 0; i < sounds.Length; i++)
            {
                AS.PlayOneShot(sounds[i], vols[i]);
            }
        }
    }
}
