/*
 * Physics object the player can pick up and steer remotely. Pickup removes gravity and brings the
 * object to the front, MoveToTouch drives its velocity toward a target point while drawing a line
 * to the player, and Drop restores it. FixedUpdate caps speed and spin and records the last
 * velocity, which impact sounds and Bounce use. Touching the player triggers rate-limited drop
 * requests through InputBeh. Save and Load snapshot the rigidbody, but Load skips the restore when
 * an attached battery or orb is inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(LineRenderer))]
public class PickableBeh : MonoBehaviour
{
    public bool log;

    public bool startInZeroGrav;
    /// <summary>
    /// Set from outside through Dead; OrbBeh sets it while the orb is absent.
    /// </summary>
    private bool dead;

    public Material lineMat;
    public float lineOffsetThis;
    public float pickupTimeAdd;
    public LayerMask checkpointLayerMask;

    public float pitchMod;

    private GameObject player;

    private bool initialised;
    private bool beingMoved;
    private bool canBePickedUp = true;


    private Rigidbody2D rb;
    private Vector2 lastVel;
    public Vector2 LastVel
    {
        get
        {
            return lastVel;
        }
        set
        {
            lastVel = value;
        }
    }
    private float lastAngVel;
    public float LastAngVel
    {
        get
        {
            return lastAngVel;
        }
        set
        {
            lastAngVel = value;
        }
    }

    public bool BeingMoved
    {
        get
        {
            return beingMoved;
        }
    }

    public bool Dead
    {
        get
        {
            return dead;
        }
        set
        {
            dead = value;
        }
    }

    private bool inTractorBeam;

    public float moveForce = 10f;
    public float maxVel = 15f;
    public float maxAngVel = 5f;
    public float pickupVel = 8f;
    public float normalAngDrag = .2f;
    public float pickupAngDrag = 1.5f;
    public float disThreshold = .2f;
    public float stopThreshold = .05f;
    public int frontOrderInLayerValue = 5;
    public float bouncinessPenalty = .1f;
    public float dropCheckRate = .5f;

    private float lastDropCheck;

    private SpriteRenderer sr;
    private int startingOrderInLayer;

    public float lineWidth = .2f;
    public float lineOffsetPlayer = .75f;
    public float pickupCooldown = .1f;

    public float checkpointOverlapMoveVal = 2f;
    public float soundRadius = 4f;
    public float soundOuterRadiusMulti = 5f;
    public float hitImpactSoundMod = .1f;
    public float minImpactSoundMod = .1f;

    public float beingMovedHitSoundMod = .6f;

    public float impactHitCooldown = .4f;
    private float lastImpactHit;

    private Collider2D myCol;
    private Collider2D playerCol;
    private LineRenderer pickupLine;
    private AudioSource AS;

    private void Awake()
    {
        if (!initialised)
        {
            Initialise();
        }
    }

    private void Initialise()
    {
        if (!initialised)
        {
            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            AS.spatialBlend = 1f;
            AS.rolloffMode = AudioRolloffMode.Linear;
            // Offsets the default pitch, e.g. pitchMod 0.1 turns 1 into 1.1, so pickables can
            // sound different from each other.
            AS.pitch = AS.pitch + pitchMod;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            rb = gameObject.GetComponent<Rigidbody2D>();
            // An object tagged Player must exist when this initialises, since its collider is read
            // right away.
            player = GameObject.FindGameObjectWithTag("Player");
            myCol = gameObject.GetComponent<Collider2D>();
            playerCol = player.GetComponent<Collider2D>();
            sr = gameObject.GetComponent<SpriteRenderer>();
            startingOrderInLayer = sr.sortingOrder;

            pickupLine = gameObject.GetComponent<LineRenderer>();
            pickupLine.SetWidth(lineWidth, lineWidth);
            pickupLine.material = lineMat;
            pickupLine.enabled = false;
            pickupLine.sortingLayerName = sr.sortingLayerName;
            // The pickup line is drawn one sorting order behind the sprite so it appears to come
            // out from under it.
            pickupLine.sortingOrder = sr.sortingOrder - 1;

            if (startInZeroGrav)
            {
                rb.gravityScale = 0;
            }

            initialised = true;
        }
    }

    private void FixedUpdate()
    {
        // Caps linear speed at maxVel while keeping direction, and clamps angular velocity to plus
        // or minus maxAngVel, keeping its sign.
        if (rb.velocity.magnitude > maxVel)
        {
            rb.velocity = rb.velocity.normalized * maxVel;
        }
        if (Mathf.Abs(rb.angularVelocity) > maxAngVel)
        {
            rb.angularVelocity = Mathf.Sign(rb.angularVelocity) * maxAngVel;
        }

        // Recorded after clamping; since FixedUpdate runs before the physics step, collision
        // callbacks see the velocity from just before impact.
        lastVel = rb.velocity;
        lastAngVel = rb.angularVelocity;
    }

    private void Update()
    {
        // While the player is in contact, CheckIfDropped asks for a drop at most once per
        // dropCheckRate seconds.
        if (Physics2D.IsTouching(myCol, playerCol))
        {
            CheckIfDropped();
        }
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        if (col.collider.tag == "Player")
        {
            // The player is parented to this object so it rides along, and PlayerBeh is told to
            // make it non-kinematic.
            col.collider.transform.SetParent(transform);
            PlayerBeh.PB.SetPlayerKinematic(false);
        }
        // Impact volume scales with pre-impact speed: at speed 8 the factor is 0.8, and anything
        // under 0.1 (speed below 1 with the defaults) is silenced. While held, the factor is also
        // multiplied by 0.6.
        float hitMagnitude = lastVel.magnitude * hitImpactSoundMod;
        if (hitMagnitude < minImpactSoundMod)
        {
            hitMagnitude = 0;
        }
        float beingMovedMod;
        if (beingMoved)
        {
            beingMovedMod = beingMovedHitSoundMod;
        }
        else
        {
            beingMovedMod = 1;
        }
        // A hit within impactHitCooldown seconds of the last sounded hit is silent.
        if ((Time.time - lastImpactHit) >= impactHitCooldown)
        {
            if (gameObject.layer == LayerMask.NameToLayer("Indestructible"))
            {
                AS.PlayOneShot(AudioMan.AM.metalCrateImpact, (AudioMan.AM.metalCrateImpactVol) * hitMagnitude * beingMovedMod);
            }
            else
            {
                AS.PlayOneShot(AudioMan.AM.metalCrateImpact, (AudioMan.AM.metalCrateImpactVol) * hitMagnitude * beingMovedMod);
            }
            lastImpactHit = Time.time;
        }
    }

    private void OnCollisionExit2D(Collision2D col)
    {
        if (col.collider.tag == "Player")
        {
            col.collider.transform.SetParent(null);
        }
    }

    /// <summary>
    /// Enters the held state: zero gravity so MoveToTouch alone controls it, more angular drag to
    /// damp spin, and a front sorting order, with the previous order kept for Drop.
    /// </summary>
    public void Pickup()
    {
        rb.isKinematic = false;
        rb.bodyType = RigidbodyType2D.Dynamic;
        beingMoved = true;
        rb.gravityScale = 0;
        rb.angularDrag = pickupAngDrag;
        gameObject.GetComponent<PickableSpriteSwitchBeh>().SetSelected(true);
        // Restarts the drop-check timer so a request cannot fire right after pickup.
        lastDropCheck = Time.time;
        startingOrderInLayer = sr.sortingOrder;
        sr.sortingOrder = frontOrderInLayerValue;
    }

    public void Drop()
    {
        beingMoved = false;
        // Inside a tractor beam gravity is left as it is so the beam keeps control.
        if (!inTractorBeam)
        {
            rb.gravityScale = 1;
        }
        rb.angularDrag = normalAngDrag;
        gameObject.GetComponent<PickableSpriteSwitchBeh>().SetSelected(false);
        pickupLine.enabled = false;
        sr.sortingOrder = startingOrderInLayer;
    }

    /// <summary>
    /// Does nothing unless held. Beyond disThreshold the speed is moveForce. Between stopThreshold
    /// and disThreshold it shrinks linearly, e.g. distance 0.1 with the defaults gives 0.1 / 0.2 *
    /// 10 = 5. Closer than stopThreshold it stops. Velocity changes only when the target differs
    /// from the current position.
    /// </summary>
    public void MoveToTouch(Vector3 pos)
    {
        if (beingMoved)
        {
            PlayerAnimationBeh.PAM.InteruptYawn();
            PlayerAnimationBeh.PAM.MovingPickable((gameObject.transform.position - player.transform.position).normalized);
            if (pos != transform.position)
            {
                float distance = Vector3.Distance(pos, transform.position);
                Vector3 dir = (pos - transform.position).normalized;
                if (distance > disThreshold)
                {
                    rb.velocity = (Vector2)dir * moveForce;
                }
                else if (distance > stopThreshold)
                {
                    rb.velocity = ((distance / disThreshold) * dir) * moveForce;
                }
                else
                {
                    rb.velocity = Vector2.zero;
                }
            }
            // The line ends are pulled inward along the connecting direction, by lineOffsetThis at
            // this end and by lineOffsetPlayer at the player's.
            Vector3 linedir = (player.transform.position - transform.position).normalized;
            pickupLine.SetPosition(0, transform.position + linedir * lineOffsetThis);
            pickupLine.SetPosition(1, player.transform.position + -linedir * lineOffsetPlayer);
            pickupLine.enabled = true;
        }
    }

    public void CheckIfDropped()
    {
        // At most one drop request per dropCheckRate seconds, timed from Pickup or from the
        // previous request.
        if (beingMoved && ((Time.time - lastDropCheck) > dropCheckRate))
        {
            lastDropCheck = Time.time;
            InputBeh.IB.DropPickable();
        }
    }

    /// <summary>
    /// Unthrottled variant for forced drops, such as an orb being deactivated. It also blocks a new
    /// pickup for pickupCooldown seconds via StartPickupCooldown, which CanBePickedUp reports.
    /// </summary>
    public void CheckIfDroppedImmediately()
    {
        if (beingMoved)
        {
            InputBeh.IB.DropPickable();
            StartCoroutine(StartPickupCooldown());
        }
    }

    private IEnumerator StartPickupCooldown()
    {
        canBePickedUp = false;
        yield return new WaitForSeconds(pickupCooldown);
        canBePickedUp = true;
    }

    public bool CanBePickedUp
    {
        get
        {
            return canBePickedUp;
        }
    }

    /// <summary>
    /// Adds the pre-impact velocity reflected about the normal, scaled by bounciness minus
    /// bouncinessPenalty: falling at (0, -5) onto an upward normal with bounciness 0.8 adds (0,
    /// 3.5).
    /// </summary>
    public void Bounce(Vector2 normal, float bounciness)
    {
        Vector2 reflect = Vector2.Reflect(lastVel, normal);
        rb.velocity += reflect * (bounciness - bouncinessPenalty);
    }

    /// <summary>
    /// Only the flag is stored; Drop and Save read it to leave gravity under beam control.
    /// </summary>
    public void SetTractorBeam(bool inBeam, GameObject tb)
    {
        inTractorBeam = inBeam;
    }

    public void ResetGravity()
    {
        rb.gravityScale = 1;
    }

    public float GetGravityScale()
    {
        return rb.gravityScale;
    }

    private bool saved;
    private Vector2 savedPos;
    private float savedRot;
    private Vector2 savedVelocity;
    private float savedAngVelocity;
    private float savedGravScale;
    private bool savedKinematic;

    public void Save()
    {
        if (!initialised)
        {
            Initialise();
        }
        savedPos = rb.position;
        savedRot = rb.rotation;
        savedVelocity = rb.velocity;
        savedAngVelocity = rb.angularVelocity;
        // A held object has zero gravity only because of Pickup, so outside a beam the snapshot
        // stores 1; Load drops the object and then applies this value.
        savedGravScale = beingMoved && !inTractorBeam ? 1 : rb.gravityScale;
        savedKinematic = rb.isKinematic;
        saved = true;
    }

    public void Load()
    {
        if (!initialised)
        {
            Initialise();
        }
        bool batteryState = true;
        // An inactive battery or orb keeps its current body state, so loading does not put an
        // absent object back in the world.
        if (gameObject.GetComponent<BatteryBeh>() != null && !gameObject.GetComponent<BatteryBeh>().State)
        {
            batteryState = false;
        }
        if (gameObject.GetComponent<OrbBeh>() != null && !gameObject.GetComponent<OrbBeh>().State)
        {
            batteryState = false;
        }
        if (log)
        {
            Debug.Log("PickableLoad");
        }
        if (saved && batteryState)
        {
            rb.position = savedPos;
            rb.rotation = savedRot;
            rb.velocity = savedVelocity;
            rb.angularVelocity = savedAngVelocity;
            if (savedKinematic)
            {
                rb.bodyType = RigidbodyType2D.Kinematic;
            }
            else
            {
                rb.bodyType = RigidbodyType2D.Dynamic;
            }
            // Drop clears any held state before the saved gravity is applied, since Drop itself
            // resets gravity to 1 outside a beam.
            Drop();
            rb.gravityScale = savedGravScale;
        }

        // Runs even without a saved snapshot: if the object overlaps a checkpoint layer after
        // loading, it is shifted along x by checkpointOverlapMoveVal, 2 units by default.
        if (Physics2D.IsTouchingLayers(gameObject.GetComponent<Collider2D>(), checkpointLayerMask))
        {
            Vector3 pos = transform.position;
            transform.position = new Vector3(pos.x + checkpointOverlapMoveVal, pos.y, pos.z);
        }
    }


}
