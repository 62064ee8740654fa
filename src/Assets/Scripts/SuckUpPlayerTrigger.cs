/*
 * Runs a trap that captures the player and carries them along a spline. Entering the trigger
 * starts a coroutine that removes input and gravity, pulls the player onto splineMover and damps
 * their velocity. It then parents the player to the mover, starts the spline follower and a timed
 * spin, and schedules a release. The release unparents the player, restores control and launches
 * them downward; one second later the collision blocker is enabled. SetState, reached by name
 * through SwitchBeh's SendMessage, toggles the trigger, the lights and the gas. Load stops the
 * stored coroutines and restores the starting setup.
 */
using UnityEngine;
using System.Collections;
using SplineTool;

public class SuckUpPlayerTrigger : MonoBehaviour {

    public Spline suckUpSpline;

    public BoxCollider2D trigger;
    public BoxCollider2D releaseColBlocker;

    public Transform splineMover;
    public MoveObject moveObjBeh;

    public FollowSpline followSplineBeh;

    public SpriteRenderer redLightRen;
    public SpriteRenderer greenLightRen;

    public ParticleSystem gas;

    public float moveToSplineSpeed = 5.0f;
    public float velReduceSpeed = 10.0f;
    public float releaseTime = 10.0f;
    public float rotTime = 8.0f;
    public float rotSpeed = 30.0f;

    private GameObject player;
    /// <summary>
    /// Remembers the switch-set enable state so that Load can restore the trigger after a capture
    /// has disabled it.
    /// </summary>
    private bool state;

    private IEnumerator SuckUpPlayerCo;
    private IEnumerator ReleaseAfterTimeCo;
    private IEnumerator RotateForTimeCo;

    private Vector3 splineMoverStartPos;
    private Quaternion playerStartRot;

    void Start () {
        player = GameObject.FindGameObjectWithTag ("Player");
        playerStartRot = player.transform.rotation;
        state = trigger.enabled;

        releaseColBlocker.enabled = false;

        // Every coroutine field holds an enumerator from the start, so Load can stop them even
        // before any capture has happened.
        SuckUpPlayerCo = SuckUpPlayer ();
        ReleaseAfterTimeCo = ReleasePlayerAfterTime ();
        RotateForTimeCo = RotateForTime ();

        splineMoverStartPos = splineMover.position;
	}

    void OnTriggerEnter2D (Collider2D col) {
        if (col.tag == "Player") {
            // A new enumerator is created for each entry because a finished iterator cannot be
            // restarted. Storing it lets Load stop this exact run.
            SuckUpPlayerCo = SuckUpPlayer ();
            StartCoroutine (SuckUpPlayerCo);
        }
    }
	
    private void SetState (bool newState) {
        state = newState;
        trigger.enabled = state;
        greenLightRen.enabled = state;
        redLightRen.enabled = !state;

        if (state) {
            gas.Play ();
        } else {
            gas.Stop ();
        }
    }

    IEnumerator SuckUpPlayer() {
        trigger.enabled = false;

        InputBeh.IB.SetInputEnabled (false);
        HUDMan.HM.SetRadialEnergyBarTransparent (true);
        PlayerBeh.PB.SetGravityScale (0.0f);
        HUDMan.HM.CancelAllThoughtBubbles (false);

        // MoveTowards lands exactly on the target once the target is within one step, which ends
        // this loop.
        while (player.transform.position != splineMover.position) {
            player.transform.position = Vector3.MoveTowards (player.transform.position, splineMover.position, moveToSplineSpeed*Time.deltaTime);
            // The Rigidbody velocity is damped to zero at the same time, so physics does not carry
            // the player away while they are being pulled in.
            PlayerBeh.PB.Rb.velocity = Vector2.MoveTowards (PlayerBeh.PB.Rb.velocity, Vector2.zero, velReduceSpeed*Time.deltaTime);
            yield return null;
        }

        RotateForTimeCo = RotateForTime();
        StartCoroutine (RotateForTimeCo);

        // Parenting and then zeroing the local position makes the player ride exactly on the mover
        // as the spline follower moves it.
        player.transform.SetParent (splineMover);
        player.transform.localPosition = Vector3.zero;
        PlayerBeh.PB.SetCollisionEnabled (false);
        followSplineBeh.StartMoving (0, 0, 0.0f, false);

        ReleaseAfterTimeCo = ReleasePlayerAfterTime();
        StartCoroutine (ReleaseAfterTimeCo);
    }

    IEnumerator ReleasePlayerAfterTime() {
        yield return new WaitForSeconds (releaseTime);
        player.transform.SetParent (null);
        followSplineBeh.Stop ();
        InputBeh.IB.SetInputEnabled (true); 
        HUDMan.HM.SetRadialEnergyBarTransparent (false);
        PlayerBeh.PB.SetCollisionEnabled (true);
        PlayerBeh.PB.SetGravityScale (1.0f);
        // The player is released moving downward at the speed of moveObjBeh.
        PlayerBeh.PB.Rb.velocity = Vector3.down * moveObjBeh.speed;
        yield return new WaitForSeconds (1.0f);
        // The blocker is enabled only one second after release, so it does not collide with the
        // player still leaving the spline.
        releaseColBlocker.enabled = true;
    }

    IEnumerator RotateForTime() {
        PlayerBeh.PB.LockRot = false;

        float startTime = Time.time;
        while (Time.time - startTime < rotTime) {
            player.transform.Rotate (-Vector3.forward * rotSpeed * Time.deltaTime);
            yield return null;
        }

        // After rotTime seconds the rotation snaps back to the one saved in Start, and rotation is
        // locked again.
        player.transform.rotation = playerStartRot;
        PlayerBeh.PB.LockRot = true;
    }

    public void Load() {
        // The coroutines are stopped first so that none of them can reapply capture or release
        // effects after the reset below.
        if (SuckUpPlayerCo != null) StopCoroutine (SuckUpPlayerCo);
        if (ReleaseAfterTimeCo != null) StopCoroutine (ReleaseAfterTimeCo);
        if (RotateForTimeCo != null) StopCoroutine (RotateForTimeCo);

        player.transform.rotation = playerStartRot;
        PlayerBeh.PB.LockRot = true;
        releaseColBlocker.enabled = false;
        // The trigger goes back to the last state from SetState, not to its value in Start.
        trigger.enabled = state;
        followSplineBeh.Stop ();

        splineMover.position = splineMoverStartPos;
    }
}
