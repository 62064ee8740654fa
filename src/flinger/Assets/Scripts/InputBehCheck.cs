/*
 * Turns mouse or touch input into two player actions: a drag-and-release fling and a
 * press-and-hold pickup of nearby objects. Each frame Update picks the desktop or handheld path,
 * and both paths track press, hold and release through the same drag start, flinging and holding
 * flags and pickup timer. On release a fling vector is built from the drag length, scaled by the
 * options sensitivity and capped by the pull limits and the player's current energy. The cost left
 * in reqEnergy by that calculation is what PlayerBeh.PB.Fling is charged. Holding on a pickable
 * longer than pickupTime hands it to PickableBeh, which then follows the pointer until release or
 * until input is disabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

/// <summary>
/// Unity adds a PlayerBeh to this object if one is missing; the code itself reaches the player only
/// through the static PlayerBeh.PB.
/// </summary>
[RequireComponent(typeof(PlayerBeh))]

public class InputBehCheck : MonoBehaviour
{
    #region variables
    /// <summary>
    /// Energy needed for a straight-up fling; CalculateMinFlingEnergy lowers it for sideways and
    /// downward directions.
    /// </summary>
    public float minFlingEnergy = 5f;
    /// <summary>
    /// World-space pull length, after sensitivity, where the fling stops growing; a full pull costs
    /// PlayerBeh.PB.maxEnergy times the scaler and height factor.
    /// </summary>
    public float maxPullDis;        //max pull dis
    /// <summary>
    /// Pulls at or below this length, after sensitivity, produce no fling.
    /// </summary>
    public float minPullDis;        //min pull dis
    /// <summary>
    /// Seconds the pointer must rest on a pickable before pickup; the count must exceed this, not
    /// just reach it.
    /// </summary>
    public float pickupTime = 0.3f;
    /// <summary>
    /// Set when a hold picks something up and cleared only on the next press or release, so the
    /// rest of that hold cannot start a fling even after the object is dropped.
    /// </summary>
    private bool wasHolding = false;
    /// <summary>
    /// Screen-space pixels; converted to world space only when the fling is calculated.
    /// </summary>
    private Vector2 startDrag;          //where did the player start dragging
    private Vector2 endDrag;            //where did the player stop dragging

    /// <summary>
    /// Cleared by SetInputEnabled(false) or, for a set time, by DisableInputForTime; while false
    /// Update ignores input and drops any held object.
    /// </summary>
    private bool inputEnabled = true;

    private Camera cam;                 //main camera

    public SpriteRenderer pickupOutline;

    /// <summary>
    /// Set by a press that misses pickables and UI, or by a hold that slides off a pickable; only a
    /// release with this set fires.
    /// </summary>
    private bool isFlinging = false;    //is the player flinging?

    /// <summary>
    /// Cost of the last fling length calculated; CalculateReqEnergy writes it as a side effect.
    /// </summary>
    private float reqEnergy;

    /// <summary>
    /// True from PickupPickable until DropPickable; while set, input moves the object instead of
    /// starting flings. The public setter changes the flag without calling Pickup or Drop on the
    /// object.
    /// </summary>
    private bool movingObject = false;  //are we moving a pickable object?
    public bool MovingObject
    {
        get { return movingObject; }
        set { movingObject = value; }
    }

    public bool InputEnabled
    { get { return inputEnabled; } }

    /// <summary>
    /// Filled by the last TouchOnPickable hit and left in place on misses, so PickupPickable and
    /// MovePickable act on the most recently hovered pickable.
    /// </summary>
    private GameObject objectToMove;

    private PickableBeh pickableBeh;    //reference to the pickable beh

    /// <summary>
    /// Seconds of continuous hold over a pickable; reset on release, when the pointer leaves
    /// pickables, and on pickup.
    /// </summary>
    private float pickupTimeCounter;

    private bool initialised = false;
    #endregion

    #region unity functions
    void Awake()
    {
        if (!initialised)
        {
            Initialise();
        }
    }

    /// <summary>
    /// Caches the main camera and hides the pickup outline until something is held.
    /// </summary>
    void Initialise()
    {
        cam = Camera.main;
        pickupOutline.enabled = false;
        initialised = true;
    }

    /// <summary>
    /// With no GameMan.GM present nothing is processed, even while input is enabled.
    /// </summary>
    void Update()
    {
        //if input is enabled and we are allowed to control the player and the game isnt paused
        if (inputEnabled)
        {
            if (GameMan.GM != null)
            {
                if(!GameMan.GM.GamePaused)
                    CheckPlatoformAndInput();
            }
        }
        else
        {
            // An object held when input is switched off is released rather than left stuck to the
            // pointer.
            if (movingObject)
            {
                DropPickable();
            }
        }
    }

    /// <summary>
    /// Check which platform we have and process input
    /// </summary>
    void CheckPlatoformAndInput()
    {
        //process input if we are on desktop or web player
        if (SystemInfo.deviceType == DeviceType.Desktop)
        {
            ProcessDesktopInput();
        }
        //process input if we are mobile
        else if (SystemInfo.deviceType == DeviceType.Handheld && Input.touchSupported)
        {
            // Handheld devices without touch support and any other device type get no input.
            ProcessMobileInput();
        }
    }

    /// <summary>
    /// Mouse path. Press, release and hold branches are checked in that order each frame, so a
    /// press frame is also seen by the hold branch.
    /// </summary>
    void ProcessDesktopInput()
    {
        //if we are moving an object, simply move it to the mouse position
        if (movingObject)
        {
            // While carrying, only the object follows the cursor; the release branch below still
            // runs and drops it.
            MovePickable(Input.mousePosition);
        }
        else if (Input.GetMouseButtonDown(0))
        {
            // Presses over UI elements never start a fling or a pickup timer.
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                startDrag = Input.mousePosition;
                wasHolding = false;
                //if we havet touched a pickable object, enable flinging
                if (!TouchOnPickable(Input.mousePosition))
                {
                    // A press on a pickable leaves isFlinging false, so the hold branch can count
                    // toward a pickup.
                    isFlinging = true;
                }
            }
            else
            {
                isFlinging = false;
            }
        }

        //check for when the player has stopped touching or whe nthey have lifted their finger
        //if the player is flinging - process tthe flinging of the player
        //or if they have a pickable object, drop it
        if (Input.GetMouseButtonUp(0))
        {
            pickupTimeCounter = 0f;
            if (movingObject)
            {
               
                DropPickable();
            }
            else if (isFlinging)
            {
                // Zero means the pull was at or below minPullDis. The energy check uses the
                // direction-based minimum, while Fling is charged reqEnergy, set just now by
                // CalculateFireVec.
                Vector2 fireVec = CalculateFireVec();
                //if the fire vec is non zero
                if (fireVec != Vector2.zero)
                {
                    //check if the player has enough energy
                    if (PlayerBeh.PB.CurEnergy >= CalculateMinFlingEnergy(fireVec))
                    {
                        //fire the player
                        PlayerBeh.PB.Fling(fireVec, reqEnergy);
                    }
                    else
                    {
                        //display caption to player
                        PlayerBeh.PB.NotEnoughEnergy();
                    }

                }
            }

            // Both flags clear on every release, whichever branch ran.
            isFlinging = false;
            wasHolding = false;
        }

        //if mouse button is being held
        if (Input.GetMouseButton(0))
        {
            //if they havent clicked on UI and arent moving an object
            if (!EventSystem.current.IsPointerOverGameObject() && !movingObject)
            {
                //if the player has touched a pickable object and they are not flinging, pickup the pickable;
                if (TouchOnPickable(Input.mousePosition) && !isFlinging)
                {
                    // Time builds only while the pointer stays over a pickable that passes
                    // TouchOnPickable's checks.
                    pickupTimeCounter += Time.deltaTime;
                    if (pickupTimeCounter > pickupTime)
                    {
                        PickupPickable();
                    }
                }
                else
                {
                    // If a press began on a pickable and the pointer slides off before pickupTime,
                    // the hold becomes a fling whose start is the current position, not the
                    // original press.
                    pickupTimeCounter = 0f;
                    if (!isFlinging && !wasHolding)
                    {
                        isFlinging = true;
                        startDrag = Input.mousePosition;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the desktop path using only the first touch; with no touches it returns before any
    /// state changes.
    /// </summary>
    void ProcessMobileInput()
    {
        if (Input.touchCount == 0)
            return;

        if (movingObject)
        {
            MovePickable(Input.GetTouch(0).position);

        }
        else if (Input.GetTouch(0).phase == TouchPhase.Began)
        {
            // Pointer id 0 ties the UI check to the first touch.
            if (!EventSystem.current.IsPointerOverGameObject(0))
            {
                wasHolding = false;
                startDrag = Input.GetTouch(0).position;
                if (!TouchOnPickable(Input.GetTouch(0).position))
                {
                    isFlinging = true;
                }
                else
                {
                    // Unlike the desktop path, this clears a fling left over from an earlier
                    // touch.
                    isFlinging = false;
                }
            }
            else
            {
                isFlinging = false;
            }
        }

        if (Input.GetTouch(0).phase == TouchPhase.Ended)
        {
            pickupTimeCounter = 0f;
            if (movingObject)
            {
                DropPickable();
            }
            else if (isFlinging)
            {
                Vector2 fireVec = CalculateFireVec();
                if (fireVec != Vector2.zero)
                {
                    if (PlayerBeh.PB.CurEnergy >= CalculateMinFlingEnergy(fireVec))
                    {
                        PlayerBeh.PB.Fling(fireVec, reqEnergy);
                    }
                    else
                    {
                        PlayerBeh.PB.NotEnoughEnergy();
                    }
                }
            }

            isFlinging = false;
            wasHolding = false;
        }

        if (Input.touchCount >= 1)
        {
            if (!movingObject &&
                !EventSystem.current.IsPointerOverGameObject(0))
            {

                if (TouchOnPickable(Input.GetTouch(0).position))
                {
                    pickupTimeCounter += Time.deltaTime;
                    if (pickupTimeCounter > pickupTime)
                    {
                        PickupPickable();
                    }
                }
                else
                {
                    pickupTimeCounter = 0f;

                    if (!isFlinging && !wasHolding)
                    {
                        startDrag = Input.GetTouch(0).position;
                        isFlinging = true;
                    }
                }
            }
        }
    }
    #endregion 

    /// <summary>
    /// At normal gravity the cost scales with how upward the fling points: dot with up plus 0.5,
    /// clamped to 0..1. Straight up gives 1.5, clamped to 1, so the full 5; horizontal gives 0.5,
    /// so 2.5; 30 degrees or more below horizontal costs 0. Any other gravity scale uses the full
    /// minimum for every direction.
    /// </summary>
    float CalculateMinFlingEnergy(Vector2 flingVec)
    {
        if (PlayerBeh.PB.GetGravityScale() == 1f)
        {
            float dot = Vector2.Dot(Vector2.up, flingVec.normalized);
            dot = Mathf.Clamp(dot + 0.5f, 0f, 1f);
            return minFlingEnergy * dot;
        }
        else
        {
            return minFlingEnergy;
        }
    }

    /// <summary>
    /// Direction runs from drag start to the current pointer; length is the world distance times
    /// OptionsMan.OM.sensitivity, capped at maxPullDis and then at what current energy can pay for.
    /// reqEnergy ends up holding the cost of the returned length.
    /// </summary>
    Vector2 CalculateFireVec()
    {
        Vector2 endDragPos = GetEndDragPos();

        // Both ends go through the camera so the pull is measured in world units, not pixels.
        Vector2 startPos = cam.ScreenToWorldPoint(startDrag);
        Vector2 endPos = cam.ScreenToWorldPoint(endDragPos);
        Vector2 fireVec = (endPos - startPos).normalized;

        float dis = Vector2.Distance(startPos, endPos);
        dis *= OptionsMan.OM.sensitivity;
        if (dis > minPullDis)
        {
            dis = Mathf.Clamp(dis, 0f, maxPullDis);
            // Example with maxEnergy 100, maxPullDis 5, scaler 1 and height factor 1: a 2.5 pull
            // costs 50; with only 30 energy left the fling is shortened to 1.5.
            if (CalculateReqEnergy(dis) <= PlayerBeh.PB.CurEnergy)
            {
                dis = Mathf.Clamp(dis, 0f, maxPullDis);
                fireVec *= dis;
            }
            else
            {
                float maxPossDis = CalculateMaxPossibleDis();
                // Return value unused: the call overwrites reqEnergy with the cost of the
                // shortened pull.
                CalculateReqEnergy(maxPossDis);
                maxPossDis = Mathf.Clamp(maxPossDis, 0f, maxPullDis);
                fireVec *= maxPossDis;
            }

            return fireVec;
        }
        else
        {
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Cost grows linearly with pull length: maxEnergy per maxPullDis, times energyScaler and the
    /// height factor.
    /// </summary>
    float CalculateReqEnergy(float dis)
    {
        reqEnergy = (PlayerBeh.PB.maxEnergy / maxPullDis * dis) * PlayerBeh.PB.energyScaler * CalculateHeightMod();
        return reqEnergy;
    }

    /// <summary>
    /// Inverse of CalculateReqEnergy: the pull length whose cost equals current energy, capped at
    /// maxPullDis.
    /// </summary>
    float CalculateMaxPossibleDis()
    {
        float maxPossDis = (maxPullDis / PlayerBeh.PB.maxEnergy * PlayerBeh.PB.CurEnergy) * (1f / (PlayerBeh.PB.energyScaler * CalculateHeightMod()));
        maxPossDis = Mathf.Clamp(maxPossDis, 0f, maxPullDis);
        return maxPossDis;
    }

    /// <summary>
    /// Height below PlayerBeh.PB.LastLandedY counts as zero and the factor never drops below 1; 3
    /// units up with heightEnergyModifier 0.5 gives 1.5, so flings cost half again as much.
    /// </summary>
    float CalculateHeightMod()
    {
        float height = Mathf.Clamp(transform.position.y - PlayerBeh.PB.LastLandedY, 0f,Mathf.Infinity);
        float heightMod = Mathf.Clamp(height * PlayerBeh.PB.heightEnergyModifier, 1f ,Mathf.Infinity);
        return heightMod;
    }

    /// <summary>
    /// Pointer position in screen space on the release frame, split by device the same way as
    /// CheckPlatoformAndInput.
    /// </summary>
    Vector2 GetEndDragPos()
    {
        if (SystemInfo.deviceType == DeviceType.Handheld && Input.touchSupported)
        {
            return Input.GetTouch(0).position;
        }
        else if (SystemInfo.deviceType == DeviceType.Desktop)
        {
            return Input.mousePosition;
        }
        else
            return Vector2.zero;
    }

    /// <summary>
    /// Returns true for the first collider under the point tagged Pickable with a PickableBeh that
    /// is not Dead and whose last velocity differs from the player's by less than its pickupVel. A
    /// hit is cached in objectToMove and pickableBeh; a miss leaves the cache untouched.
    /// </summary>
    bool TouchOnPickable(Vector2 touchSP)
    {
        // Only x and y are used; z plays no part in the overlap test.
        Vector3 zPos = new Vector3(Camera.main.ScreenToWorldPoint(touchSP).x, Camera.main.ScreenToWorldPoint(touchSP).y, transform.position.z);
        Vector2 touchpoint = new Vector2(zPos.x, zPos.y);
        Collider2D[] cols = Physics2D.OverlapPointAll(touchpoint);
        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i].gameObject.tag == "Pickable" && cols[i].gameObject.GetComponent<PickableBeh>() != null)
            {
                PickableBeh pbeh = cols[i].gameObject.GetComponent<PickableBeh>();
                if (!pbeh.Dead)
                {
                    if ((pbeh.LastVel - PlayerBeh.PB.LastVel).magnitude < pbeh.pickupVel)
                    {
                        objectToMove = cols[i].gameObject;
                        pickableBeh = cols[i].gameObject.GetComponent<PickableBeh>();
                        return true;
                    }
                }
                
            }
        }
        return false;
    }

    /// <summary>
    /// Enable or disable control to the player. Stops all input delay coroutines
    /// </summary>
    public void SetInputEnabled(bool state)
    {
        // Cancels a pending DisableInputCoroutine so an earlier timed disable cannot later flip
        // input back on.
        StopAllCoroutines();    //stop all input delay coroutines
        inputEnabled = state;
        // A drag in progress is abandoned rather than fired on the next release.
        isFlinging = false;
    }

    /// <summary>
    /// Disables input for an amount of seconds
    /// </summary>
    public void DisableInputForTime(float time)
    {
        // Only the latest timed disable runs; a second call restarts the wait with its own
        // duration.
        StopAllCoroutines();    //stop all input delay coroutines
        StartCoroutine(DisableInputCoroutine(time));
    }

    /// <summary>
    /// Coroutine to disable input for a set amount of seconds
    /// </summary>
    IEnumerator DisableInputCoroutine(float time)
    {
        // WaitForSeconds follows Time.timeScale, so the disable lasts longer in slow motion.
        inputEnabled = false;
        yield return new WaitForSeconds(time);
        inputEnabled = true;
    }

    /// <summary>
    /// Keeps the object's own z so it stays at its depth, then lets PickableBeh move it.
    /// </summary>
    void MovePickable(Vector2 screenPos)
    {
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPos);
        Vector3 posToGo = new Vector3(worldPos.x, worldPos.y, objectToMove.transform.position.z);
        pickableBeh.MoveToTouch(posToGo);
    }

    #region pickable functions
    /// <summary>
    /// Does nothing unless an object is held, so extra calls from Update and the release branches
    /// have no effect.
    /// </summary>
    public void DropPickable()
    {
        if (movingObject && pickableBeh != null)
        {
            pickableBeh.Drop();
            PlayerBeh.PB.SetHoldingPickable(false);
            pickupOutline.enabled = false;
            movingObject = false;
            isFlinging = false;
        }

    }

    /// <summary>
    /// If the cached object refuses pickup nothing changes and the timer is not reset, so the call
    /// repeats every frame of the hold.
    /// </summary>
    public void PickupPickable()
    {
        if (pickableBeh.CanBePickedUp)
        {
            isFlinging = false;
            wasHolding = true;
            pickupTimeCounter = 0f;
            pickupOutline.enabled = true;
            pickableBeh.Pickup();
            PlayerBeh.PB.SetHoldingPickable(true);
            movingObject = true;
        }
    }
    #endregion
}
