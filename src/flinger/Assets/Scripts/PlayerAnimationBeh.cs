/*
 * Drives the player's Animator plus a few camera and HUD sequences. Each physics step it may play
 * a weighted random idle event, roll for a yawn while input is enabled, and turn the look toward
 * the last velocity; other classes call in for fling, impact, carry, energy, checkpoint and hazard
 * reactions. It also runs intro animations and their skip path, both ending in
 * GameMan.GM.StartGame, a camera pan to a target with input off, the tutorial zoom, and one-by-one
 * activation of thought bubble triggers. Layer 1 holds mood states, 2 the look, 3 and 4 the
 * sideways and vertical flings, 5 intro and collectable clips.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerAnimationBeh : MonoBehaviour {

    /// <summary>
    /// Set by the first instance to initialise; later instances leave it alone.
    /// </summary>
    public static PlayerAnimationBeh PAM;

    public Animator anim;
    public float postIntroStartDelay = 4f;

    /// <summary>
    /// Seconds the loading screen covers an intro skip, and the wait before the intro counts as
    /// finished.
    /// </summary>
    public float skipIntroLoadingTime = 0.5f;

    private Rigidbody2D rb;

    public float minRanEventInterval = 4f;
    /// <summary>
    /// Chance per roll; rolls happen at most every ranEventCheckRate seconds.
    /// </summary>
    public float ranEventChance = 0.5f;
    public float ranEventCheckRate = 0.5f;
    /// <summary>
    /// Relative weights by index: 0 blink, 1 pout, later entries play nothing. They need not sum to
    /// 1.
    /// </summary>
    public float[] ranEventProbArr;
    /// <summary>
    /// Rolled every physics step once yawnMinInterval has passed, so the real rate depends on the
    /// fixed timestep.
    /// </summary>
    public float yawnChance = 0.01f;
    public float yawnMinInterval = 6f;
    public float minHitMag = 10f;
    public float minImpactAnimInterval = 0.5f;
    /// <summary>
    /// Dot with the right vector needed to count as looking left or right; 0.5 means within 60
    /// degrees of horizontal.
    /// </summary>
    public float moveAnimDotThreshold = 0.5f;
    public float moveAnimVelThreshold = 2f;
    public float moveAnimCheckRate = 0.5f;
    public float flingMinMag = 4f;
    /// <summary>
    /// Fling length that plays the whole clip; shorter flings start further in, down to the
    /// fraction flingMinMag/flingMaxMag.
    /// </summary>
    public float flingMaxMag = 8f;
    public float upThreshold = 0.8f;
    /// <summary>
    /// Flings whose direction has a dot with current velocity above this are shortened by
    /// flingVecReductionCoef before the clip is chosen.
    /// </summary>
    public float flingVecReductionThreshold = 0.85f;
    public float flingVecReductionCoef = 0.5f;
    public float energyPickupMinInterval = 4f;
    public float minVelThreshold = 0.5f;

    private Camera cam;
    public float panSpeed = 4f;
    public float panBackSpeedMulti = 1.5f;
    public float panDelay = 2f;
    public float panLinger = 2f;

    /// <summary>
    /// Cleared while PanToTargetObject moves the camera itself.
    /// </summary>
    private bool camTrackPlayer = true;
    public bool CamTrackPlayer
    { get { return camTrackPlayer; } set { camTrackPlayer = value; } }

    private float lastRanEvent = 0f;
    private float lastRanEventCheck = 0f;//last time we checekd for a random event
    private float lastImpactAnim = 0f;
    private float lastMoveCheck = 0f;
    private float lastYawn = 0f;    //the last time the player yawned
    private float lastEnergyPickup = 0f;

    private bool introSkipped = false;

    public ThoughtBubbleTrigger[] playerTbTriggers;

    /// <summary>
    /// Next slot of playerTbTriggers to enable.
    /// </summary>
    private int tbTriggerIndex = 0;

    //TUTORIAL VARS
    [Header("Tutorial intro animations vars")]
    public float tuteAnimCamSize = 1f;
    public float tuteAnimZoomSpeed = 0.6f;
    public float camZoonIncr = 0.01f;

    /// <summary>
    /// Captured in Initialise; ResetCamera and the tutorial zoom return to these values.
    /// </summary>
    private float origCameraSize;
    private float origCamOffset;

    //LEVEL 3 ANIM VARS
    [Header("Level 3 intro animations vars")]
    public Vector3 startLoc;

    [Header("Level 25 intro animations vars")]
    public Vector3 lvl25StartLoc;
    public TutorialIntroAnimationHelper animHelper;

    private bool initialised = false;
	void Awake ()
    {
        Initialise();
	}

    /// <summary>
    /// Guarded so other scripts can call it before Awake; later calls do nothing. Needs Camera.main
    /// and PlayerBeh.PB to exist when it runs.
    /// </summary>
    public void Initialise()
    {
        if (!initialised)
        {
            //static reference
            if (PAM == null)
                PAM = this;

            cam = Camera.main;
            // Putting lastYawn in the future means the first yawn needs twice yawnMinInterval
            // after start: with 6 seconds, at least 12.
            lastYawn = Time.time + yawnMinInterval;
            lastRanEvent = Time.time + lastRanEvent;
            lastEnergyPickup = Time.time + lastEnergyPickup;
            rb = gameObject.GetComponent<Rigidbody2D>();

            origCameraSize = cam.orthographicSize;
            origCamOffset = PlayerBeh.PB.yCamOffset;

            //make sure the player tb triggers are not active
            for (int i = 0; i < playerTbTriggers.Length; i++)
            {
                // Hidden until EnableNextPlayerTbTrigger turns them on one at a time.
                playerTbTriggers[i].gameObject.SetActive(false);
            }

            initialised = true;
        }
    }

	/// <summary>
	/// Random events are skipped while layer 1 shows Player_Danger; losing input cancels a running
	/// yawn and pushes the next one back.
	/// </summary>
	void FixedUpdate ()
    {
        //randomly have the player blink to add more liveliness to them
        if (!anim.GetCurrentAnimatorStateInfo(1).IsName("Player_Danger"))
        {
            CheckRandomEvent();
        }		

        //do we need to interupt the yawn?
        //if theplayer has input
        //enable the player to yawn after a specific amount of time
        if (InputBeh.IB.InputEnabled)
        {
            if (Time.time - lastYawn > yawnMinInterval)
            {
                if (Random.value <= yawnChance)
                {
                    anim.SetTrigger("Yawn");
                    lastYawn = Time.time;
                }
            }
        }
        else
        {
            //the player doesnt have control - interupt the yawn    
            InteruptYawn();
        }

        //move animation
        if (PlayerBeh.PB.LastVel.magnitude > moveAnimVelThreshold)
        {
            // Only velocities above moveAnimVelThreshold turn the look, so a nearly still player
            // keeps its last look.
            CheckLookDir(PlayerBeh.PB.LastVel.normalized);
        }
	}

    //check the player direction to see which way thet are looking
    //vec should be normalised
    void CheckLookDir(Vector2 vec)
    {
        // One check per moveAnimCheckRate seconds; the timer restarts even when the direction is
        // too vertical to pick a side.
        if (Time.time - lastMoveCheck > moveAnimCheckRate)
        {
            float da = Vector2.Dot(vec, Vector2.right);

            //lookign left
            if (da <= -moveAnimDotThreshold)
            {
                if (!anim.GetCurrentAnimatorStateInfo(2).IsName("LookLeft"))
                {
                    anim.SetTrigger("Left");
                }
                else
                {
                    // Already looking this way: replay from 10 percent in instead of triggering
                    // again.
                    anim.Play("LookLeft", 2, 0.1f);
                }
            }//lookign right
            else if(da >= moveAnimDotThreshold)
            {
                if (!anim.GetCurrentAnimatorStateInfo(2).IsName("LookRight"))
                {
                    anim.SetTrigger("Right");
                }
                else
                {
                    anim.Play("LookRight", 2, 0.1f);
                }
            }
            lastMoveCheck = Time.time;
        }
    }

    public void CollectableDestroyed()
    {
        anim.Play("Collectable", 5, 0f);
    }

    #region fling animation
    /// <summary>
    /// Do the correct fling animation depending on the filng vec
    /// </summary>
    /// <param name="flingVec"></param>
    public void CheckFlingAnim(Vector2 flingVec)
    {
        // The stronger the fling, the earlier in the chosen clip it starts.
        float da = 0f;
        float timeOffset = 0f;
        //check if the vec is along the same direction as player velocity
        da = Vector2.Dot(rb.velocity.normalized, flingVec.normalized);

        // A zero velocity normalises to zero, so a fling from rest is never shortened.
        if (da > flingVecReductionThreshold)
        {
            flingVec *= flingVecReductionCoef;
        }

        float flingMag = flingVec.magnitude;
        // With defaults flingFrac lies in 0.5..1; a length-6 fling gives 0.75.
        float flingFrac = Mathf.Clamp(flingMag / flingMaxMag, (flingMinMag / flingMaxMag), 1f);


        da = Vector2.Dot(Vector2.up, flingVec.normalized);
        //up
        if (da > upThreshold  || da < -upThreshold )
        {
            // Downward flings use FlingUp too, through the absolute dot. Straight up at frac 0.75
            // starts at 0.25; a 0.85 dot at frac 0.5 starts at 0.575.
            timeOffset = 1f - Mathf.Abs(da) * flingFrac;
            anim.Play("FlingUp", 4, timeOffset);
        }
        else
        {
            //work out if wee moving right or left 
            da = Vector2.Dot(Vector2.right, flingVec.normalized);
            // Sideways start depends only on strength: frac 0.5 starts halfway through.
            timeOffset = 1f - flingFrac;
            if (da > 0f)
            {
                anim.Play("FlingRight", 3, timeOffset);
            }
            else
            {
                anim.Play("FlingLeft", 3, timeOffset);
            }
        }
    }
    #endregion

    /// <summary>
    /// Impact plays only for Indestructible-layer or PersistentObj hits that are not MagneticBlock,
    /// at a PlayerBeh.PB.LastVel speed of at least minHitMag, at most once per
    /// minImpactAnimInterval, and not while layer 1 is in StartState.
    /// </summary>
    void OnCollisionEnter2D(Collision2D col)
    {
        if (Time.time - lastImpactAnim > minImpactAnimInterval)
        {
            if (col.gameObject.layer == LayerMask.NameToLayer("Indestructible") || col.collider.tag == "PersistentObj")
            {
                if (col.gameObject.tag != "MagneticBlock")
                {
                    if (PlayerBeh.PB.LastVel.magnitude >= minHitMag)
                    {
                        if (!anim.GetCurrentAnimatorStateInfo(1).IsName("StartState"))
                        {
                            anim.SetTrigger("Impact");
                            lastImpactAnim = Time.time;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Skips the speed and interval checks but still stamps lastImpactAnim, so a collision right
    /// after gets no second impact.
    /// </summary>
    public void BoosterBlockBounce()
    {
        if (!anim.GetCurrentAnimatorStateInfo(1).IsName("StartState"))
        {
            anim.SetTrigger("Impact");
            lastImpactAnim = Time.time;
        }
    }

    /// <summary>
    /// Three gates: minRanEventInterval since the last event, ranEventCheckRate since the last
    /// roll, then ranEventChance. The weighted pick: with weights 3 and 1 the roll lies in 0..4;
    /// below 3 picks a blink, otherwise 3 is subtracted and the rest picks a pout. A roll no weight
    /// catches leaves index 0.
    /// </summary>
    void CheckRandomEvent()
    {
        if (Time.time - lastRanEvent > minRanEventInterval)
        {
            if (Time.time - lastRanEventCheck > ranEventCheckRate)
            {
                lastRanEventCheck = Time.time;

                //check for random event
                if (Random.value < ranEventChance)
                {
                    if (ranEventProbArr.Length > 0)
                    {
                        // Restarts whenever an index is picked, even one that plays nothing.
                        lastRanEvent = Time.time;
                        int chosenIndex = 0;
                        float totalWeight = 0;
                        foreach (float p in ranEventProbArr)
                        {
                            totalWeight += p;
                        }

                        float random = Random.value * totalWeight;
                        for (int i = 0; i < ranEventProbArr.Length; i++)
                        {
                            if (random < ranEventProbArr[i])
                            {
                                chosenIndex = i;
                                break;
                            }
                            else
                            {
                                random -= ranEventProbArr[i];
                            }
                        }


                        //if the random index is greater than the random event array
                        if (chosenIndex > ranEventProbArr.Length)
                        {
                            chosenIndex = ranEventProbArr.Length - 1;
                        }

                        switch (chosenIndex)
                        {
                            //blink
                            case 0:
                                anim.SetTrigger("Blink");
                                break;

                            //pout
                            case 1:
                                // Pouting happens only while the player has control.
                                if (InputBeh.IB.InputEnabled)
                                    anim.SetTrigger("Pout");
                                break;

                            default:
                                break;
                        }

                    }
                }
            }
        }
    }

    public void EnergyCollected()
    {
        // Every call cancels a yawn; the amused reaction is rate limited and skipped while in
        // danger.
        InteruptYawn();

        if (Time.time - lastEnergyPickup > energyPickupMinInterval)
        {
            if (!anim.GetCurrentAnimatorStateInfo(1).IsName("Player_Danger"))
            {
                lastEnergyPickup = Time.time;
                InteruptYawn();
                anim.SetTrigger("Amused");
            }
            
        }
    }

    public void CheckpointEntered()
    {
        InteruptYawn();
        anim.SetTrigger("Happy");
    }

    /// <summary>
    /// Resets the yawn timer even when no yawn is playing, so any call postpones the next yawn by
    /// at least yawnMinInterval.
    /// </summary>
    public void InteruptYawn()
    {
        lastYawn = Time.time;
        //if we are currently yawning, interupt it
        if (anim.GetCurrentAnimatorStateInfo(1).IsName("Player_Yawn"))
        {
            anim.SetTrigger("StopYawn");
        }
    }

    /// <summary>
    /// Turns the look toward dir only while the player moves slower than minVelThreshold; the carry
    /// trigger is set on every call.
    /// </summary>
    public void MovingPickable(Vector2 dir)
    {
        //if we are moving slow, set the viewing dir to the dir provided
        if (PlayerBeh.PB.LastVel.magnitude < minVelThreshold)
        {
            CheckLookDir(dir);
        }

        anim.SetTrigger("PickableCarry");
    }

    public void DeadlyHazardEncountered()
    {
        InteruptYawn();
        anim.SetTrigger("Deadly");
    }

    //INTRO ANIMATIONS

    public void PlayIntroAnimation(string name)
    {
        // Takes control away, hides the HUD and brings in cinematic bars before starting the clip
        // on layer 5 from its beginning.
        InputBeh.IB.SetInputEnabled(false);
        HUDMan.HM.SetRadialEnergyBarTransparent(true);
        HUDMan.HM.SetDisplayHud(false, false);
        HUDMan.HM.CheckDisplaySkipIntroButton();
        HUDMan.HM.SetCinematicBarsIn();
        anim.Play(name, 5, 0f);
    }

    public void FinishedIntroAnimation()
    {
        StartCoroutine(FinishedIntroAnimationCo());
    }

    /// <summary>
    /// Intro levels other than the tutorial finish through SetFinishedIntroHUDCo, which always
    /// starts the game; otherwise the game starts here only when GameMan.GM.startingPortal is null.
    /// </summary>
    IEnumerator FinishedIntroAnimationCo()
    {
        anim.SetBool("IntroFinished", true);
        if (GameMan.GM.hasIntroAnimation && !GameMan.GM.isTutorial)
        {
            StartCoroutine(SetFinishedIntroHUDCo());
        }
        else
        {
            //if we haent skipped the intro, animate out the cinematic bars
            HUDMan.HM.SetSkipButtonEnabled(false);
            //wait for bars to fade out
            if (!introSkipped)
            {
                if(GameMan.GM.isTutorial)
                    HUDMan.HM.CinematicBarsAnimateOut();
                // This wait runs for any unskipped intro, but the bars animate out here only in
                // the tutorial.
                yield return new WaitForSeconds(0.5f);
            }

            //start game if we have no portal system
            if (GameMan.GM.startingPortal == null)
            {
                GameMan.GM.StartGame();
            }
        }


    }

    /// <summary>
    /// Restores the HUD and star overlay, then waits postIntroStartDelay before making the energy
    /// bar opaque and starting the game.
    /// </summary>
    IEnumerator SetFinishedIntroHUDCo()
    {
        HUDMan.HM.SetSkipButtonEnabled(false);
        if (!introSkipped)
        {
            HUDMan.HM.CinematicBarsAnimateOut();
            yield return new WaitForSeconds(0.5f);
        }
        
        HUDMan.HM.SetDisplayHud(true, true);
        HUDMan.HM.DisplayLevelReqStarOverlay();
        yield return new WaitForSeconds(postIntroStartDelay);
        HUDMan.HM.SetRadialEnergyBarTransparent(false);

        GameMan.GM.StartGame();
    }

    public void SkipIntroAnimation()
    {
        // Stops every coroutine on this component, including a finishing intro or a camera pan,
        // before the skip runs.
        StopAllCoroutines();
        StartCoroutine(SkipIntroCo());
    }

    IEnumerator SkipIntroCo()
    {
        // Never cleared, so later finish coroutines skip the bar animation and its wait.
        introSkipped = true;
        HUDMan.HM.DisplayLoadingScreenForTime(skipIntroLoadingTime, false, false, 0f);
        anim.Play("StartState", 5, 0f);
        //transition to the first state
        ResetCamera();
        HUDMan.HM.CancelAllThoughtBubbles(true);
        HUDMan.HM.SetCinematicBarsOut();
        // Plays the state layer 1 is moving into at its end, landing in that pose without the
        // transition.
        AnimatorStateInfo state = anim.GetNextAnimatorStateInfo(1);
        int nameHash = state.shortNameHash;
        anim.Play(nameHash, 1, 1f);

        if (GameMan.GM.startingPortal != null)
        {
            GameMan.GM.startingPortal.CancelPortalExit();
        }
        //set whne we have a specific scene and are skipping an animation
        //this is a bit hacky but it will work
        if (GameMan.GM.introAnimationName == "IntroAnimationLvl3")
        {
            // For these two intro names the player is stopped and placed at the configured start
            // location; level 25 also has animHelper skip its part.
            PlayerBeh.PB.StopPlayer();
            gameObject.transform.position = startLoc;
        }

        if (GameMan.GM.introAnimationName == "IntroAnimationLvl25")
        {
            PlayerBeh.PB.StopPlayer();
            gameObject.transform.position = lvl25StartLoc;
            animHelper.SkipLvl25Intro();
        }

        yield return new WaitForSeconds(skipIntroLoadingTime);
        // Cancelled again in case bubbles were raised during the wait.
        HUDMan.HM.CancelAllThoughtBubbles(true);
        FinishedIntroAnimation();


        
    }

    public void PanToTargetObject(GameObject target)
    {
        StartCoroutine(PanToTargetObjectCo(target));
    }

    /// <summary>
    /// Bars in, half a second, input off, panDelay, then out to the target at panSpeed, linger,
    /// back at the faster return speed, and control restored after the bars leave.
    /// </summary>
    IEnumerator PanToTargetObjectCo(GameObject target)
    {
        HUDMan.HM.CinematicBarsAnimateIn();
        HUDMan.HM.SetRadialEnergyBarTransparent(true);
        HUDMan.HM.SetDisplayHud(false, true);
        yield return new WaitForSeconds(0.5f);
        InputBeh.IB.SetInputEnabled(false);

        yield return new WaitForSeconds(panDelay);

        camTrackPlayer = false;
        Vector3 targetPos = new Vector3(target.transform.position.x, target.transform.position.y, cam.transform.position.z);
        // MoveTowards lands exactly on its target, so these equality loops end.
        while (cam.transform.position != targetPos)
        {
            cam.transform.position = Vector3.MoveTowards(cam.transform.position, targetPos, panSpeed * Time.deltaTime);
            yield return 0;
        }

        yield return new WaitForSeconds(panLinger);
        // The return point is read once, after lingering.
        targetPos = PlayerBeh.PB.GetCamPosition();
        while (cam.transform.position != targetPos)
        {
            cam.transform.localPosition = Vector3.MoveTowards(cam.transform.position, targetPos, panSpeed * panBackSpeedMulti * Time.deltaTime);
            yield return 0;
        }

        HUDMan.HM.CinematicBarsAnimateOut();
        yield return new WaitForSeconds(0.5f);
        InputBeh.IB.SetInputEnabled(true);
        camTrackPlayer = true;
        HUDMan.HM.SetRadialEnergyBarTransparent(false);
        HUDMan.HM.SetDisplayHud(true, true);
    }

    /// <summary>
    /// Snaps to the close-up and removes the vertical offset; ZoomOutCamera restores both
    /// gradually.
    /// </summary>
    public void ZoomInCamera()
    {
        PlayerBeh.PB.yCamOffset = 0f;
        cam.orthographicSize = tuteAnimCamSize;
    }

    public void ZoomOutCamera()
    {
        StartCoroutine(ZoomOutCameraCo());
    }

    /// <summary>
    /// Each tick moves the size by tuteAnimZoomSpeed, not per second, every camZoonIncr seconds,
    /// and scales the offset by progress: with sizes 1 and 5, size 3 gives half the original
    /// offset.
    /// </summary>
    IEnumerator ZoomOutCameraCo()
    {
        while (cam.orthographicSize != origCameraSize)
        {
            cam.orthographicSize = Mathf.MoveTowards(cam.orthographicSize, origCameraSize, tuteAnimZoomSpeed);
            float frac = (cam.orthographicSize - tuteAnimCamSize) / (origCameraSize - tuteAnimCamSize);
            PlayerBeh.PB.yCamOffset = Mathf.Lerp(0f, origCamOffset, frac);

            yield return new WaitForSeconds(camZoonIncr);
        }

        PlayerBeh.PB.yCamOffset = origCamOffset;

        ResetCamera();
    }

    public void ResetCamera()
    {
        PlayerBeh.PB.yCamOffset = origCamOffset;
        cam.orthographicSize = origCameraSize;
    }

    public void SetCaption(int index)
    {
    }

    /// <summary>
    /// Called by the anim event ebable playert trigger
    /// </summary>
    public void EnableNextPlayerTbTrigger()
    {
        //enable the thought bubble and the thought bubble backtrigger
        
        if (playerTbTriggers.Length > tbTriggerIndex)
        {
            if (playerTbTriggers[tbTriggerIndex] != null)
            {
                playerTbTriggers[tbTriggerIndex].gameObject.SetActive(true);
                playerTbTriggers[tbTriggerIndex].DisplayThoughtBubble();
            }
        }

        // Advances even when the slot is missing or out of range, so each call uses up one slot.
        tbTriggerIndex++;
    }

    /// <summary>
    /// Plays the animation of the object through animation event
    /// </summary>
    public void PlayAnimation(string name, int layer)
    {
        // Always restarts the clip from its beginning on the given layer.
        anim.Play(name, layer, 0f);
    }

    public void SlimeBloodSplatter(Vector3 dir)
    {

    }
}
