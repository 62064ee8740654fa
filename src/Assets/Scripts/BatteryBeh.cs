/*
 * Keeps a pickable battery's charge, its active state and its placement on a generator. Charging
 * swaps the sprite and plays a one-shot clip, and PlaceBattery and RemoveBattery pin the rigidbody
 * to a pose or free it. SetBatteryActive hides and freezes the battery, forces a drop and asks its
 * dispenser to respawn it. Public entry points run Initialise first if Awake has not. Save
 * snapshots the charge, active, placed and kinematic flags for Load to restore.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Rigidbody2D))]
public class BatteryBeh : MonoBehaviour 
{
    public bool log;
    public bool startCharged = true;

    public Sprite chargedSprite;
    public Sprite dischargedSprite;

    private bool placed = false;
    private Vector2 placedPos;

    private bool charged = true;

    private SpriteRenderer sr;
    private Rigidbody2D rb;
    private PickableBeh pickBeh;
    private BoxCollider2D col;

    /// <summary>
    /// Set only through SetDispenser. While it is null, deactivating the battery queues no respawn.
    /// </summary>
    private BatteryDispenseBeh dispenser;

    private bool state = true;

    private bool initialised = false;

    private AudioSource AS;
    public float soundRadius = 4;
    public float soundOuterRadiusMulti = 5;

    private bool saved = false;
    //saved
    private bool savedCharged;
    private bool savedState;
    private bool savedPlaced;
    private bool savedKinematic;


    public bool Charged {get {return charged;}}
    public bool State {get {return state;}}
    public BatteryDispenseBeh Dispenser {get {return dispenser;}}

    void Awake()
    {
        if (!initialised)
            Initialise();
    }

    public void Initialise()
    {
        if (!initialised)
        {
            // The audio source is created before SetCharged runs below, because SetCharged plays
            // on it. With startCharged true, the charge clip plays during initialisation.
            AS = gameObject.AddComponent <AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            initialised = true;

            sr = gameObject.GetComponent<SpriteRenderer>();
            rb = gameObject.GetComponent<Rigidbody2D>();
            pickBeh = gameObject.GetComponent<PickableBeh>();
            col = gameObject.GetComponent<BoxCollider2D>();

            SetCharged(startCharged);
        }
    }

    /// <summary>
    /// Snaps the body to the generator pose, keeping only the z Euler angle as the 2D rotation. It
    /// then makes the body kinematic with no gravity or motion so it stays put. The pickable's drop
    /// check runs first.
    /// </summary>
    public void PlaceBattery(Vector2 generatorPos, Quaternion generatorRot)
    {
        gameObject.GetComponent<PickableBeh>().CheckIfDropped();

        placedPos = generatorPos;
        rb.position = placedPos;
        rb.rotation = generatorRot.eulerAngles.z;

        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0;
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0;
        placed = true;
    }

    public void RemoveBattery()
    {
        rb.isKinematic = false;

        if (pickBeh.Dead || pickBeh.BeingMoved)
        {
            if (log)
            {
                Debug.Log("Remove Battery called");
            }
            rb.bodyType = RigidbodyType2D.Dynamic;
        }

        placed = false;
    }


    public void SetCharged(bool newCharged)
    {
        charged = newCharged;
        if (charged)
        {
            sr.sprite = chargedSprite;
            AS.PlayOneShot(AudioMan.AM.batteryCharge, AudioMan.AM.batteryChargeVol);
        }
        else
            sr.sprite = dischargedSprite;
    }

    /// <summary>
    /// A disabled battery is invisible, has no collider, is marked dead on its pickable and uses a
    /// Static body. An enabled one is Kinematic when placed or when setKinematic asks for it, and
    /// Dynamic otherwise.
    /// </summary>
    public void SetBatteryActive(bool newState, bool setKinematic)
    {
        if (!initialised)
            Initialise();

        state = newState;
        pickBeh.Dead = !state;
        sr.enabled = state;
        col.enabled = state;
        if (state)
        {
            if (placed || setKinematic)
                rb.bodyType = RigidbodyType2D.Kinematic;
            else
                rb.bodyType = RigidbodyType2D.Dynamic;
        }
        else
        {
            rb.bodyType = RigidbodyType2D.Static;
        }
        // Deactivation forces an immediate drop and, if a dispenser is set, queues a respawn
        // there.
        if (!state)
        {
            gameObject.GetComponent<PickableBeh>().CheckIfDroppedImmediately();
            if (dispenser != null)
                RequestRespawn();
        }
    }

    public void SetDispenser(BatteryDispenseBeh newDispenser)
    {
        dispenser = newDispenser;
    }

    public void RequestRespawn()
    {
        if (dispenser != null)
            dispenser.RequestRespawn();
    }

    public void Save()
    {
        if (!initialised)
            Initialise();

        savedPlaced = placed;
        savedCharged = charged;
        savedState = state;
        savedKinematic = rb.isKinematic;

        saved = true;
    }
    public void Load()
    {
        if (!initialised)
            Initialise();

        if (saved)
        {
            if (log)
            {
                Debug.Log("BatteryLoad");
            }
            // There are three cases. If the battery is active now, it is restored directly. If it
            // is inactive but was active when saved, the dispenser's pending respawn is cancelled
            // first. If it was inactive then and is inactive now, charge and state are left alone.
            if (state)
            {
                SetCharged(savedCharged);
                SetBatteryActive(savedState, savedKinematic);
            }
            else if (savedState)
            {
                if (dispenser != null)
                    dispenser.CancelRespawn();

                SetCharged(savedCharged);
                SetBatteryActive(savedState, savedKinematic);
            }
            

            // A placed battery is stopped and made kinematic now, and SetKinematicAtEOF sets
            // Kinematic again after each of the next three physics steps.
            if (savedPlaced) //if saved battery is placed
            {
                rb.velocity = Vector2.zero;
                rb.angularVelocity = 0;
                rb.bodyType = RigidbodyType2D.Kinematic;
                StartCoroutine(SetKinematicAtEOF());
            }
        }
        gameObject.GetComponent<PickableBeh>().Load();
    }

    IEnumerator SetKinematicAtEOF()
    {
        yield return new WaitForFixedUpdate();
        rb.bodyType = RigidbodyType2D.Kinematic;
        yield return new WaitForFixedUpdate();
        rb.bodyType = RigidbodyType2D.Kinematic;
        yield return new WaitForFixedUpdate();
        rb.bodyType = RigidbodyType2D.Kinematic;
    }
}
