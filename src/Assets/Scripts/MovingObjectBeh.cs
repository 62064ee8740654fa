/*
 * Moves a platform along a chain of waypoint transforms, either looping as a circuit or going back
 * and forth. It can pause at waypoints, take wait times and speeds from each waypoint, play a
 * looping positional hum and spin a cog child. Initialise runs once, from Awake or from whichever
 * public entry point is called first, and sets up the rigidbody, waypoints and rotating helpers.
 * Each Update, MoveLogic either steps toward the current waypoint or hands over to WaitingLogic,
 * which decides when FindNextWaypoint advances the index. SetState pauses everything, and Save and
 * Load snapshot and restore position, waypoint index, direction and the elapsed part of a wait.
 */
using UnityEngine;

[RequireComponent(typeof(ObjectPersistence))]
public class MovingObjectBeh : ParentOnContactBeh
{

    public bool waitAtWaypoints;
    public bool useWaypointWaitTimes;
    public bool useWaypointSpeed;
    public bool stopAtLastWaypoint;
    public bool circuit;

    public Transform waypointsParent;

    public Transform optionalRotatingObj;

    public bool waitOnFirstActive = true;

    public bool needsRigidBody = true;

    public bool applyCollisionExitForce;

    public bool logSpeed;

    public float moveSpeed = 3f;
    public float waitTime = .5f;

    public float RotObjMulti = 30f;
    public float collisionExitForceMulti = 25f;

    public bool playSFX = true;

    public float soundRadius = 4f;
    public float soundOuterRadiusMulti = 5f;

    /// <summary>
    /// Filled by FindWayPoints in the child order of waypointsParent; stays null when no parent is
    /// assigned, which leaves curWaypoint null and the platform still.
    /// </summary>
    private Transform[] waypoints;
    private Transform curWaypoint;
    private int curWaypointIndex;

    /// <summary>
    /// When false, movement, waiting, speed changes and the exit push are all skipped; it is
    /// changed only through SetState.
    /// </summary>
    private bool state = true;

    private bool waiting;
    /// <summary>
    /// Time.time at which the current wait began; Load rebuilds it from the saved elapsed time.
    /// </summary>
    private float startedWaiting;

    /// <summary>
    /// moveSpeed as it was at Initialise, used by ResetMoveSpeed when no waypoint speed applies.
    /// </summary>
    private float startSpeed;

    private Rigidbody2D rb;

    /// <summary>
    /// Set after the first arrival at a waypoint, so waitOnFirstActive can skip only that first
    /// pause.
    /// </summary>
    private bool firstWaitDone;

    /// <summary>
    /// Direction through the waypoint array when not in circuit mode; a change is passed on to the
    /// RotatingObjectBeh and sets the sign of the cog spin.
    /// </summary>
    private bool incrementing = true;

    /// <summary>
    /// Speed actually used for movement and the exit push; it is zero while waiting, which also
    /// mutes the hum in Update.
    /// </summary>
    private float curSpeed;

    private bool hasRotateObj;
    private RotatingObjectBeh rotateObj;

    private bool initialised;
    private AudioSource AS;

    public Transform[] Waypoints
    {
        get
        {
            return waypoints;
        }
    }

    public bool Waiting
    {
        get
        {
            return waiting;
        }
    }

    public int CurWaypointIndex
    {
        get
        {
            return curWaypointIndex;
        }
    }

    public bool Incrementing
    {
        get
        {
            return incrementing;
        }
    }

    private void Awake()
    {
        Initialise();
    }

    /// <summary>
    /// Guarded by initialised because Awake, SetState, Save and Load all call it and it adds
    /// components that must not be added twice.
    /// </summary>
    private void Initialise()
    {
        if (!initialised)
        {
            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = true;
            AS.playOnAwake = false;
            AS.clip = AudioMan.AM.platform;
            AS.volume = AudioMan.AM.platformVol;
            // Fully 3D sound with linear falloff: full volume within soundRadius and silent beyond
            // soundRadius * soundOuterRadiusMulti, e.g. 4 and 20 units with the defaults.
            AS.spatialBlend = 1f;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;
            AS.Play();

            curSpeed = moveSpeed;
            startSpeed = moveSpeed;

            // An existing body is reused but forced kinematic so the platform is driven by
            // position rather than by physics.
            if (gameObject.GetComponent<Rigidbody2D>() != null)
            {
                rb = gameObject.GetComponent<Rigidbody2D>();
                rb.isKinematic = true;
            }
            else if (needsRigidBody)
            {
                rb = gameObject.AddComponent<Rigidbody2D>();
                rb.isKinematic = true;
            }
            // The rotating helper is used only if it is enabled at this point; enabling it later
            // does not change hasRotateObj.
            if (gameObject.GetComponent<RotatingObjectBeh>() != null && gameObject.GetComponent<RotatingObjectBeh>().enabled)
            {
                rotateObj = gameObject.GetComponent<RotatingObjectBeh>();
                hasRotateObj = true;
            }
            else
            {
                hasRotateObj = false;
            }

            if (waypointsParent != null)
            {
                FindWayPoints();
            }
            // Starts at the first waypoint wherever the platform sits; with an empty list
            // curWaypoint stays null and MoveLogic does nothing.
            if (waypoints != null && waypoints.Length > 0 && waypoints[0] != null)
            {
                curWaypoint = waypoints[0];
                curWaypointIndex = 0;
            }
            // A child named RotatingObj takes precedence over any cog assigned in the inspector.
            if (transform.Find("RotatingObj"))
            {
                optionalRotatingObj = transform.Find("RotatingObj");
            }
            initialised = true;
        }
    }

    private void OnCollisionExit2D(Collision2D col)
    {
        // Any object leaving contact is unparented here, not only ones that were parented on
        // contact.
        col.transform.SetParent(null);
        // Pushes the player off in the platform's direction of travel: with curSpeed 3 and the
        // default multiplier 25, the force has magnitude 75 along the unit vector toward the
        // current waypoint.
        if (col.collider.tag == "Player" && applyCollisionExitForce)
        {
            Rigidbody2D rb = col.collider.gameObject.GetComponent<Rigidbody2D>();
            if (state && curWaypoint != null)
            {
                Vector2 dir = (curWaypoint.position - transform.position).normalized;
                rb.isKinematic = false;
                rb.AddForce(dir * curSpeed * collisionExitForceMulti);
            }
        }
    }

    private void Update()
    {
        MoveLogic();

        // The hum is kept playing at all times; silence comes from the volume rather than from
        // stopping the source.
        if (!AS.isPlaying)
        {
            AS.Play();
        }
        // While waiting curSpeed is 0, so the hum drops out; when the platform is off the volume
        // stays at the 0 set by SetState.
        if (curSpeed == 0)
        {
            AS.volume = 0;
        }
        else if (state)
        {
            AS.volume = AudioMan.AM.platformVol;
        }
    }

    /// <summary>
    /// Not a pure query: it runs WaitingLogic, so calling it can end a wait and advance the
    /// waypoint in the same call.
    /// </summary>
    public bool IsWaiting()
    {
        if (curWaypoint != null && !GameMan.GM.GamePaused && state)
        {
            WaitingLogic();
        }
        return waiting;
    }

    private void MoveLogic()
    {
        if (curWaypoint != null && !GameMan.GM.GamePaused && state)
        {
            // Unity's Vector3 == compares within a small tolerance, and MoveTowards lands exactly
            // on the target once the remaining distance is under one step, so arrival is detected.
            if (transform.position == curWaypoint.position)
            {
                WaitingLogic();
            }
            else
            {
                // Speed is re-read from the target waypoint every frame, so a WaypointBeh speed
                // applies to the leg that ends at that waypoint.
                curSpeed = GetMoveSpeed();
                if (!hasRotateObj)
                {
                    MoveTowardWaypoint();
                }
                else
                {
                    // When the rotating helper is set to stop while moving, the platform holds
                    // still for as long as that helper reports it is rotating.
                    if (!rotateObj.stopRotIfMoving || !rotateObj.Rotating)
                    {
                        MoveTowardWaypoint();
                    }
                }

                if (state)
                {
                    // The cog turns whenever the platform is away from a waypoint, even on frames
                    // where the rotating helper blocks movement.
                    RotateOptionalCog();
                }
            }
        }
    }

    /// <summary>
    /// Arrival handler, called every frame at a waypoint. Without waitAtWaypoints it falls to the
    /// timer branch with a wait time of 0 and advances on the first check. With waiting enabled,
    /// the first arrival either skips the pause (waitOnFirstActive false) or starts one by zeroing
    /// speed and stamping the time; later frames end the pause once more than GetWaitTime seconds
    /// have passed.
    /// </summary>
    private void WaitingLogic()
    {
        if (transform.position == curWaypoint.position)
        {
            if (!waitAtWaypoints && !firstWaitDone)
            {
                firstWaitDone = true;
            }
            if (!waiting && waitAtWaypoints)
            {
                if (!waitOnFirstActive && !firstWaitDone)
                {
                    waiting = false;
                    curSpeed = GetMoveSpeed();
                    // At the last index with stopAtLastWaypoint the target is not changed, so the
                    // platform stays there and keeps re-entering this handler.
                    if (!stopAtLastWaypoint || curWaypointIndex != waypoints.Length - 1)
                    {
                        FindNextWaypoint();
                    }
                    firstWaitDone = true;
                }
                else
                {
                    firstWaitDone = true;
                    waiting = true;
                    curSpeed = 0;
                    startedWaiting = Time.time;
                }
            }
            else
            {
                if ((Time.time - startedWaiting) > GetWaitTime())
                {
                    waiting = false;
                    curSpeed = GetMoveSpeed();
                    if (!stopAtLastWaypoint || curWaypointIndex != waypoints.Length-1)
                    {
                        FindNextWaypoint();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Seconds to pause at curWaypoint: its WaypointBeh wait time when per-waypoint times are on
    /// and the component exists, otherwise waitTime, and 0 when waiting is off.
    /// </summary>
    private float GetWaitTime()
    {
        if (waitAtWaypoints)
        {
            if (useWaypointWaitTimes)
            {
                if (curWaypoint.gameObject.GetComponent<WaypointBeh>() != null)
                {
                    return curWaypoint.gameObject.GetComponent<WaypointBeh>().waitTime;
                }
                else
                {
                    return waitTime;
                }
            }
            else
            {
                return waitTime;
            }
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// With waypoint speeds on, a WaypointBeh on the target sets the speed; if a
    /// MovingObjSpeedModerator is also present the larger of moveSpeed and the waypoint speed wins,
    /// e.g. moveSpeed 6 against a waypoint speed of 3 gives 6. Otherwise moveSpeed is used.
    /// </summary>
    private float GetMoveSpeed()
    {
        if (useWaypointSpeed)
        {
            if (curWaypoint.gameObject.GetComponent<WaypointBeh>() != null)
            {
                if (gameObject.GetComponent<MovingObjSpeedModerator>() != null)
                {
                    if (moveSpeed > curWaypoint.gameObject.GetComponent<WaypointBeh>().speed)
                    {
                        return moveSpeed;
                    }
                    else
                    {
                        return curWaypoint.gameObject.GetComponent<WaypointBeh>().speed;
                    }
                }
                else
                {
                    return curWaypoint.gameObject.GetComponent<WaypointBeh>().speed;
                }
            }
            else
            {
                return moveSpeed;
            }
        }
        else
        {
            return moveSpeed;
        }
    }

    /// <summary>
    /// Ignored while the platform is off, so a speed change sent during that time is lost rather
    /// than queued.
    /// </summary>
    public void SetMoveSpeed(float newSpeed)
    {
        if (state)
        {
            moveSpeed = newSpeed;
        }
    }

    /// <summary>
    /// Restores moveSpeed to the target waypoint's speed when waypoint speeds apply, otherwise to
    /// the value captured at Initialise; like SetMoveSpeed it does nothing while the platform is
    /// off.
    /// </summary>
    public void ResetMoveSpeed()
    {
        if (state)
        {
            if (useWaypointSpeed && curWaypoint.gameObject.GetComponent<WaypointBeh>() != null)
            {
                moveSpeed = curWaypoint.gameObject.GetComponent<WaypointBeh>().speed;
            }
            else
            {
                moveSpeed = startSpeed;
            }
        }
    }

    private void FindWayPoints()
    {
        // A waypoint parent nested under the platform would move with it, so it is moved under a
        // shared object tagged Waypoints, created when none exists, which keeps the waypoints
        // fixed in world space.
        if (waypointsParent.parent == transform)
        {
            GameObject globalWayPointsParent = GameObject.FindGameObjectWithTag("Waypoints");
            if (globalWayPointsParent == null)
            {
                globalWayPointsParent = new GameObject("Waypoints");
                globalWayPointsParent.tag = "Waypoints";
            }
            waypointsParent.SetParent(globalWayPointsParent.transform);
        }

        waypoints = new Transform[waypointsParent.childCount];
        for (int f = 0; f < waypointsParent.childCount; f++)
        {
            waypoints[f] = waypointsParent.GetChild(f);
            // The waypoint objects are deactivated; only their transforms are read afterward.
            waypoints[f].gameObject.SetActive(false);
        }
    }

    private void MoveTowardWaypoint()
    {
        if (state)
        {
            // The step per frame is Time.deltaTime * curSpeed, e.g. 0.02 s at speed 3 gives 0.06
            // units. The Vector2 result converts back with z set to 0.
            transform.position = Vector2.MoveTowards(transform.position, curWaypoint.position, Time.deltaTime * curSpeed);
            if (logSpeed)
            {
                Debug.Log(curSpeed);
            }
        }
    }

    /// <summary>
    /// Spins the cog around z by curSpeed * deltaTime * RotObjMulti degrees per frame, e.g. 3 *
    /// 0.02 * 30 = 1.8. The sign follows incrementing, so a circuit always spins one way and
    /// back-and-forth travel reverses it at each end.
    /// </summary>
    private void RotateOptionalCog()
    {
        if (optionalRotatingObj != null)
        {
            Vector3 currentRot = optionalRotatingObj.localRotation.eulerAngles;
            float newZ;
            if (incrementing)
            {
                newZ = optionalRotatingObj.localRotation.eulerAngles.z + (curSpeed * Time.deltaTime * RotObjMulti);
            }
            else
            {
                newZ = optionalRotatingObj.localRotation.eulerAngles.z - (curSpeed * Time.deltaTime * RotObjMulti);
            }
            optionalRotatingObj.localRotation = Quaternion.Euler(new Vector3(currentRot.x, currentRot.y, newZ));
        }
    }

    /// <summary>
    /// With fewer than two waypoints the target never changes. Circuit mode wraps, e.g. with four
    /// waypoints index 3 goes to 0. Otherwise the ends reverse travel: index 3 turns back to 2 and
    /// index 0 goes forward to 1, flipping incrementing each time.
    /// </summary>
    private void FindNextWaypoint()
    {
        bool prevIncrement = incrementing;
        if (waypoints.Length > 1)
        {
            if (circuit)
            {
                curWaypointIndex++;
                curWaypointIndex %= waypoints.Length;
                curWaypoint = waypoints[curWaypointIndex];
            }
            else
            {
                if (incrementing)
                {
                    if (curWaypointIndex == waypoints.Length - 1)
                    {
                        incrementing = false;
                        curWaypointIndex -= 1;
                        curWaypoint = waypoints[curWaypointIndex];
                    }
                    else
                    {
                        curWaypointIndex++;
                        curWaypointIndex %= waypoints.Length;
                        curWaypoint = waypoints[curWaypointIndex];
                    }
                }
                else
                {
                    if (curWaypointIndex == 0)
                    {
                        incrementing = true;
                        curWaypointIndex++;
                        curWaypoint = waypoints[curWaypointIndex];
                    }
                    else
                    {
                        curWaypointIndex -= 1;
                        curWaypointIndex %= waypoints.Length;
                        curWaypoint = waypoints[curWaypointIndex];
                    }
                }
            }
        }

        // A direction flip is passed to the rotating helper so its spin reverses along with the
        // platform.
        if (incrementing != prevIncrement)
        {
            if (hasRotateObj)
            {
                rotateObj.ChangeRotDir();
            }
        }
    }

    public void SetState(bool newState)
    {
        // Can be reached before this object's Awake, so initialisation is forced first.
        Initialise();
        state = newState;
        if (state)
        {
            AS.volume = AudioMan.AM.platformVol;
        }
        else
        {
            AS.volume = 0;
        }
    }

    public void ToggleState()
    {
        SetState(!state);
    }

    /// <summary>
    /// Snapshot for Save and Load; saved stays false until the first Save, and Load restores
    /// nothing before then.
    /// </summary>
    private Vector3 savedPos;
    private int savedCurWaypointIndex;
    private bool saved;
    private bool savedWaiting;
    private bool savedState;
    private float savedSpeed;
    private float savedTimeWaiting;
    private bool firstWaitDoneSaved;
    private bool savedIncrementing;

    public void Save()
    {
        if (!initialised)
        {
            Initialise();
        }
        savedPos = transform.position;
        savedCurWaypointIndex = curWaypointIndex;
        savedState = state;
        savedSpeed = curSpeed;
        savedWaiting = waiting;
        firstWaitDoneSaved = firstWaitDone;
        savedIncrementing = incrementing;
        if (waiting)
        {
            // Stores how long the wait had run rather than its absolute start, since Time.time
            // will have moved on by the time Load runs.
            savedTimeWaiting = Time.time - startedWaiting;
        }
        saved = true;
    }

    public void Load()
    {
        if (!initialised)
        {
            Initialise();
        }
        if (saved)
        {
            // Goes through SetState so the hum volume matches the restored on or off state.
            SetState(savedState);
            curSpeed = savedSpeed;
            transform.position = savedPos;
            curWaypointIndex = savedCurWaypointIndex;
            if (waypoints != null && waypoints.Length > 0)
            {
                curWaypoint = waypoints[curWaypointIndex];
            }
            waiting = savedWaiting;
            firstWaitDone = firstWaitDoneSaved;
            // The helper's direction is flipped before incrementing is overwritten, since the
            // comparison needs the pre-load value.
            if (incrementing != savedIncrementing && hasRotateObj)
            {
                rotateObj.ChangeRotDir();
            }
            incrementing = savedIncrementing;
            if (waiting)
            {
                // Rebuilds the start time so the remaining wait is kept, e.g. 0.3 s elapsed of a
                // 0.5 s wait at save leaves 0.2 s after load.
                startedWaiting = Time.time - savedTimeWaiting;
            }
        }
    }
}
