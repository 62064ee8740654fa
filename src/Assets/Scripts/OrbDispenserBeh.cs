/*
 * Respawns one linked orb through an animated dispenser. A respawn request is held until the
 * dispenser is on screen, unless sight is not required, and then the Dispense animator flag is
 * set. Once readyToSpawn becomes true the orb is re-enabled at spawnMarker and launched.
 * CancelRespawn undoes this when a loaded save has the orb present.
 */
using UnityEngine;

public class OrbDispenserBeh : MonoBehaviour
{
    public bool startInWorld;
    public bool dispenseOnStart;

    public GameObject orb;
    public bool needsToBeInSightToSpawn = true;
    public float spawnForce = 20f;
    public float spawnTorque;

    public Transform spawnMarker;

    public bool readyToSpawn;

    public SpriteRenderer mockOrb;

    public Sprite normalOrb;

    public Sprite specialIdleOrb;

    public float chanceOfSpecialIdle = 0.5f;

    public float soundRadius = 5f;
    public float soundOuterRadiusMulti = 4f;

    private Animator anim;
    private OrbBeh orbBeh;
    private Rigidbody2D rb;

    private bool initialised;

    private AudioSource AS;

    private void Start()
    {
        if (!initialised)
        {
            Initialise();
        }
    }

    private void Initialise()
    {
        anim = gameObject.GetComponentInChildren<Animator>();
        if (orb != null)
        {
            orbBeh = orb.GetComponent<OrbBeh>();
            rb = orb.GetComponent<Rigidbody2D>();
            // Linking comes first, since deactivating the orb below already requests a respawn
            // through this dispenser.
            orbBeh.SetDispenser(this);
            if (!startInWorld)
            {
                orbBeh.SetOrbActive(false);
            }
        }
        else
        {
            Debug.LogError("Orb dispenser " + gameObject.name + " has no assigned orb");
        }

        // Dispensing on start skips the visibility wait by starting the animation directly.
        if (!startInWorld && dispenseOnStart)
        {
            orbBeh.SetOrbActive(false);
            orb.GetComponent<PickableBeh>().CheckIfDroppedImmediately();
            RespawnOrb();
        }
        else if (!startInWorld)
        {
            RequestRespawn();
        }

        AS = gameObject.AddComponent<AudioSource>();
        AS.loop = false;
        AS.playOnAwake = false;
        AS.spatialBlend = 1f;
        AS.rolloffMode = AudioRolloffMode.Linear;
        AS.minDistance = soundRadius;
        AS.maxDistance = soundRadius * soundOuterRadiusMulti;

        initialised = true;
    }

    private void Update()
    {
        if (requestedSpawn)
        {
            // On-screen status comes from this object's SpriteRenderer via IsVisibleFrom, so that
            // renderer must exist.
            if (gameObject.GetComponent<SpriteRenderer>().IsVisibleFrom(Camera.main) || !needsToBeInSightToSpawn)
            {
                RespawnOrb();
                requestedSpawn = false;
            }
        }
        // Set from outside this class; cleared here so each setting produces one launch.
        if (readyToSpawn)
        {
            orbBeh.SetOrbActive(true);
            readyToSpawn = false;
            ShootOutOrb();
        }
    }

    public void RandomiseSpecialIdle()
    {
        float random = Random.value;
        // Random.value lies in [0, 1], so with chanceOfSpecialIdle 0.5 about half of calls swap in
        // the special sprite; otherwise the current sprite is left as it is.
        if (random <= chanceOfSpecialIdle)
        {
            mockOrb.sprite = specialIdleOrb;
        }
    }

    public void RemoveSpecialIdle()
    {
        mockOrb.sprite = normalOrb;
    }

    private void RespawnOrb()
    {
        anim.SetBool("Dispense", true);
    }

    public void CancelRespawn()
    {
        // Jumps the dispense state to its end (normalised time 1) on any layer and clears every
        // pending flag, so no launch follows.
        anim.Play("OrbDispenserDispense", -1, 1f);
        anim.SetBool("Dispense", false);
        requestedSpawn = false;
        readyToSpawn = false;
        orb.GetComponent<PickableBeh>().Load();
    }

    public void PlayDispense()
    {
        AS.PlayOneShot(AudioMan.AM.dispenseOrb, AudioMan.AM.dispenseOrbVol);
    }

    public void PlayBeep()
    {
        AS.PlayOneShot(AudioMan.AM.dispenseOrbBeep, AudioMan.AM.dispenseOrbBeepVol);
    }

    private void ShootOutOrb()
    {
        orb.transform.position = spawnMarker.position;
        rb.isKinematic = false;
        rb.bodyType = RigidbodyType2D.Dynamic;
        orbBeh.SetOrbActive(true);
        // Velocities are zeroed before the launch so leftover spin does not carry over. The orb
        // then leaves along the marker's down direction at spawnForce, 20 units per second by
        // default.
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0;
        rb.velocity = -spawnMarker.up * spawnForce;
        anim.SetBool("Dispense", false);
    }

    private bool requestedSpawn;

    public void RequestRespawn()
    {
        requestedSpawn = true;
    }
}
