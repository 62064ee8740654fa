/*
 * Docks and re-dispenses one battery. A deactivated battery calls RequestRespawn, which only sets
 * a flag. Update waits until this object's sprite is visible from the main camera, then
 * RespawnBattery marks the battery uncharged, pins it static at the dock, sets the animator's
 * Dispense bool and plays a clip. FinishesSpawningBattery clears the bool and reactivates the
 * battery as kinematic, while CancelRespawn aborts the sequence during a load.
 */
using UnityEngine;

public class BatteryDispenseBeh : MonoBehaviour 
{
    public bool startDocked;
    public bool flipBattery;

    public GameObject battery;
    public Transform batteryDockedTranform;
    public bool readyToSpawn = false;
    public SpriteRenderer mockBatteryRenderer;

    private Animator anim;
    private BatteryBeh batteryBeh;
    private bool initialised = false;
    private bool requestedSpawn = false;
    public bool RequestedSpawn { get { return requestedSpawn; } set { requestedSpawn = value; } }

    private AudioSource AS;
    public float soundRadius = 5;
    public float soundOuterRadiusMulti = 3;

    void Start()
    {
        if (!initialised)
        {
            Initialise();
        }
    }

    private void Initialise()
    {
        anim = gameObject.GetComponentInChildren<Animator>();

        // The battery is linked back to this dispenser here, so its respawn requests reach the
        // dispenser only after Start has run.
        if (battery != null)
        {
            batteryBeh = battery.GetComponent<BatteryBeh>();
            batteryBeh.SetDispenser(this);
        }
        else
            Debug.LogError("Batter dispenser " + gameObject.name + " has no assigned battery");

        if (flipBattery)
            mockBatteryRenderer.flipY = true;

        // A docked start moves the battery onto the dock and leaves its body Kinematic. Otherwise
        // the battery is unparented so it moves independently of the dispenser.
        if (startDocked)
        {
            SetToDockTransform();
            battery.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
            battery.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        }
        else
            battery.transform.SetParent(null);

        AS = gameObject.AddComponent <AudioSource>();
        AS.loop = false;
        AS.playOnAwake = false;
        AS.spatialBlend = 1;
        AS.rolloffMode = AudioRolloffMode.Linear;
        AS.minDistance = soundRadius;
        AS.maxDistance = soundRadius * soundOuterRadiusMulti;

        initialised = true;
    }

    void Update()
    {
        if(requestedSpawn && gameObject.GetComponent<SpriteRenderer>().IsVisibleFrom(Camera.main))
        {
            RespawnBattery();
            requestedSpawn = false;
        }

        // readyToSpawn is a public one-shot flag. When it is set, the battery's GameObject is
        // activated once and the flag is cleared.
        if(readyToSpawn)
        {
            battery.SetActive(true);
            readyToSpawn = false;
        }
    }

    private void RespawnBattery()
    {
        batteryBeh.SetCharged(false);
        SetToDockTransform();
        Rigidbody2D rb = battery.GetComponent<Rigidbody2D>();
        rb.isKinematic = true;
        rb.gravityScale = 1;
        rb.bodyType = RigidbodyType2D.Static;
        anim.SetBool("Dispense", true);
        AS.PlayOneShot(AudioMan.AM.dispenseBattery, AudioMan.AM.dispenseBatteryVol);
    }

    public void CancelRespawn()
    {
        // Jumps the Dispense state to its end (normalized time 1) before clearing the bool, then
        // clears both pending flags.
        anim.Play("Dispense", -1, 1);
        anim.SetBool("Dispense", false);
        requestedSpawn = false;
        readyToSpawn = false;
        battery.GetComponent<PickableBeh>().Load();
    }

    public void FinishesSpawningBattery()
    {
        anim.SetBool("Dispense", false);
        batteryBeh.SetBatteryActive(true, true);
    }

    public void SetToDockTransform()
    {
        Rigidbody2D rb = battery.GetComponent<Rigidbody2D>();
        rb.isKinematic = true;
        rb.bodyType = RigidbodyType2D.Static;
        battery.transform.position = batteryDockedTranform.position;
        battery.transform.rotation = batteryDockedTranform.rotation;
    }

    public void RequestRespawn()
    {
        requestedSpawn = true;
    }
}
