using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves players, pickables and missiles from this teleLoc to otherTele's teleLoc. Both ends share
/// per-object cooldowns, and for players and pickables they also share the trigger cooldown.
/// </summary>
public class TeleporterBeh : MonoBehaviour {

    //
    // PROPERTIES
    //

    //the teleporter that this one is paired with i.e. where do things go
    public TeleporterBeh otherTele;

    //can't use one of these
    public CircleCollider2D trigger;

    //or these either
    public PolygonCollider2D col;

    //where the stuff should spawn out, use the arrow pls
    public Transform teleLoc;

    //the particles spawn position (doesn't have to align with the teleporter's center or teleLoc for that matter
    public GameObject particleSpawnPos;

    //the particle system b
    public GameObject particles;

    //the light gameobjects on top of the teleporters
    public GameObject lights;

    //the colour of the light gameobjects
    public Color lightColor;

    //the particle effect that plays on teleportation
    public GameObject particle;

    //the multiplier applied to the object's exit velocity
    public float velMulti = 1;

    //defines how fast the object is forced to move through the teleported (so they don't move slowly out)
    public float minExitVel = 5;

    //defines the minimum speed at which the object is pulled into the teleporter
    public float minEntryVel = 5;

    //the amount of time to stop calculations while in between two objects moving through a teleporter, to stop infinite loops
    public float globalCooldown = 1;

    //per object cooldown for the object before same object interacts with the teleporter
    public float perObjCooldown = 1;

    //the local variable for the initialisation of the class
    private bool initialised = false;

    //Stored reference to player
    private GameObject player;

    //stored reference to the object being teleported
    private GameObject teleObj = null;

    //used during updates to ensure the event comes from the correct source
    private bool state = true;

    //used during the update to immediately stop the teleporting process if there's no one teleporting
    private bool teleported = true;

    //stored reference to the object's RigidBody2D
    private Rigidbody2D rb;

    //distance from the target position before the teleport should be confirmed.
    public float teleDis = 0.1f;

    //how fast does the object move through the air in the tele?
    public float rotationSpeed = 5;

    //stored reference to the sound emanating from this teleporter
    private AudioSource AS;

    //the sound that comes from the entrance tele (spawns object on "this")
    private AudioSource AS2;

    /// <summary>
    /// Linear rolloff gives full volume within soundRadius and silence at soundRadius *
    /// soundOuterRadiusMulti, so 4 and 5 give a range of 4 to 20 units.
    /// </summary>
    public float soundRadius = 4, soundOuterRadiusMulti = 5;

    public float playerTeleSoundMod = 0.5f;

    public float playerInputDisableTime = 1;

    //the dictionary referencing all teleporters and the time from their last teleport to the position
    private Dictionary<GameObject, float> cooldownTable = new Dictionary<GameObject, float>();

    //the speed at which the missile rotates to face the tele center (degrees per sec)
    public float missileRotateSpeed = 5;

    public AudioSource GetAS2
    {
        get { return AS2; }
    }

    public Dictionary<GameObject, float> CooldownTable
    {
        get
        {
            return cooldownTable;
        }

        set
        {
            cooldownTable = value;
        }
    }

    void Awake()
    {
        if (!initialised)
        {
            Initialise();
        }
    }

    /// <summary>
    /// Guarded so SetState can call it before Awake without adding a second pair of AudioSources.
    /// </summary>
    private void Initialise()
    {
        if (!initialised)
        {
            // An unpaired teleporter pairs with itself. After this otherTele is never null, and
            // objects exit from this teleporter's own teleLoc.
            if (otherTele == null)
            {
                otherTele = this;
            }

            //set up this teleporter's audio source
            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = true;
            AS.playOnAwake = false;
            // AudioMan.AM must already be set when this runs.
            AS.clip = AudioMan.AM.teleporterHum;
            AS.volume = AudioMan.AM.teleportHumVol;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;
            AS.Play();

            AS2 = gameObject.AddComponent<AudioSource>();
            AS2.loop = false;
            AS2.playOnAwake = false;
            AS2.spatialBlend = 1;
            AS2.rolloffMode = AudioRolloffMode.Linear;
            AS2.minDistance = soundRadius;
            AS2.maxDistance = soundRadius * soundOuterRadiusMulti;


            //other initialisation methods
            lights.GetComponent<SpriteRenderer>().color = lightColor;

            //get a reference to the player to see if need to pause input
            player = GameObject.FindGameObjectWithTag("Player");

            //set the gameObject to the ignoreRigidBody layer if it's true
            if (state)
            {
                gameObject.layer = LayerMask.NameToLayer("IgnoreRigidBody");
            }
            else
            {
                gameObject.layer = LayerMask.NameToLayer("Default");
            }

            initialised = true;
        }
    }

    /// <summary>
    /// Fires on every physics step while overlapping. The per-object cooldown is what stops a body
    /// being teleported again on each step.
    /// </summary>
    void OnTriggerStay2D(Collider2D col)
    {
        //get all movables that are entering the trigger
        if (col.tag == "Player" || col.tag == "Pickable")
        {
            if (col.tag == "Player")
            {
                if (PlayerBeh.PB.Dead)
                {
                    return;
                }
                
            }
            else if (col.tag == "Pickable" && col.GetComponent<PickableBeh>()!=null)
            {
                if (col.GetComponent<PickableBeh>().Dead)
                {
                    return;
                }
            }

            //if the cooldown returns true, then you should move this thing
            if (CheckCooldown(col.gameObject))
            {
                // Cancels any pull already running here, so only the newest object is moved by
                // this teleporter.
                StopAllCoroutines();
                // Disables both triggers for globalCooldown seconds, so nothing else can start a
                // teleport at either end meanwhile.
                StartCoroutine(StartGlobalCooldown());
                StartCooldown(col.gameObject);
                StartCoroutine(Teleport(col.gameObject));
            }

        }

        else if(col.tag=="Missile")
        {
            // Missiles use only the per-object cooldown, and the triggers stay enabled.
            if(CheckCooldown(col.gameObject))
            {
                StopAllCoroutines();
                StartCooldown(col.gameObject);
                StartCoroutine(TeleportMissile(col.gameObject));
            }
        }
    }

    private void PrintCooldownDictionary()
    {
        foreach (KeyValuePair<GameObject, float> kvp in cooldownTable)
        {
            Debug.Log(kvp.Key.name + ": " + (Time.time - kvp.Value));
        }
    }

    /// <summary>
    /// True for an object not seen before, or once more than perObjCooldown seconds have passed
    /// since its last teleport. Exactly equal still returns false.
    /// </summary>
    private bool CheckCooldown(GameObject target)
    {
        if (cooldownTable.ContainsKey(target))
        {
            if (Time.time - cooldownTable[target] > perObjCooldown)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            
            return true;
        }
    }

    /// <summary>
    /// Stamps both ends, so an object arriving at the partner is not sent straight back. With
    /// perObjCooldown 1 and a teleport at 10s, the partner ignores it until after 11s.
    /// </summary>
    private void StartCooldown(GameObject target)
    {
        if (cooldownTable.ContainsKey(target))
        {
            cooldownTable[target] = Time.time;
            otherTele.CooldownTable[target] = Time.time;
        }
        else
        {
            cooldownTable.Add(target, Time.time);
            otherTele.CooldownTable[target] = Time.time;
        }
        
    }

    IEnumerator Teleport(GameObject target)
    {
        teleObj = target;

        rb = target.GetComponent<Rigidbody2D>();

        // Read before zeroing, because the pull speed comes from the entry speed.
        Vector2 initialVel = rb.velocity;
        //kill their velocity completely in just a few updates
        rb.velocity = Vector2.zero;

        //gets the initial velocity and force it to also move through the portal at a particular speed
        //gets the magnitude of the velocity and keep it 
        float mag = initialVel.magnitude;
        // Floor on the entry speed: an object arriving at 2 with minEntryVel 5 is pulled at 5.
        if (mag < minEntryVel)
        {
            mag = minEntryVel;
        }

        if (target.tag == "Pickable")
        {
            target.GetComponent<PickableBeh>().CheckIfDroppedImmediately();
        }

        //if it's the player, disable input momentarily
        if (target.tag == "Player")
        {
            GameMan.GM.DisablePlayerInputForTime(playerInputDisableTime);
            
        }


        //take the object to the center of the teleporter
        while (Vector3.Distance(target.transform.position, teleLoc.position) > teleDis)
        {
            Vector2 dir = (teleLoc.position - target.transform.position).normalized;
            // Reassigned on every fixed step, so gravity and collisions cannot carry the body off
            // the line to teleLoc.
            rb.velocity = dir * mag;

            //if the pickable is being moved, kill the coroutine and break out
            if (target.GetComponent<PickableBeh>() != null)
            {
                PickableBeh pb = target.GetComponent<PickableBeh>();
                // Picking the object up mid-pull abandons the teleport. The restarted global
                // cooldown disables both triggers again.
                if (pb.BeingMoved)
                {
                    StartCoroutine(StartGlobalCooldown());
                    yield break;
                }
            }

            yield return new WaitForFixedUpdate();
        }

        // The position jump happens between the two particle spawns. rb keeps its pull velocity
        // until it is replaced at the end.
        GameObject entryParticle = Instantiate(particle, particleSpawnPos.transform.position, Quaternion.identity);
        entryParticle.transform.SetParent(particleSpawnPos.transform);

        //move the character instantaneously to the other teleporter's exit location
        target.transform.position = otherTele.teleLoc.position;

        GameObject exitParticle = Instantiate(particle, otherTele.particleSpawnPos.transform.position, Quaternion.identity);
        exitParticle.transform.SetParent(otherTele.particleSpawnPos.transform);

        if (target.GetComponent<PickableBeh>() != null)
        {
            PickableBeh pb = target.GetComponent<PickableBeh>();
            if (pb.BeingMoved)
            {
                //hold off on that teleport, subject to drop restrictions
                pb.CheckIfDroppedImmediately();
            }
        }

        AS2.PlayOneShot(AudioMan.AM.teleport, AudioMan.AM.teleportVol);
        otherTele.GetAS2.PlayOneShot(AudioMan.AM.teleport, AudioMan.AM.teleportVol);

        //then add a velocity that's at least min pass velocity but possibly more and in the direction that the arrow is point in
        if (mag > minExitVel)
        {
            // Exit speed is max(mag, minExitVel) * velMulti along the partner's local right. For
            // example, mag 3, minExitVel 5 and velMulti 2 give 10.
            rb.velocity = otherTele.transform.right * mag * velMulti;
        }
        else
        {
            rb.velocity = otherTele.transform.right * minExitVel * velMulti;
        }
    }

    IEnumerator TeleportMissile(GameObject target)
    {
        teleObj = target;

        MissileBeh mb = target.GetComponent<MissileBeh>();

        //take the object to the center of the teleporter
        while (Vector3.Distance(target.transform.position, teleLoc.position) > teleDis)
        {
            Vector3 dir = (teleLoc.position - target.transform.position).normalized;

            //missile rotation update
            Quaternion lookRot = Quaternion.AngleAxis(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg, Vector3.forward);

            // lookRot turns the missile's local right towards teleLoc. Slerp covers a fixed
            // fraction of the remaining angle each step, so turning slows as the missile lines up.
            target.transform.rotation = Quaternion.Slerp(target.transform.rotation, lookRot, Time.deltaTime * missileRotateSpeed);

            //missile movement update
            target.transform.position = Vector3.MoveTowards(target.transform.position, teleLoc.position, mb.missileSpeed);

            // One pass per fixed step, so mb.missileSpeed is a distance per fixed step.
            // MoveTowards never overshoots teleLoc.
            yield return new WaitForFixedUpdate();
        }

        GameObject entryParticle = Instantiate(particle, particleSpawnPos.transform.position, Quaternion.identity);
        entryParticle.transform.SetParent(particleSpawnPos.transform);

        //move the character instantaneously to the other teleporter's exit location
        target.transform.position = otherTele.teleLoc.position;

        //update the missile's rotation to face the way it exits
        mb.ResetRotation(otherTele.transform.rotation);

        GameObject exitParticle = Instantiate(particle, otherTele.particleSpawnPos.transform.position, Quaternion.identity);
        exitParticle.transform.SetParent(otherTele.particleSpawnPos.transform);

        AS2.PlayOneShot(AudioMan.AM.teleport, AudioMan.AM.teleportVol);
        otherTele.GetAS2.PlayOneShot(AudioMan.AM.teleport, AudioMan.AM.teleportVol);
    }

    //once a particular target teleports, set a cooldown on which object/collider can teleport in this area (so the bulk of the template can pass too)
    IEnumerator StartGlobalCooldown()
    {


        //disable the triggers
        trigger.enabled = false;
        otherTele.trigger.enabled = false;

        //wait for a short time
        yield return new WaitForSeconds(globalCooldown);

        //enable the triggers again
        trigger.enabled = true;
        otherTele.trigger.enabled = true;

        // Also stops any pull still running on this teleporter when the cooldown ends.
        StopAllCoroutines();
    }

    public void SetState(bool newState)
    {

        Initialise();

        StopAllCoroutines();
        // Stopping coroutines can leave a global cooldown unfinished, so this sets the partner's
        // trigger back to match its own state.
        otherTele.trigger.enabled = otherTele.state;

        state = newState;


        //enable or disable certain components based on the new state (state needs to check if it's active!)
        col.enabled = !state;

        // When off, the solid collider is active and the trigger is not. When on, only the trigger
        // is active.
        particles.SetActive(state);
        trigger.enabled = state;

        //set the teleporter's layer to the ignore rigid body layer - can't find an alternative for this stupid functionality
        if (state)
        {
            gameObject.layer = LayerMask.NameToLayer("IgnoreRigidBody");
        }
        else
        {
            gameObject.layer = LayerMask.NameToLayer("Default");
        }

        if (state)
        {
            AS.volume = AudioMan.AM.teleportHumVol;
            lights.SetActive(true);
        }
        else
        {
            lights.SetActive(false);
            AS.volume = 0;
        }

    }
}
