/*
 * Flies a pooled missile along its own right axis, with a sine wobble in height and roll and a
 * looping spatial flight sound. ResetRotation sets the base heading and restarts the wave clock.
 * Touching anything other than a portal, a DeadlyTrigger-layer collider or a trigger collider
 * tagged Teleporter calls Death. Death explodes over an aoe circle, spawns a sounding explosion
 * and deactivates the missile for reuse.
 */
using UnityEngine;

public class MissileBeh : MonoBehaviour {

    //to move in direction
    public float missileSpeed = 10.0f;

    //all enemies within this radius are destroyed
    public float aoe = 1.0f;

    public GameObject missileImage;

    bool moving;

    //for sin wave
    public float waveAmp = 0.5f;
    public float waveSpeed = 0.5f;
    public float rotWaveMulti = 2.0f;

	AudioSource AS;
	public float soundRadius = 4f;
	public float soundOuterRadiusMulti = 5f;

    float startTime;
    float dirZRot;
    // Use this for initialization
    void OnEnable () {
        // Linear rolloff gives full volume within soundRadius, fading to silence at soundRadius
        // times soundOuterRadiusMulti (4 to 20 units by default).
        moving = true;
		AS = gameObject.AddComponent<AudioSource> ();
		AS.loop = true;
		AS.playOnAwake = false;
		AS.clip = AudioMan.AM.missileFlight;
		AS.volume = AudioMan.AM.missileFlightVol;
		AS.spatialBlend = 1f;
		AS.rolloffMode = AudioRolloffMode.Linear;
		AS.minDistance = soundRadius;
		AS.maxDistance = soundRadius * soundOuterRadiusMulti;

		AS.Play ();
        startTime = Time.time;
        dirZRot = 0;

    }
	
	// Update is called once per frame
	void Update () {
        if (moving)
        {
            if (!GameMan.GM.GamePaused)
            {
                //alter y
                float newY = transform.localPosition.y + waveAmp * Mathf.Sin(waveSpeed * (Time.time - startTime)) * Time.deltaTime;
                transform.localPosition = new Vector3(transform.localPosition.x, newY, transform.localPosition.z);
                //alter rot

                Vector3 euler = transform.rotation.eulerAngles;
                // Roll swings around the heading set by ResetRotation; the defaults give a peak of
                // 0.5 * 2 = 1 degree either way.
                float newZRot = dirZRot + (waveAmp * Mathf.Sin(waveSpeed * (Time.time - startTime))) * rotWaveMulti;
                transform.rotation = Quaternion.Euler(new Vector3(euler.x, euler.y, newZRot));
            }

            // The rotated right axis is the travel direction, so the roll wobble also bends the
            // path.
            transform.Translate(transform.right * missileSpeed * Time.deltaTime, Space.World);
        }
	}

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.tag != "Portal" && col.gameObject.layer != LayerMask.NameToLayer("DeadlyTrigger"))
        {
            if (col.tag == "Teleporter")
            {
                //must be kill trigger
                if (!col.isTrigger)
                {
                    Death();
                }
                //otherwise a trigger
            }
            else
            {
                //otherwise kill
                Death();
            }
        }
        
    }

    public void Death()
    {
        //do kill sphere
        //get colliders
        Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, aoe);

        //kill
        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i].gameObject.layer != LayerMask.NameToLayer("Indestructible"))
            {
                // The player dies through the player death manager; other objects get a Death
                // message, and those without a receiver are ignored.
                if (cols[i].tag == "Player")
                {
                    //kill player
                    PlayerDeathMan.PDM.Death(DeathTypes.EXPLODE);
                }
                else
                {
                    cols[i].gameObject.SendMessage("Death", DeathTypes.EXPLODE, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        //particle stuff
        GameObject explosion = Instantiate(ParticleMan.PM.missileExplosion, transform.position, ParticleMan.PM.missileExplosion.transform.rotation);
        explosion.transform.SetParent(ParticleMan.PM.transform);

		// The sound sits on the explosion object because the missile is deactivated next, which
		// would stop its own source.
		AudioSource AS = explosion.AddComponent<AudioSource> ();
		AS.loop = false;
		AS.playOnAwake = false;
		AS.spatialBlend = 1f;
		AS.rolloffMode = AudioRolloffMode.Linear;
		AS.minDistance = soundRadius;
		AS.maxDistance = soundRadius * soundOuterRadiusMulti;

		AS.PlayOneShot (AudioMan.AM.missileExplosion, AudioMan.AM.missileExplosionVol);
        //destroy piece
        gameObject.SetActive(false);
    }

    public void ResetRotation(Quaternion rot)
    {
        // Restarting the clock makes the sine start at zero, so the wobble begins exactly on the
        // new heading.
        startTime = Time.time;
        transform.rotation = rot;
        dirZRot = rot.eulerAngles.z;
    }
}
