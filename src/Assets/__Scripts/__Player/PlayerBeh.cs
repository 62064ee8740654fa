/*
 * Drives the player ball. Fling turns an aim vector into a velocity change and an energy cost.
 * Each fixed step, FixedUpdate stores the velocity, caps it, decides whether the player counts as
 * landed and picks its mass. A coroutine refills energy: to full while landed, otherwise at a rate
 * scaled by regenMulti. The tractor-beam, zero-gravity and liquid setters change the gravity
 * scale, speed cap and regenMulti that these loops read. Initialise fetches the components every
 * other member uses, so it must run first; Awake calls it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputBeh))]
public class PlayerBeh : MonoBehaviour
{
    /// <summary>
    /// Only the first instance to initialise sets it; later instances leave it unchanged.
    /// </summary>
    public static PlayerBeh PB;

    public bool camTrackPlayerOnDeath;

    public float isLandedSizeScale = 0.9f;
    public float isLandedRadius = 1.3f;
    public float isLandedDis = 0.05f;

    public int fakeIsLandedFrames = 5;

    public LayerMask isLandedLayerMask;

    public float normalMass = 1;
    public float holdingObjectMass = 500;

    public float flingSpeed;
    public float minFlingMag = 4;
    public float lowEnergyMinFlingMag = 7.5f;

    //for magnetic fling correction

    public float   flingDirCorrection = 1.5f;
    public float   flingCorrectionThreshold = 0.2f;
    public float   flingMinMagCorrectionThreshold = 0.5f;
    public float dirFlingModBaseMod = 1;
    public float dirFlingModMinCap = 1;
    public float dirFlingModMaxCap = 1.75f;

    public float bounceCooldown = 0.2f;
    public float minBounceVel = 2;

    public float magneticFlingMulti = 2;
    public float magneticCorrectionRange = 0.5f;
    public float negMagneticCorrectionRange = -0.5f;
    public float magneticCorrectionIncr = 0.1f;

    public float yCamOffset = 2f;

    public float maxEnergy = 100;
    public float energyRegenRate = 10;
    public float fastEnergyRegenRate = 100;
    public float zeroGravMaxVelCap = 10;
    public float zeroGravRegenMulti = 3;
    public float tractorBeamRegenMulti = 2;
    public float liquidRenMulti = 3;
    public float energyScaler = 1;
    public float heightEnergyModifier = 1;

    public GameObject particleParent;
    public GameObject particleThrust;
    public GameObject playerVisuals;
    public LayerMask buttonOverlapMask;

    public PhysicsMaterial2D physMat;

    public float flingVelMulti = 0.5f;
    bool shouldRegen = true;
    bool isRespawning;

    public float maxVelocityCap = 20;

    /// <summary>
    /// While true, Update forces the rotation back to identity every frame.
    /// </summary>
    bool lockRot = true;
    
    public float sleepVel = 0.01f;
    public float sleepVelZeroG = 0.005f; //since thrust would make player sleep if too low


    //so that lower gravity fling is hard to do, since it will be too easy to get high fling mags
    public float minFlingMagForTractorForceDelay = 3;

    public float thrustTrackRate = 2f;

    //when a slimed enemy hits the player and it should bleed
    public GameObject slimeBlood;

    bool slimeBloodActive = false;

    //how far from centre it should start
    public float slimeBloodDis = 0.5f;
    //how long before fading starts
    public float slimeBloodTime = 1;
    public float slimeBloodFadeTime = 1;

    public Color slimeBloodTransparent;

    Color slimeBloodStartingColor;
    SpriteRenderer slimeBloodRen;
    IEnumerator slimeBloodCo;

    //hit particle
    public float minHitEffectVel = 3;

    public float regenMulti = 1f;

    //for difficulties
    public float hitImpactSoundMod = 0.1f;
    public float minImpactSoundMod = 0.1f;
    public float flingSoundMod = 0.1f;
    public float hitParticleCoef = 0.05f;

    //for lowering cost if player is firing back and forth, so that they can't just
    //spam a back and forth
    //if too low, then shooting your way out of a predicament is not viable
    //if too high, then exploiting is just fine

    public float flingEnergyAltTime = 1;
    public float flingEnergyAltDis = 5;
    public float minEnergyAltMulti = 0.2f;

    public float minEnergyFracForAlt = 0.2f;


    Camera cam;
    Rigidbody2D rb;
    AudioSource AS;
    AudioSource coreAS;

    CircleCollider2D col;
    PlayerPhysicsMaterialModifier physMatMod;

    //particle system of the thrust
    ParticleSystem ps;

    float pullDis;
    Vector2 reflectVec;
    Vector2 lastVel;

    bool playerInLiquid;

    //out of 100
    float curEnergy;

    bool isRegen;
    bool isLanded;
    bool fakeIsLanded;
    int fakeIsLandedCount;

    float lastBounce;
    float lastUnadjustedFling;

    float initialMaxVelCap;

    float lastLandedY;

    Vector2 lastFling;

    Vector3 lastUnadjustedPos;

    int sleepCount;

    bool holdingObject;
    bool inTractorBeam;

    //to give force when the fling is done
    GameObject curBeam;

    bool initialised;
    bool dead;

    float physMatStartingFriction;

    #region Getters and Setters
    public GameObject PlayerVisuals
    {
        get
        {
            return playerVisuals;
        }
    }

    public Vector2 LastVel
    {
        get
        {
            return lastVel;
        }
    }

    public float CurEnergy
    {
        get
        {
            return curEnergy;
        }

        set
        {
            curEnergy = value;
        }
    }

    public float LastLandedY
    {
        get
        {
            return lastLandedY;
        }
    }

    public bool IsRespawning
    {
        get
        {
            return isRespawning;
        }

        set
        {
            isRespawning = value;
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

    public float RegenMulti
    {
        get
        {
            return regenMulti;
        }

        set
        {
            regenMulti = value;
        }
    }

    public Rigidbody2D Rb
    {
        get
        {
            return rb;
        }
    }

    public bool LockRot
    {
        get
        {
            return lockRot;
        }

        set
        {
            lockRot = value;
        }
    }

    public int FakeIsLandedCount
    {
        get
        {
            return fakeIsLandedCount;
        }

        set
        {
            fakeIsLandedCount = value;
        }
    }

    public bool FakeIsLanded
    {
        get
        {
            return fakeIsLanded;
        }

        set
        {
            fakeIsLanded = value;
        }
    }

    public bool HoldingObject
    {
        get
        {
            return holdingObject;
        }

        set
        {
            holdingObject = value;
        }
    }

    public bool InTractorBeam
    {
        get
        {
            return inTractorBeam;
        }
    }

    public GameObject CurBeam
    {
        get
        {
            return curBeam;
        }
    }
    #endregion
    void Awake()
    {
        Initialise();
    }
    /// <summary>
    /// The initialised guard lets other code call this before Awake; the later Awake call then does
    /// nothing. Without the guard, a second AudioSource would be added and the regen coroutine
    /// would start twice.
    /// </summary>
    public void Initialise()
    {
        if (!initialised)
        {
            if (PB == null)
            {
                PB = this;
            }

            ps = particleThrust.GetComponent<ParticleSystem>();

            AS = gameObject.AddComponent<AudioSource>();

            cam = Camera.main;
            // Snaps the camera over the player, raised by yCamOffset, keeping the camera's own z.
            cam.transform.position = new Vector3(transform.position.x, transform.position.y + yCamOffset, cam.transform.position.z);
            rb = gameObject.GetComponent<Rigidbody2D>();
            col = gameObject.GetComponent<CircleCollider2D>();
            physMatStartingFriction = physMat.friction;

            // The inspector value of normalMass is replaced by the Rigidbody2D's mass. FixedUpdate
            // restores this mass whenever the player is neither in liquid nor holding an object.
            normalMass = rb.mass;

            sleepCount = 0;

            // Saved so that ResetMaxVelCap can restore the cap after a zero-gravity zone lowers
            // it.
            initialMaxVelCap = maxVelocityCap;

            curEnergy = maxEnergy;

            RequestEnergyBarUpdate();

            lastUnadjustedPos = transform.transform.position;

            StartCoroutine(RegenEnergy());

            slimeBloodActive = false;
            slimeBloodRen = slimeBlood.GetComponent<SpriteRenderer>();
            slimeBloodStartingColor = slimeBloodRen.color;
            slimeBloodRen.enabled = false;

            initialised = true;
        }
    }

    void FixedUpdate()
    {              
        // Stores the velocity at the start of the fixed step, before CapVelocity runs. Bounce, the
        // impact sound, the hit particle and CheckIsLanded all read this stored value rather than
        // the live velocity.
        lastVel = rb.velocity;

        CapVelocity(maxVelocityCap);

        CheckIsLanded();

        // Liquid and holding share the heavy mass, so forces accelerate the player less in either
        // case. Fling sets velocity directly, so its effect does not depend on mass.
        if (playerInLiquid || holdingObject)
        {
            rb.mass = holdingObjectMass;
        }
        else
        {
            rb.mass = normalMass;
        }
    }

    void Update()
    {
        if (lockRot)
        {
            //stop player rotation
            transform.rotation = Quaternion.identity;
        }
        UpdateParticleThrust();
    }
    void LateUpdate()
    {
        // While dead, the camera stops following unless camTrackPlayerOnDeath is set. Even then,
        // it follows only while PlayerAnimationBeh.PAM.CamTrackPlayer allows it.
        if (!dead || camTrackPlayerOnDeath)
        {
            if (PlayerAnimationBeh.PAM.CamTrackPlayer)
            {
                ResetCamera();
            }
        }

        RequestEnergyBarUpdate();
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // Hits on magnetic and booster blocks skip the hit particle. The thrust stop and impact
        // sound still run for every collision.
        if (col.collider.tag != "MagneticBlock" && col.collider.tag != "BoosterBlock")
        {
            //check vel should be 'after' the bounce on scrub blocks
            if (lastVel.magnitude > minHitEffectVel)
            {
                PlayHitParticle(col.contacts[0].point);
            }
        }

        StopParticleThrust();

        // With the default values, a pre-impact speed of 20 gives a factor of 2. Speeds below 1
        // fall under minImpactSoundMod, so the factor becomes 0 and the sound is silent.
        float impactMag = lastVel.magnitude * hitImpactSoundMod;

        if (impactMag < minImpactSoundMod )
        {
            impactMag = 0;
        }

        AS.PlayOneShot(AudioMan.AM.metalImpact, AudioMan.AM.metalImpactVol * impactMag);

    }

    public void ResetCamera()
    {
        Vector3 newCamPos = new Vector3(transform.position.x, transform.position.y + yCamOffset, cam.transform.position.z);

        cam.transform.position = newCamPos;
    }

    /// <summary>
    /// Returns the position ResetCamera would move the camera to, without moving it.
    /// </summary>
    public Vector3 GetCamPosition()
    {
        return new Vector3(transform.position.x, transform.position.y + yCamOffset, cam.transform.position.z);
    }

    void PlayHitParticle(Vector2 pos)
    {
        GameObject newObj = Instantiate(ParticleMan.PM.hit, pos, ParticleMan.PM.hit.transform.rotation);

        ParticleSystem newPS = newObj.GetComponent<ParticleSystem>();
        newPS.Stop();

        // Particle size grows with impact speed: with the default coefficient, a speed of 10 ×
        // 0.05 gives a size of 0.5.
        newPS.startSize = lastVel.magnitude * hitParticleCoef;

        newPS.Play();
    }

    /// <summary>
    /// The steps run in a fixed order. First the vector is shaped: direction boost, minimum length,
    /// then pull toward gravDir. Next the energy cost is discounted. Then the player is detached,
    /// the velocity applied and buttons notified. Energy is charged and landed cleared last, so the
    /// regen coroutine does not see a landed player before the next fixed step.
    /// </summary>
    public void Fling(Vector2 fireVec, float energyCost)
    {
        Vector2 flingVec = fireVec * flingSpeed;

        fakeIsLanded = false;
        fakeIsLandedCount = 0;

        // Under normal gravity, downward flings are boosted. With the default bounds, straight
        // down gives a dot of 1, so 1 + 1 = 2, clamped to 1.75. Sideways gives 1. Straight up
        // gives 0, which is clamped up to 1.
        if (rb.gravityScale == 1)
        {
            float dot = Vector2.Dot(Vector2.down, flingVec.normalized);

            float dirFlingMod = Mathf.Clamp(dot + dirFlingModBaseMod, dirFlingModMinCap, dirFlingModMaxCap);

            flingVec *= dirFlingMod;
        }

        //set min fling speed here
        if (flingVec.magnitude < minFlingMag)
        {
            // A zero fireVec stays zero, because its normalized vector is zero. While energyScaler
            // is 1, the energy test cannot pass, since ClampEnergy keeps curEnergy at or below
            // maxEnergy. So outside a tractor beam, short flings are raised to
            // lowEnergyMinFlingMag.
            if (curEnergy > maxEnergy * energyScaler || inTractorBeam)
            {
                flingVec = flingVec.normalized * minFlingMag;
            }
            else
            {
                flingVec = flingVec.normalized * lowEnergyMinFlingMag;
            }
        }

        // gravDir is the direction the correction pulls toward. It is world up under normal
        // gravity, or the parent magnetic block's right axis when the player is attached to one in
        // zero gravity.
        if (rb.gravityScale == 1 || transform.GetComponentInParent<MagneticBlockBeh>() != null)
        {
            Vector2 gravDir = Vector2.up;

            if (transform.GetComponentInParent<MagneticBlockBeh>() != null && rb.gravityScale == 0)
            {
                gravDir = transform.parent.right;

                flingVec *= magneticFlingMulti;

                //additional mods to get magnetic slingshot pathing correct

                float initMag = flingVec.magnitude;

                // While the direction is within about 60° to 120° of gravDir (dot between -0.5 and
                // 0.5), it is stepped toward gravDir by magneticCorrectionIncr each pass. The next
                // line then restores the original length.
                while (Vector2.Dot(flingVec.normalized, gravDir) > negMagneticCorrectionRange && Vector2.Dot(flingVec.normalized, gravDir) < magneticCorrectionRange)
                {
                    flingVec = Vector2.MoveTowards(flingVec, gravDir * initMag, magneticCorrectionIncr);
                }

                flingVec = flingVec.normalized * initMag;
            }
            else if (flingVec.magnitude >= flingMinMagCorrectionThreshold) //magnetic fling correction to make sure it goes to the root
            {
                // The MoveTowards step limit is the angle in degrees times flingDirCorrection,
                // which usually snaps the vector fully onto gravDir. For example, a 30° fling of
                // length 10 sits about 5.2 units from its target but may move 45.
                float flingVecMagneticAngle = flingDirCorrection * Vector2.Angle(flingVec.normalized, gravDir);

                // Only flings within about 78° of gravDir (dot of at least
                // flingCorrectionThreshold, 0.2) are corrected.
                if (Vector2.Dot(flingVec.normalized, gravDir) >= flingCorrectionThreshold)
                {
                    flingVec = Vector2.MoveTowards(flingVec, gravDir * flingVec.magnitude, flingVecMagneticAngle);
                }
            }
        }

        // Costs above minEnergyFracForAlt of max energy are discounted when fired soon after, and
        // close to, the last baseline fling. With defaults, a fling 0.5 s later and 2.5 units away
        // gives 0.5 × 0.5 = 0.25, plus 0.2, so it pays 0.45 of the cost. Once flingEnergyAltTime
        // has passed, the full cost applies and this fling becomes the new baseline.
        if (energyCost / maxEnergy > minEnergyFracForAlt)
        {
            float multi = 1;

            float deltaTime = Mathf.Clamp(Time.time - lastUnadjustedFling, 0, flingEnergyAltTime);
            deltaTime /= flingEnergyAltTime;

            if (deltaTime < 1)
            {
                float deltaDis = Mathf.Clamp(Vector3.Distance(transform.position, lastUnadjustedPos), 0, flingEnergyAltDis);

                deltaDis /= flingEnergyAltDis;

                multi = deltaTime * deltaDis;
            }
            else
            {
                lastUnadjustedFling = Time.time;
                lastUnadjustedPos = transform.position;
            }

            multi = Mathf.Clamp(multi + minEnergyAltMulti, 0, 1);

            energyCost *= multi;
        }

        // Detaching from any parent, such as a magnetic block, and making the body dynamic lets
        // the new velocity take effect.
        rb.isKinematic = false;
        transform.SetParent(null);

        PlayerAnimationBeh.PAM.CheckFlingAnim(flingVec);

        float mag = flingVec.magnitude;

        // The old velocity is divided by the fling's length before the fling is added. A length-8
        // fling keeps one eighth of the old motion; flings of length 1 or less keep all of it.
        if (mag > 1)
        {
            rb.velocity *= 1f / mag;
        }

        rb.velocity += flingVec;        

        // Every button overlapping the player's collider receives the fling vector and decides
        // from it whether it is pressed.
        Collider2D[] buttonCol = Physics2D.OverlapCircleAll(transform.position, col.radius, buttonOverlapMask);

        for (int i = 0; i < buttonCol.Length; i++)
        {

            if (buttonCol[i].gameObject.tag == "Button")
            {
                buttonCol[i].gameObject.GetComponent<ButtonBeh>().CheckButtonPress(flingVec);
            }
            else if (buttonCol[i].gameObject.tag == "TimerButton")
            {
                buttonCol[i].gameObject.GetComponent<ButtonToggleBeh>().CheckButtonPress(flingVec);
            }
        }

		PlayerAnimationBeh.PAM.InteruptYawn ();

        // Volume scales with the final fling length.
        AS.PlayOneShot(AudioMan.AM.playerFling, AudioMan.AM.playerFlingVol * mag * flingSoundMod);

        PlayParticleThrust(-flingVec);

        // The beam's force delay is decided by the raw aim length, not the scaled flingVec.
        if (inTractorBeam && curBeam != null && fireVec.magnitude >= minFlingMagForTractorForceDelay)
        {
            curBeam.GetComponent<TractorBeamBeh>().StartForceDelay();
        }

        // Every fling restores the shared material's friction to its starting value.
        physMat.friction = physMatStartingFriction;

        ReduceEnergy(energyCost);

        SetIsLanded(false);

    }

    /// <summary>
    /// Recomputed from scratch each fixed step. A fake landing set elsewhere wins outright.
    /// Otherwise the player counts as landed only when both the current and the stored speeds are
    /// below sleepVel. Under gravity, a player already landed stays landed; one not yet landed
    /// needs a short downward circle cast to hit isLandedLayerMask. In zero gravity, both speeds
    /// must also be under the smaller sleepVelZeroG.
    /// </summary>
    void CheckIsLanded()
    {
        //Looking for cases where the player needs to fling
        //change the 'small' to a bigger one so that it won't shut off while the player is on slighlty uneven surfaces, and ended up floating
        //player can still 'flurry' by aiming the fling a bit below the actual surface, to keep the gravity running so that it comes to a smooth stop
        bool isLandedLast = isLanded;
        SetIsLanded(false);
        
        if (fakeIsLanded)
        {
            SetIsLanded(true);
            return;
        }

        float vel = rb.velocity.magnitude;
        float lastVel = this.lastVel.magnitude;

        //gravity and velocity checks
        if (vel < sleepVel && lastVel < sleepVel)
        {
            if (rb.gravityScale == 1)
            {
                if (!isLandedLast)
                {
                    //checking for a surface below for when v slow and just went off the surface
                    //extends the gravity a bit so that angled surfaces can land the player without
                    //them bouncing back up
                    if (Physics2D.CircleCast(transform.position, isLandedRadius, Vector2.down, isLandedDis, isLandedLayerMask))
                    {
                        SetIsLanded(true);
                    }

                }
                else
                {
                    SetIsLanded(true);
                }
            }
            else
            {
                //weird changes ---- lower velocities since thrust is causing it to constantly sleep
                if (vel < sleepVelZeroG && lastVel < sleepVelZeroG)
                {
                    SetIsLanded(true);
                }
            }
        }

    }

    /// <summary>
    /// Each true call records the current height, so lastLandedY tracks the most recent landed
    /// step.
    /// </summary>
    public void SetIsLanded(bool state)
    {
        isLanded = state;

        if (state)
        {
            lastLandedY = transform.position.y;
        }
    }

    /// <summary>
    /// Plays feedback only; it changes no energy.
    /// </summary>
    public void NotEnoughEnergy()
    {
        AS.PlayOneShot(AudioMan.AM.notEnoughEnergy, AudioMan.AM.notEnoughEnergyVol);
        HUDMan.HM.NotEnoughEnergy();
    }

    /// <summary>
    /// Calls within bounceCooldown of the last accepted bounce are ignored. A slow impact is raised
    /// to minBounceVel before reflecting, but the result is capped at the original speed. For
    /// example, lastVel (0,-1) becomes (0,-2), reflects off an upward normal to (0,2), and after
    /// that times bounciness is added the speed is cut back to 1.
    /// </summary>
    public void Bounce(Vector2 normal, float bounciness)
    {
        if (Time.time - lastBounce > bounceCooldown)
        {

            Vector2 targetVel = lastVel;
            Vector2 resultingVel;

            //arbitrary min speed bounce to resolve seek'n'destroy issue
            float initialMag = lastVel.magnitude;

            if (initialMag < minBounceVel)
            {
                targetVel = lastVel.normalized * minBounceVel;
            }

            resultingVel = Vector2.Reflect(targetVel, normal);

            rb.velocity += resultingVel * bounciness;

            //cap off at lastVel to prevent freakouts
            if (rb.velocity.magnitude > initialMag)
            {
                rb.velocity = rb.velocity.normalized * initialMag;
            }

            lastBounce = Time.time;
        }
    }

    //fuel stuff

    IEnumerator RegenEnergy()
    {
        // Runs once per frame for the player's lifetime. A landed player is refilled to full at
        // once. Otherwise energy grows by energyRegenRate × regenMulti per second: with defaults,
        // 10 × 2 = 20 per second in a tractor beam.
        while (true)
        {
            if (curEnergy <= maxEnergy)
            {
                if (isLanded)
                {
                    SetEnergy(maxEnergy);
                }
                else
                {
                    AddEnergy(energyRegenRate * regenMulti * Time.deltaTime);
                }

                
            }
            yield return null;
        }
    }

    public void AddEnergy(float energyBonus)
    {
        curEnergy += energyBonus;
        ClampEnergy();
    }

    public void ReduceEnergy(float energyPenalty)
    {
        curEnergy -= energyPenalty;
        ClampEnergy();
    }

    public void SetEnergy(float newEnergy)
    {
        curEnergy = newEnergy;
        ClampEnergy();
    }

    /// <summary>
    /// Every energy change passes through here, keeping curEnergy between 0 and maxEnergy, so
    /// oversized costs stop at zero.
    /// </summary>
    void ClampEnergy()
    {
        curEnergy = Mathf.Clamp(curEnergy, 0, maxEnergy);
    }


    void RequestEnergyBarUpdate()
    {
        if (HUDMan.HM != null)
        {
            HUDMan.HM.UpdateEnergyBar(curEnergy);
        }
    }

    /// <summary>
    /// Each zone setter overwrites regenMulti and sets it back to 1 on exit. With overlapping
    /// zones, the last call decides the multiplier.
    /// </summary>
    public void SetTractorBeam(bool inBeam,GameObject tb)
    {
        inTractorBeam = inBeam;

        if (inBeam)
        {
            regenMulti = tractorBeamRegenMulti;
            curBeam = tb;
        }
        else
        {
            regenMulti = 1;
            curBeam = null;
        }
    }

    /// <summary>
    /// Zero gravity also swaps in its own speed cap. Leaving restores gravity scale 1 and the cap
    /// saved in Initialise.
    /// </summary>
    public void SetZeroGravZone(bool inZeroGravZone)
    {
        if (inZeroGravZone)
        {
            SetGravityScale(0);
            SetMaxVelCap(zeroGravMaxVelCap);
            regenMulti = zeroGravRegenMulti;
        }
        else
        {
            SetGravityScale(1);
            ResetMaxVelCap();
            regenMulti = 1;
        }
    }

    public void SetLiquid(bool inLiquid)
    {
        if (inLiquid)
        {
            regenMulti = liquidRenMulti;
            playerInLiquid = true;
        }
        else
        {
            regenMulti = 1;
            playerInLiquid = false;
        }
    }

    void StopParticleThrust()
    {
        ps.Stop();
    }

    /// <summary>
    /// Plume size and lifetime grow with fling length up to 10: a length of 5 gives size 0.5 and
    /// lifetime about 0.17. This runs after the fling velocity is applied, so the plume points
    /// opposite the new velocity.
    /// </summary>
    void PlayParticleThrust(Vector2 fling)
    {

        ps.startSize = Mathf.Clamp(fling.magnitude, 0, 10) / 10;
        ps.startLifetime = Mathf.Clamp(fling.magnitude, 0, 10) / 30;

        Vector2 thrust = -rb.velocity;

        if (thrust != Vector2.zero)
        {
            particleParent.transform.rotation = Quaternion.LookRotation(new Vector3(thrust.x, thrust.y, transform.rotation.eulerAngles.z));
        }

        ps.Play();
    }

    /// <summary>
    /// Keeps the plume facing opposite the velocity while airborne. The zero-velocity case is
    /// skipped because it gives no direction to look along.
    /// </summary>
    void UpdateParticleThrust()
    {
        if (!isLanded)
        {
            Vector2 thrust = -rb.velocity;

            if (thrust != Vector2.zero)
            {
                particleParent.transform.rotation = Quaternion.LookRotation(new Vector3(thrust.x, thrust.y, transform.rotation.eulerAngles.z));
            }
        }
    }

    public void SetHoldingPickable(bool holding)
    {
        if (holding)
        {
            holdingObject = true;
        }
        else
        {
            holdingObject = false;
        }
    }
    //for slime blood
    public void ResetSlimeBlood()
    {
        // Stops any running splatter and restores the parent scale, the colour and the hidden
        // state, so the next DisplaySlimeBlood starts fresh.
        if (slimeBloodCo != null)
        {
            StopCoroutine(slimeBloodCo);
        }

        slimeBloodActive = false;
        slimeBlood.transform.parent.localScale = Vector3.one;
        slimeBloodRen.color = slimeBloodStartingColor;
        slimeBloodRen.enabled = false;
    }
    /// <summary>
    /// Ignored while a splatter is showing, so repeated hits do not restart it.
    /// </summary>
    public void DisplaySlimeBlood(Vector3 dir, float scale)
    {
        if (!slimeBloodActive)
        {
            slimeBloodCo = SlimeBloodSplatter(dir, scale);
            StartCoroutine(slimeBloodCo);
        }
    }

    /// <summary>
    /// Places the splatter slimeBloodDis from the centre toward dir, scales its parent and gives it
    /// a random spin. It then waits slimeBloodTime and fades over slimeBloodFadeTime. Color.Lerp
    /// clamps the fraction at 1, so the loop ends when the colour reaches slimeBloodTransparent.
    /// </summary>
    public IEnumerator SlimeBloodSplatter(Vector3 dir, float scale)
    {
        slimeBloodActive = true;
        slimeBloodRen.enabled = true;
        slimeBloodRen.color = slimeBloodStartingColor;
        slimeBlood.transform.localPosition = dir.normalized * slimeBloodDis;
        slimeBlood.transform.parent.localScale = new Vector3(scale, scale, 1);

        float newZRot = Random.Range(0f, 360f);

        Vector3 rot = new Vector3(0, 0, newZRot);
        slimeBlood.transform.rotation = Quaternion.Euler(rot);

        yield return new WaitForSeconds(slimeBloodTime);

        float startTime = Time.time; // Remember the time      

        while (slimeBloodRen.color != slimeBloodTransparent)
        {
            float fraction = (Time.time - startTime) / slimeBloodFadeTime; // Calculate how far along the fade we are

            // Lerp between the two colours
            slimeBloodRen.color = Color.Lerp(slimeBloodStartingColor, slimeBloodTransparent, fraction);

            yield return null;
        }

        slimeBloodActive = false;

        yield return 0; // Pause for 1 frame
    }

    public void ApplyForce(Vector2 dir, float mag)
    {
        rb.AddForce(dir * mag);
    }

    public void SetVelocity(Vector2 dir, float mag)
    {
        rb.velocity = dir * mag;
    }

    /// <summary>
    /// Keeps the direction and multiplies the speed; a zero velocity stays zero.
    /// </summary>
    public void ScaleVelocity(float multi)
    {
        float mag = rb.velocity.magnitude;

        mag *= multi;

        rb.velocity = rb.velocity.normalized * mag;
    }

    /// <summary>
    /// Only ever shortens the velocity, never lengthens it.
    /// </summary>
    public void CapVelocity(float mag)
    {
        if (rb.velocity.magnitude > mag)
        {
            rb.velocity = rb.velocity.normalized * mag;
        }
    }

    public void SetPlayerKinematic(bool newState)
    {
        rb.isKinematic = newState;
    }

    public void ResetMass()
    {
        Debug.Log("resetMass");
    }

    public void SetMaxVelCap(float newCap)
    {
        maxVelocityCap = newCap;
    }

    public void ResetMaxVelCap()
    {
        maxVelocityCap = initialMaxVelCap;
    }

    public void ResetGravity()
    {
        rb.gravityScale = 1;
    }

    public void SetGravityScale(float scale)
    {
        rb.gravityScale = scale;
    }

    public float GetGravityScale()
    {
        return rb.gravityScale;
    }

    public void StopPlayer()
    {
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0;
    }

    public float GetMass()
    {
        return rb.mass;
    }
    
    /// <summary>
    /// Covers every CircleCollider2D on this object and on its children.
    /// </summary>
    public void SetCollisionEnabled(bool state)
    {
        CircleCollider2D[] col = gameObject.GetComponentsInChildren<CircleCollider2D>();

        
        foreach (CircleCollider2D c in col)
        {
            c.enabled = state;
        }
    }
}
