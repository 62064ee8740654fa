using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class MissileLauncherBeh : MonoBehaviour {

    /// <summary>
    /// The cycle is DORMANT, OPENING, TRACKING and ATTACKING, then CLOSING back to DORMANT. CLOSING
    /// can return to TRACKING if the player is seen again.
    /// </summary>
    public enum States
    {
        DORMANT,
        OPENING,
        TRACKING,
        ATTACKING,
        CLOSING
    }

    //flag to turn on and off
    bool state = true;
    /// <summary>
    /// state is the requested setting. turnedOn follows it only when Dormant calls EnactState, so a
    /// change never cuts a cycle midway.
    /// </summary>
    bool turnedOn = true;

	AudioSource AS;
	public float soundRadius = 4f;
	public float soundOuterRadiusMulti = 5f;

	public GameObject missilePrefab;
    public int numPooledMissiles = 5;

    GameObject missileParent;

    public float trackingSpeed = 2.0f;
    public float maxRotDegree = 90.0f;
    public float trackingTime = 5.0f;
    public float maxTargetDis = 25.0f;
    public float maxLaserDis = 100.0f;
    public LayerMask LOSmaskTargeting;
    public LayerMask LOSmaskActual;
    public string laserSortingLayer = string.Empty;
    public int laserSortingOrder = 0;
    public float trackingLaserWidth = 0.1f;
    public float laserRadiusOffset = 0.5f;

    public float trackingIndicatorFlashTime = 0.3f;

    public float attackTime = 3.0f;
    public float attackTimeVar = 0.4f;

    public float attackingLaserWidth = 0.3f;

    public float attackingIndicatorFlashTime = 0.1f;

    public float closingSpeed = 5.0f;

    public Transform gunPivot;
    public Transform firePos;
    public Transform laserStartPoint;

    public SpriteRenderer indicator;

    public Material laserMat;

    Animator anim;

    GameObject player;
    States curBeh;
    Vector3 startingDir;
    Quaternion startingRot;

    bool initialised;

    GameObject target;

    List<GameObject> missiles;

    float lastIndicatorFlash;
    float lastLaserFlash;
    float lastPlayerSighting;

    LineRenderer laser;
    Vector3 lastLaserHitPoint;

    /// <summary>
    /// Set by SetStateCo. Attack then falls back to TRACKING, Track goes to CLOSING, and Close
    /// skips re-acquiring, so the request reaches Dormant, which clears it.
    /// </summary>
    bool needsToTransition;

    //for animation use
    bool opening;
    bool finOpening;
    float startedTracking;
    public bool attacking;
    float attackStartedTime;
    bool closing = false;
    bool finClosing = false;

    public bool log;

    void Awake()
    {
        // Awake and Load both guard on initialised, so the pool and AudioSource are created once,
        // whichever runs first.
        if (!initialised)
        {
            Initialise();
        }
    }

    void Initialise()
    {
		AS = gameObject.AddComponent<AudioSource> ();
		AS.loop = false;
		AS.playOnAwake = false;
		AS.spatialBlend = 1f;
		AS.rolloffMode = AudioRolloffMode.Linear;
		AS.minDistance = soundRadius;
		AS.maxDistance = soundRadius * soundOuterRadiusMulti;

        curBeh = States.DORMANT;
        player = GameObject.FindGameObjectWithTag("Player");
        anim = gameObject.GetComponent<Animator>();
        // All angle limits are measured from this rest direction, so it must be captured before
        // the pivot is rotated.
        startingDir = gunPivot.transform.right;
        startingRot = gunPivot.transform.localRotation;

        laser = gameObject.GetComponent<LineRenderer>();
        laser.SetColors(Color.red, Color.red);
        laser.material = laserMat;
        laser.SetWidth(trackingLaserWidth, trackingLaserWidth);
        laser.sortingLayerName = laserSortingLayer;
        laser.sortingOrder = laserSortingOrder;

        //instantiate projectiles
        if (GameObject.FindGameObjectWithTag("ProjectileParent") != null)
        {
            missileParent = GameObject.FindGameObjectWithTag("ProjectileParent");
        }
        else
        {
            missileParent = new GameObject("ProjectileParent");
            missileParent.tag = "ProjectileParent";
        }

        missiles = new List<GameObject>();
        for (int i = 0; i < numPooledMissiles; i++)
        {
            GameObject missile = Instantiate(missilePrefab, Vector3.zero, Quaternion.identity);
            missile.SetActive(false);

            missiles.Add(missile);
            missile.transform.parent = missileParent.transform;
        }

        initialised = true;
    }

    //used to turn missile launcher on and off
    public void SetState(bool newState)
    {
        StartCoroutine(SetStateCo(newState));
    }

    IEnumerator SetStateCo(bool newState)
    {
        // A new request waits here until Dormant has consumed the pending one.
        while (needsToTransition)
        {
            yield return null;
        }
        if (newState != state)
        {
            state = newState;
            needsToTransition = true;
        }
        else
        {
            needsToTransition = false;
        }
    }

    void EnactState()
    {
        if (state)
        {
            turnedOn = true;
        }
        else
        {
            turnedOn = false;
        }
        needsToTransition = false;
    }

    // Update is called once per frame
    void LateUpdate () {
        switch(curBeh)
        {
            case States.DORMANT:
                Dormant();
                break;
            case States.OPENING:
                Open();
                break;
            case States.TRACKING:
                Track();
                break;
            case States.ATTACKING:
                Attack();
                break;
            case States.CLOSING:
                Close();
                break;
            default:
                break;
        }
	}

    public void Dormant()
    {
        if (needsToTransition) {
            EnactState();
        }
        //ensure gun pivot at orig
        gunPivot.localRotation = startingRot;
        //if turned on
        if (turnedOn)
        {
            //otherwise check if player in angle range
            Vector3 playerDir = (player.transform.position - transform.position).normalized;
            if (Vector3.Angle(startingDir, playerDir) < maxRotDegree)
            {
                //raycast to see if we have LOS
                Vector3 raycastDir = (player.transform.position - firePos.transform.position).normalized;
                // CheckDis only runs after LOS succeeds. Both calls can notify PlayerAnimationBeh.
                if (CheckLos(raycastDir) && CheckDis())
                {
                    //transition to opening
                    curBeh = States.OPENING;
                    //update last laser hit point for first move
                    CheckLos(firePos.right);
                    return;
                }
            }
        }
    }

    //has to face direction before transition
    public void Open()
    {
        UpdateIndicator(false, 0);
        UpdateLaser(false, 0);
        if (!opening)
        {
            // The trigger is sent once. The state then waits until OpeningComplete sets
            // finOpening.
            anim.SetTrigger("Open");
            opening = true;
            finOpening = false;
        }
        if(finOpening)
        {
            opening = false;
            finOpening = false;
            curBeh = States.TRACKING;
            // Refreshes the laser end point along the barrel before the first Track frame.
            CheckLos(firePos.right);
            return;
        }
    }

    public void Track()
    {
        //update indicator
        UpdateIndicator(true, trackingIndicatorFlashTime);

        //check point which laser hits
        CheckLos(firePos.right);

        //update laser
        UpdateLaser(true, trackingLaserWidth);

        //check if need to transition first
        if (needsToTransition)
        {
            // A pending on/off change is applied only in Dormant, so the launcher has to close
            // first.
            curBeh = States.CLOSING;
            return;
        }

        // CheckDis runs before the second raycast. This CheckLos also refreshes
        // lastPlayerSighting, which the timeout below uses.
        if (CheckDis() && CheckLos(firePos.right))
        {
            //determine direction of player
            Vector3 playerDir = (player.transform.position - transform.position).normalized;
            //see if in angle range
            if(Vector3.Angle(startingDir, playerDir) < maxRotDegree)
            {
                //if yes transition to attacking
                curBeh = States.ATTACKING;
                return;
            }
        }

        //if target not in vis for too long or player is constrained we go to closing
        if (Time.time - lastPlayerSighting > trackingTime || !CheckDis())
        {
            // With the default trackingTime, the launcher gives up 5 s after the last ray that
            // reached the player.
            curBeh = States.CLOSING;
            return;
        }

        //rotate gun
        //check if player is in allowable angle
        if (Vector3.Angle(startingDir, (player.transform.position - gunPivot.transform.position).normalized) <= maxRotDegree)
        {
            Vector3 dir = (player.transform.position - gunPivot.position).normalized;
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

            Quaternion rotation = Quaternion.AngleAxis(ang, Vector3.forward);
            // Slerping by deltaTime * trackingSpeed closes a fraction of the remaining angle each
            // frame, for example 0.016 * 2 = 3.2 %, so the gun eases in instead of snapping.
            gunPivot.transform.rotation = Quaternion.Slerp(gunPivot.transform.rotation, rotation, Time.deltaTime * trackingSpeed);
        }
    }

    public void Attack()
    {
        
        //check if need to transition first
        if (needsToTransition)
        {
            // attacking must be cleared so the next entry into Attack draws a fresh delay.
            attacking = false;
            curBeh = States.TRACKING;
            return;
        }

        //check point which laser hits
        CheckLos(firePos.right);

        //light indicator
        UpdateIndicator (true, attackingIndicatorFlashTime);
        //update laser
        UpdateLaser(true, attackingLaserWidth);

        //if tracking has finished
        if (!attacking)
        {
            attacking = true;
            // Shifts the start by up to ±attackTimeVar, so with the defaults the shot comes 2.6 to
            // 3.4 s after ATTACKING begins.
            attackStartedTime = Time.time + Random.Range(-attackTimeVar, attackTimeVar);
        }
        //otherwise we do the attack
        else
        {
            //if time has passed fire
            if (!GameMan.GM.PlayerDead && Time.time - attackStartedTime > attackTime)
            {
                // Neither sight nor distance is rechecked before firing. Only a pending on/off
                // change or a dead player holds the shot.
                Fire();
                attacking = false;
                //update done then transition to track
                curBeh = States.TRACKING;
            }
        }
    }

    public void Close()
    {
        //do closing things
        UpdateIndicator(false, 0);
        UpdateLaser(false, 0);

        // finClosing is set by ClosingComplete, or below when the close state is already current.
        // It is checked first, so that frame lands in DORMANT.
        if (finClosing)
        {
            closing = false;
            finClosing = false;
            curBeh = States.DORMANT;
            return;
        }

        //lerp rotation back to orig
        if (gunPivot.transform.right == startingDir)
        {
			// Reached once the pivot's right matches startingDir under Unity's approximate Vector3
			// equality. The Close trigger is sent once per closing.
			if (!closing) {
				// If the close animation state is already current, no trigger is sent and closing
				// counts as finished.
				if (!anim.GetCurrentAnimatorStateInfo (0).IsName ("MissileLauncherClose")) {
					closing = true;
					anim.SetTrigger ("Close");
				} else {
					//the pevious state was correct
					finClosing = true;

				}
			}

            return;
        }
        else
        {
            Vector3 dir = startingDir; ;
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

            Quaternion rotation = Quaternion.AngleAxis(ang, Vector3.forward);
            gunPivot.transform.rotation = Quaternion.Slerp(gunPivot.transform.rotation, rotation, Time.deltaTime * closingSpeed);

            //otherwise break if we have recieved new behaviour
            if (!needsToTransition)
            {
                //determine direction of player
                Vector3 playerDir = (player.transform.position - transform.position).normalized;
                //see if in angle range
                if (Vector3.Angle(startingDir, playerDir) < maxRotDegree)
                {
                    //check if target close and LOS
                    Vector3 raycastDir = (player.transform.position - firePos.transform.position).normalized;
                    // Re-acquiring needs only the angle and LOS, with no distance check, unlike
                    // Dormant.
                    if (CheckLos(raycastDir))
                    {
                        curBeh = States.TRACKING;
                        closing = false;
                        finClosing = false;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Within range, this call tells the player animation to react every time it runs.
    /// </summary>
    bool CheckDis()
    {
        //check distance between player
        if (Vector2.Distance(firePos.transform.position, player.transform.position) < maxTargetDis)
        {
            //alert player animation man that he needs to duck
            PlayerAnimationBeh.PAM.DeadlyHazardEncountered();
            return true;
        }
        return false;
    }

    //this uses the masks
    bool CheckLos(Vector2 dir)
    {
        // Two passes. LOSmaskTargeting decides whether the player is targeted, and LOSmaskActual
        // only chooses where the laser ends.
        float raycastLength = Mathf.Infinity;
        RaycastHit2D hit = Physics2D.Raycast(firePos.position, dir, raycastLength, LOSmaskTargeting);
        //if we hit the player hit tag
        if (hit.collider != null)
        {
            // Returns true whenever the first hit under the targeting mask is tagged PlayerHit,
            // whatever the second ray hits. If that ray hits nothing, lastLaserHitPoint keeps its
            // old value.
            if (hit.collider.tag == "PlayerHit")
            {
                //keep track of this, we may need to use it to set target pos
                Vector2 pHitPoint = hit.point;
                //otherwise check if that means we have no LOS

                //call player animation man with current time and distance
                PlayerAnimationBeh.PAM.DeadlyHazardEncountered();

                //check real hit
                hit = Physics2D.Raycast(firePos.position, dir, raycastLength, LOSmaskActual);

                //if we hit the player
                if (hit.collider != null)
                {
                    if (hit.collider.tag == "Player")
                    {
                        //set target position to player
                        lastLaserHitPoint = hit.point;
                    }
                    else
                    {
                        //set target position to player hit box so laser doesn't drift
                        lastLaserHitPoint = pHitPoint;
                    }
                }

                //update last player sighting
                lastPlayerSighting = Time.time;
                return true;
            }
            //otherwise update
            lastLaserHitPoint = hit.point;
            return false;
            
        }

        // With no hit, the laser is drawn maxLaserDis (100 by default) from laserStartPoint,
        // although the ray started at firePos.
        lastLaserHitPoint = laserStartPoint.position + ((Vector3)dir * maxLaserDis);
        //otherwise break
        return false;
    }

    void Fire()
    {
        anim.SetTrigger("Fire");
        //we get a list of missiles
        bool foundOne = false;
        AS.PlayOneShot (AudioMan.AM.missileLauncherFire, AudioMan.AM.missileLauncherFireVol);
        Instantiate(ParticleMan.PM.missileLauncherFireExplosion, firePos.position, ParticleMan.PM.transform.rotation);
        // Reuses the first inactive missile. The pool grows by one when all of them are in flight.
        foreach (GameObject missile in missiles)
        {
            //if one is deactivated use
            if (!missile.activeInHierarchy)
            {
                GameObject temp = missile;
                foundOne = true;
                //as a template
                temp.transform.position = firePos.position;
                Vector2 dir = gunPivot.transform.right;
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

                // Activate before ResetRotation. OnEnable zeroes dirZRot and startTime, so the
                // reverse order would lose the launch angle.
                temp.SetActive(true);
                // Only the z angle of gunPivot.right is kept, which gives a pure 2D rotation.
                temp.GetComponent<MissileBeh>().ResetRotation(Quaternion.AngleAxis(angle, Vector3.forward));
                return;
            }
        }
        //otherwise if cant find spawn new one
        if (!foundOne)
        {
            GameObject temp = Instantiate(missilePrefab, firePos.position, gunPivot.rotation);
            missiles.Add(temp);
            temp.transform.parent = missileParent.transform;
            temp.GetComponent<MissileBeh>().ResetRotation(gunPivot.rotation);
        }
        
    }

    void UpdateIndicator(bool indicatorState, float rate)
    {
        if (indicatorState)
        {
            // Toggles every rate seconds, for example 0.3 s on and 0.3 s off, and beeps each time
            // it lights.
            if (Time.time - lastIndicatorFlash > rate)
            {
                //invert bool
                indicator.enabled = !indicator.enabled;
                if (indicator.enabled)
                {
                    AS.PlayOneShot(AudioMan.AM.missileLauncherIndicator, AudioMan.AM.missileLauncherIndicatorVol);
                }
                lastIndicatorFlash = Time.time;
            }
        }
        else
        {
            indicator.enabled = false;
        }
    }

    void UpdateLaser(bool laserState, float width)
    {
        if (laserState)
        {
            laser.enabled = true;
            laser.SetWidth(width, width);
            //update position
            laser.SetPosition(0, laserStartPoint.position);
            laser.SetPosition(1, lastLaserHitPoint);
        }
        else
        {
            laser.enabled = false;
        }
    }

    public void OpeningComplete()
    {
        // Sets a flag that Open consumes on its next frame instead of changing state here.
        finOpening = true;
    }

    public void ClosingComplete()
    {
        finClosing = true;
    }

	public void PlayOpen()
	{
		AS.PlayOneShot (AudioMan.AM.missileLauncherOpen, AudioMan.AM.missileLauncherOpenVol);
	}

	public void PlayHatchOpen()
	{
		AS.PlayOneShot (AudioMan.AM.missileLauncherHatchOpen, AudioMan.AM.missileLauncherHatchOpenVol);
	}

	public void PlayClose()
	{
		AS.PlayOneShot (AudioMan.AM.missileLauncherClose, AudioMan.AM.missileLauncherCloseVol);
	}

	public void PlayHatchClose()
	{
		AS.PlayOneShot (AudioMan.AM.missileLauncherHatchClose, AudioMan.AM.missileLauncherHatchCloseVol);
	}


    public void Load()
    {
        // Returns the launcher to a fresh DORMANT. The animator is rebound to Idle, the indicator
        // and laser are switched off, and every pooled missile is recalled.
        if (!initialised)
        {
            Initialise();
        }
        //reset vars
        opening = false;
        finOpening = false;
        closing = false;
        finClosing = false;
        attacking = false;

        //reset animation
        anim.Rebind();
        anim.Play("Idle", 0, 0);

        //update cols
        UpdateIndicator(false, 0);
        UpdateLaser(false, 0);

        //deactivate missiles
        foreach (GameObject m in missiles)
        {
            m.SetActive(false);
        }

        curBeh = States.DORMANT;
    }
}
