/*
 * Runs the finale cutscene as a chain of coroutines, each started by its own public method. Start
 * sets up shared state: the player object, the main camera, a 3D audio source on the crane, the
 * looping reactor hum and the starting thruster and visibility setup. Most steps wait on timers,
 * play thought bubbles or animations and end by showing the next of playerTBs, indexes 0 through
 * 6. The last step runs on its own from the crane to the credits. Movement, zoom and fades all
 * lerp from a start value by elapsed time over a duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinaleBeh : MonoBehaviour {

    [Header("Player")]
    public PlayerAnimationBeh playerAnimBeh;
    public Animator anim;
    public Animator playerAnim;
    /// <summary>
    /// World units per second. The walk time to posPlayerMarker is derived from it, so longer
    /// distances take longer at the same pace.
    /// </summary>
    public float posPlayerSpeed = 5f;
    public float alarmDelay = 0.5f;
    public float postAlarmDelay = 0.5f;
    public float reactorDisableDelay = 2f;

    public float switchToAlienControlPanelDelay = 1f; // delay after "we did it"
    public float alienCPMessageDelay = 1f;
    public float alienCPMessageTime = 2f;
    public float delayBetweenCPAlienMessages = 0.8f;
    public float leaveCPDelay = 1f;

    public float returnToPlayerTBDelay = 1f;

    public float waitAtDoorDelay = 0.5f;
    public float moveIntoRoomTime = 2f;
    public float alienSpeakDelay = 0.4f;
    public float delayBetweenAlienTBs = 0.5f;
    public float craneAnimationDelay = 1.5f;
    public float playerNoDelay = 1.5f;
    public float freezeMistTime = 3f;

    /// <summary>
    /// Crane audio plays at full volume inside soundRadius and falls off linearly to silence at
    /// soundRadius times soundOuterRadiusMulti: with 4 and 5, silence starts at 20 units.
    /// </summary>
    public float soundRadius = 4;
    public float soundOuterRadiusMulti = 5;

    public float tubeMoveDelay = 1.5f;
    public float tubeMoveToTime = 2f;

    public float playerSuckUpDelay = 0.5f;
    public float playerSuckUpTime = 1f;
    public float playerSuckUpRotSpeed = 90f;
    /// <summary>
    /// Fraction of the suck-up move after which the player sprite starts spinning.
    /// </summary>
    public float rotateFracPercent = 0.3f;

    public float fadeOutDelay = 3f;
    public float fadeTime = 2f;
    public float blackTime = 1f;
    public float camYOffset = 0.5f;
    public float camZoomedInSize = 3f;
    public float camZoonedOutSize = 7f;
    public float camZoomDelay = 3f;
    public float camZoomTime = 1f;
    public float camPostZoomDelay = 2f;
    /// <summary>
    /// Orthographic size the zoom-out must pass before the reactor comes back on. With the defaults
    /// of 3 to 7 over 1 second, 4 is passed after about 0.25 seconds.
    /// </summary>
    public float camZoomTurnOnReatorSize = 4f;

    public GameObject playerHangingBrain;
    public SpriteRenderer wires;
    public Sprite playerHangingWires;
    public SpriteRenderer[] oldCoreRensToDisable;
    public SwitchBeh reactorSwitch;

    public Transform posPlayerMarker;
    public GameObject[] alarms;
    public ThoughtBubbleTrigger[] playerTBs;
    public ParticleSystem energyCoreParticle;
    public ParticleSystem energyShieldParticle;

    [Header("Alien Control Panel")]
    public GameObject alienWindowScene;
    public Camera alienControlDeskCam;
    /// <summary>
    /// Set to Camera.main in Initialise. The desk camera swap and all later camera moves and zooms
    /// use it.
    /// </summary>
    private Camera playerCam;
    public AlienBeh alienCP1;
    public AlienBeh alienCP2;
    public string alienCP1Message;
    public string alienCP2Message;

    [Header("Wait At Door")]
    public Transform doorCamMarker;
    public Transform centralCamMarker;
    public AlienBeh mainAlien1;
    public AlienBeh mainAlien2;
    public Transform mainAlienParent;
    public GameObject[] alienFlyThrusters;
    public GameObject[] alienHoverThrusters;
    public GameObject[] doors;
    public float doorOpenDelay;
    public Transform alienMoveToMarker;
    public ThoughtBubbleTrigger[] mainAlien1TBs;
    public ThoughtBubbleTrigger[] mainAlien2TBs;

    [Header("Crane Scene")]
    public ParticleSystem freezeMist;
    public GameObject freezeCrane;
    /// <summary>
    /// Created at runtime on freezeCrane rather than assigned in the inspector.
    /// </summary>
    private AudioSource AS;
    public Sprite frozenSprite;
    public SpriteRenderer deadSpriteRen;
    public GameObject playerVisuals;

    [Header("Suck Up")]
    public GameObject suctionTube;
    public Transform tubeMoveToMarker;
    public Transform playerMoveToMarker;
    public Parallaxing parallaxEffect;

    private bool initialised;
    private GameObject player;


    [Header("Hook Up")]
    public AudioSource coreAS;
    /// <summary>
    /// Used both as the hum fade-out time in TurnOffReactorCo and as the fade-in time when the
    /// reactor restarts.
    /// </summary>
    public float coreASFadeOutTime;

    [Header("Outro TB")]
    public CanvasGroup outroTBCanvasGroup;
    public float outroTBFadeTime = 0.5f;
    public float outroTBDisplayTime = 6f;

    // Use this for initialization
    void Start() {
        Initialise();
    }

    /// <summary>
    /// The initialised flag makes repeat calls do nothing, so the one-time setup runs once.
    /// </summary>
    void Initialise() {
        if (!initialised) {
            player = GameObject.FindGameObjectWithTag("Player");
            playerCam = Camera.main;
            // Replaces any inspector value with this object's own Animator. The ExtendCrane and
            // RetractCrane triggers are sent to it.
            anim = gameObject.GetComponent<Animator>();
            alienControlDeskCam.gameObject.SetActive(false);
            alienWindowScene.SetActive(false);
            outroTBCanvasGroup.alpha = 0f;

            // Linear rolloff with spatialBlend 1 makes the freeze-jet sound fully positional
            // around the crane.
            AS = freezeCrane.AddComponent<AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            // The hum starts at the volume from AudioMan. Every later fade lerps coreAS.volume
            // from or toward that level.
            coreAS.clip = AudioMan.AM.reactorHum;
            coreAS.volume = AudioMan.AM.reactorHumVol;
            coreAS.Play();

            // Aliens start in hover. AliensEnterCo switches to the fly thrusters only while they
            // move into the room.
            foreach (GameObject g in alienFlyThrusters) {
                g.SetActive(false);
            }
            foreach (GameObject g in alienHoverThrusters) {
                g.SetActive(true);
            }

            // The hanging brain and both main aliens stay hidden until their steps turn them on.
            playerHangingBrain.SetActive(false);
            mainAlien1.gameObject.SetActive(false);
            mainAlien2.gameObject.SetActive(false);

            initialised = true;
        }
    }

    /// <summary>
    /// newState is ignored, so any SetState call starts the finale.
    /// </summary>
    public void SetState(bool newState) {
        StartCoroutine(TriggerFinaleCo());
    }

    IEnumerator TriggerFinaleCo() {
        // disable controls
        PlayerBeh.PB.SetVelocity(Vector2.zero, 0f);
        InputBeh.IB.SetInputEnabled(false);
        HUDMan.HM.SetRadialEnergyBarTransparent(true);
        HUDMan.HM.SetDisplayHud(false, true);

        // position player    
        float posPlayerTime = Vector3.Distance(player.transform.position, posPlayerMarker.position) / posPlayerSpeed;
        Vector3 startPos = player.transform.position;
        float startTime = Time.time;

        // Vector3.Lerp clamps frac to 1, so the position ends exactly on the marker and the loop
        // stops. If the player already stands there, the loop is skipped.
        while (player.transform.position != posPlayerMarker.position) {
            float frac = (Time.time - startTime) / posPlayerTime;
            player.transform.position = Vector3.Lerp(startPos, posPlayerMarker.position, frac);
            yield return null;
        }

        playerAnimBeh.anim.SetTrigger("Right");

        InputBeh.IB.SetInputEnabled(false);
        yield return new WaitForSeconds(alarmDelay);

        // activate alarms
        foreach (GameObject a in alarms)
            a.SendMessage("SetState", true, SendMessageOptions.DontRequireReceiver);

        yield return new WaitForSeconds(postAlarmDelay);
        // The first player thought bubble ends this step.
        playerTBs[0].DisplayThoughtBubble();
    }

    public void TurnOffReactor() {
        StartCoroutine(TurnOffReactorCo());
    }

    /// <summary>
    /// Stops both particle systems and their children, then fades the hum from whatever volume it
    /// has down to 0 over coreASFadeOutTime.
    /// </summary>
    public IEnumerator TurnOffReactorCo() {
        yield return new WaitForSeconds(reactorDisableDelay);
        energyCoreParticle.Stop(true);
        energyShieldParticle.Stop(true);

        float startTime = Time.time;
        float startVol = coreAS.volume;

        // Mathf.Lerp clamps at 1, so the volume lands on 0 exactly and the loop ends.
        while (coreAS.volume != 0f) {
            float frac = (Time.time - startTime) / coreASFadeOutTime;
            coreAS.volume = Mathf.Lerp(startVol, 0, frac);
            yield return null;
        }
    }

    // read alien control panel
    public void SwitchToAlienControlDesk() {
        StartCoroutine(SwitchToAlienControlDeskCo());
    }
    /// <summary>
    /// With the defaults, the desk view lasts 1 + 2 + 0.8 + 2 = 5.8 seconds: a lead-in, the first
    /// message, a gap, then the second message. After that come 2 more seconds before playerTBs[1].
    /// </summary>
    public IEnumerator SwitchToAlienControlDeskCo() {
        yield return new WaitForSeconds(switchToAlienControlPanelDelay);

        // The player camera is turned off before the desk camera is turned on, so only one of them
        // renders the view.
        playerCam.gameObject.SetActive(false);
        alienWindowScene.SetActive(true);
        alienControlDeskCam.gameObject.SetActive(true);

        yield return new WaitForSeconds(alienCPMessageDelay);
        alienCP1.InitThoughtBubble(alienCP1Message, alienCPMessageTime);
        yield return new WaitForSeconds(alienCPMessageTime);
        yield return new WaitForSeconds(delayBetweenCPAlienMessages);
        alienCP2.InitThoughtBubble(alienCP2Message, alienCPMessageTime);
        yield return new WaitForSeconds(alienCPMessageTime);

        // Reverses the swap so the player camera is the only active one again.
        alienWindowScene.SetActive(false);
        alienControlDeskCam.gameObject.SetActive(false);
        playerCam.gameObject.SetActive(true);

        yield return new WaitForSeconds(leaveCPDelay);

        yield return new WaitForSeconds(returnToPlayerTBDelay);
        playerTBs[1].DisplayThoughtBubble();

    }

    public void AliensEnter() {
        StartCoroutine(AliensEnterCo());
    }

    /// <summary>
    /// Shows both aliens, pins the camera at the door, opens the doors, then glides the camera and
    /// the alien group in together before the first alien speaks.
    /// </summary>
    public IEnumerator AliensEnterCo() {
        mainAlien1.gameObject.SetActive(true);
        mainAlien2.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        // Camera tracking is turned off first so the manual camera positions below are not
        // overridden.
        playerAnimBeh.CamTrackPlayer = false;
        playerAnimBeh.ResetCamera();
        playerCam.transform.position = doorCamMarker.position;
        yield return new WaitForSeconds(waitAtDoorDelay);
        foreach (GameObject d in doors)
            d.SendMessage("SetState", true, SendMessageOptions.DontRequireReceiver);
        yield return new WaitForSeconds(doorOpenDelay);

        //move camera to center view

        float startTime = Time.time;
        float frac = 0;
        // The alien group's start is captured after the doors open. The door camera marker, not
        // the camera's current position, is the start of the camera lerp.
        Vector3 alienStartingPos = mainAlienParent.position;
        foreach (GameObject g in alienHoverThrusters) {
            g.SetActive(false);
        }
        foreach (GameObject g in alienFlyThrusters) {
            g.SetActive(true);
        }

        // One frac drives both lerps, so the camera and the aliens arrive together after
        // moveIntoRoomTime. The loop ends on the camera reaching centralCamMarker.
        while (playerCam.transform.position != centralCamMarker.position) {
            frac = (Time.time - startTime) / moveIntoRoomTime;
            playerCam.transform.position = Vector3.Lerp(doorCamMarker.position, centralCamMarker.position, frac);
            mainAlienParent.transform.position = Vector3.Lerp(alienStartingPos, alienMoveToMarker.position, frac);

            yield return null;
        }

        foreach (GameObject g in alienHoverThrusters) {
            g.SetActive(true);
        }
        foreach (GameObject g in alienFlyThrusters) {
            g.SetActive(false);
        }

        // Alarms that were started in TriggerFinaleCo are asked to stop once the aliens have
        // arrived.
        foreach (GameObject g in alarms)
            g.SendMessage("RequestStop", SendMessageOptions.DontRequireReceiver);

        //alert of power outage      
        yield return new WaitForSeconds(alienSpeakDelay);
        ThoughtBubbleTrigger tb = mainAlien1TBs[0];

        // Each message is shown for its display time, plus delayBetweenAlienTBs before the next
        // one. With times of 2 and 3 and the default 0.5 gap, that is 2.5 + 3.5 = 6 seconds.
        // displayTimes needs at least as many entries as messages.
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien1.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }

        yield return new WaitForSeconds(alienSpeakDelay);

        playerTBs[2].DisplayThoughtBubble();
    }

    public void AliensPart1() {
        StartCoroutine(AliensPart1Co());
    }

    /// <summary>
    /// Plays mainAlien1TBs[1] and then mainAlien2TBs[0], with alienSpeakDelay pauses around them,
    /// then shows playerTBs[3].
    /// </summary>
    public IEnumerator AliensPart1Co() {

        yield return new WaitForSeconds(alienSpeakDelay);

        ThoughtBubbleTrigger tb = mainAlien1TBs[1];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien1.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }

        yield return new WaitForSeconds(alienSpeakDelay);

        yield return new WaitForSeconds(alienSpeakDelay);
        tb = mainAlien2TBs[0];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien2.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }
        yield return new WaitForSeconds(alienSpeakDelay);

        playerTBs[3].DisplayThoughtBubble();
    }

    public void AliensPart2() {
        StartCoroutine(AliensPart2Co());
    }

    /// <summary>
    /// Plays mainAlien1TBs[2] and then mainAlien2TBs[1] in the same pattern, then shows
    /// playerTBs[4].
    /// </summary>
    public IEnumerator AliensPart2Co() {

        yield return new WaitForSeconds(alienSpeakDelay);

        ThoughtBubbleTrigger tb = mainAlien1TBs[2];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien1.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }

        yield return new WaitForSeconds(alienSpeakDelay);

        tb = mainAlien2TBs[1];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien2.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }
        yield return new WaitForSeconds(alienSpeakDelay);

        playerTBs[4].DisplayThoughtBubble();
    }

    public void AliensPart3() {
        StartCoroutine(AliensPart3Co());
    }

    /// <summary>
    /// Plays mainAlien1TBs[3] and then mainAlien2TBs[2], then shows playerTBs[5].
    /// </summary>
    public IEnumerator AliensPart3Co() {

        yield return new WaitForSeconds(alienSpeakDelay);

        ThoughtBubbleTrigger tb = mainAlien1TBs[3];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien1.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }
        yield return new WaitForSeconds(alienSpeakDelay);

        tb = mainAlien2TBs[2];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien2.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }

        yield return new WaitForSeconds(alienSpeakDelay);

        playerTBs[5].DisplayThoughtBubble();
    }

    public void AliensPart4() {
        StartCoroutine(AliensPart4Co());
    }

    /// <summary>
    /// Runs the last dialogue, alternating mainAlien1TBs[4], mainAlien2TBs[3], mainAlien1TBs[5] and
    /// mainAlien2TBs[4]. It then carries on through the freeze, the suck-up, the reactor restart
    /// and the credits, with no further trigger needed.
    /// </summary>
    public IEnumerator AliensPart4Co() {
        yield return new WaitForSeconds(alienSpeakDelay);

        ThoughtBubbleTrigger tb = mainAlien1TBs[4];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien1.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }

        yield return new WaitForSeconds(alienSpeakDelay);

        tb = mainAlien2TBs[3];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien2.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }

        yield return new WaitForSeconds(alienSpeakDelay);

        tb = mainAlien1TBs[5];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien1.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }

        yield return new WaitForSeconds(alienSpeakDelay);

        tb = mainAlien2TBs[4];
        for (int i = 0; i < tb.messages.Length; ++i) {
            mainAlien2.InitThoughtBubble(tb.messages[i], tb.displayTimes[i]);
            yield return new WaitForSeconds(tb.displayTimes[i] + delayBetweenAlienTBs);
        }

        yield return new WaitForSeconds(alienSpeakDelay);

        // craneAnimationDelay is split in two so the player's thought bubble appears halfway
        // through the crane extending.
        anim.SetTrigger("ExtendCrane");
        yield return new WaitForSeconds(craneAnimationDelay * 0.5f);
        playerTBs[6].DisplayThoughtBubble();
        yield return new WaitForSeconds(craneAnimationDelay * 0.5f);
        HUDMan.HM.HideThoughtBubble(false);
        freezeMist.Play();
        AS.PlayOneShot(AudioMan.AM.freezeJet, AudioMan.AM.freezeJetVol);

        //wait for freeze
        yield return new WaitForSeconds(freezeMistTime * 0.5f);
        // The swap to the frozen sprite happens halfway through the mist, while it still covers
        // the change.
        deadSpriteRen.sprite = frozenSprite;
        playerVisuals.SetActive(false);
        yield return new WaitForSeconds(freezeMistTime * 0.5f);
        freezeMist.Stop();

        //move crane away
        yield return new WaitForSeconds(tubeMoveDelay * 0.5f);
        anim.SetTrigger("RetractCrane");
        yield return new WaitForSeconds(tubeMoveDelay * 0.5f);

        //move up tube host
        float startTime = Time.time;
        // The tube rises from its current position to tubeMoveToMarker over tubeMoveToTime. The
        // clamped lerp ends it exactly on the marker.
        Vector3 startPos = suctionTube.transform.position;

        while (suctionTube.transform.position != tubeMoveToMarker.position) {
            float frac = (Time.time - startTime) / tubeMoveToTime;
            suctionTube.transform.position = Vector3.Lerp(startPos, tubeMoveToMarker.position, frac);
            yield return null;
        }

        yield return new WaitForSeconds(playerSuckUpDelay);

        // Kinematic stops physics from moving the player, so the scripted lift below controls the
        // position alone. Parallax is disabled for the same stretch.
        player.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        parallaxEffect.enabled = false;

        // move up
        startTime = Time.time;
        startPos = player.transform.position;

        while (player.transform.position != playerMoveToMarker.position) {
            float frac = (Time.time - startTime) / playerSuckUpTime;
            player.transform.position = Vector3.Lerp(startPos, playerMoveToMarker.position, frac);

            // Spinning starts only once frac passes rotateFracPercent. With a 1 second lift, 0.3
            // and 90 degrees per second, it spins for about 0.7 seconds, roughly 63 degrees.
            if (frac > rotateFracPercent) {
                deadSpriteRen.transform.Rotate(Vector3.forward * playerSuckUpRotSpeed * Time.deltaTime);

            }
            yield return null;
        }

        yield return new WaitForSeconds(fadeOutDelay);

        // The scene is rebuilt below only after the fade has had fadeTime to finish, so the swap
        // happens behind the load screen.
        HUDMan.HM.FadeInLoadScreen(fadeTime);
        yield return new WaitForSeconds(fadeTime);

        //do setup for next one
        foreach (SpriteRenderer s in oldCoreRensToDisable) {
            s.enabled = false;
        }

        // Shows the hanging brain and its wires, and hides the tube and both aliens for the
        // closing shot.
        playerHangingBrain.SetActive(true);
        wires.sprite = playerHangingWires;
        suctionTube.SetActive(false); //off

        mainAlien1.gameObject.SetActive(false);
        mainAlien2.gameObject.SetActive(false);

        Vector3 pos = playerHangingBrain.transform.position;
        // Centres the camera above the brain by camYOffset at z of -10 and zooms in, ready for the
        // zoom-out.
        playerCam.transform.position = new Vector3(pos.x, pos.y + camYOffset, -10);
        playerCam.orthographicSize = camZoomedInSize;

        HUDMan.HM.DisplayLoadingScreenForTime(blackTime, false, true, fadeTime);
        playerAnim.SetTrigger("FinaleClose");
        yield return new WaitForSeconds(blackTime);

        // do a cool little thing
        yield return new WaitForSeconds(camZoomDelay);

        // zoom out, at minZoom turn on particle
        bool activatedParticles = false;
        startTime = Time.time;
        // Zooms out from camZoomedInSize to camZoonedOutSize over camZoomTime. The clamped lerp
        // lands on the end size exactly.
        while (playerCam.orthographicSize != camZoonedOutSize) {
            float frac = (Time.time - startTime) / camZoomTime;
            playerCam.orthographicSize = Mathf.Lerp(camZoomedInSize, camZoonedOutSize, frac);

            // The activatedParticles flag makes the reactor restart happen only once, on the first
            // frame the size passes camZoomTurnOnReatorSize.
            if (playerCam.orthographicSize > camZoomTurnOnReatorSize && !activatedParticles) {
                activatedParticles = true;
                // turn on reactor
                reactorSwitch.targets = new GameObject[0];
                reactorSwitch.SetSwitchDirection(true);
                // The hum fades back in over coreASFadeOutTime. It runs alongside the zoom rather
                // than blocking it.
                StartCoroutine(FadeInReactorHum(coreASFadeOutTime));

                energyCoreParticle.Play(true);
                energyShieldParticle.Play(true);
            }
            yield return null;
        }

        // broadcast level complete
        GameMan.GM.LevelComplete();

        // wait a while
        yield return new WaitForSeconds(camPostZoomDelay);

        //after level complete fadeout                   
        AudioMan.AM.FadeOutMainTheme(fadeTime * 2);
        AudioMan.AM.FadeOutAmbience(fadeTime * 2);
        StartCoroutine(FadeOutReactorHum(fadeTime * 2));

        //fadein load screen                    
        HUDMan.HM.FadeInLoadScreen(2);
        // Waits three fadeTimes, covering the two-fadeTime audio fades plus extra.
        yield return new WaitForSeconds(fadeTime * 3);

        //cool thing over
        AudioMan.AM.FadeInCreditsTheme(fadeTime);
        // Reports 100 as the achievement progress once the sequence reaches this point.
        SocialMan.ProgressAchievement(SocialMan.THANKS_FOR_COMING_INDEX, 100);
        yield return new WaitForSeconds(fadeTime);

        HUDMan.HM.DisplayCredits();
    }

    public void DisplayFinalTB() {
        StartCoroutine(DisplayFinalTBCo());
    }

    /// <summary>
    /// Fades the outro canvas group from 0 to 1 over outroTBFadeTime, holds it for
    /// outroTBDisplayTime, then fades it back to 0. With the defaults, that is 0.5 + 6 + 0.5 = 7
    /// seconds.
    /// </summary>
    IEnumerator DisplayFinalTBCo() {
        float startTime = Time.time;
        while (outroTBCanvasGroup.alpha != 1) {
            float frac = (Time.time - startTime) / outroTBFadeTime;
            outroTBCanvasGroup.alpha = Mathf.Lerp(0f, 1f, frac);
            yield return null;
        }

        yield return new WaitForSeconds(outroTBDisplayTime);

        startTime = Time.time;
        while (outroTBCanvasGroup.alpha != 0) {
            float frac = (Time.time - startTime) / outroTBFadeTime;
            outroTBCanvasGroup.alpha = Mathf.Lerp(1f, 0, frac);
            yield return null;
        }
    }

    /// <summary>
    /// Starts from the current volume, so it can begin partway through another fade and still end
    /// at 0.
    /// </summary>
    IEnumerator FadeOutReactorHum(float fadeTime) {
        float startTime = Time.time;
        float startVol = coreAS.volume;

        while (coreAS.volume != 0) {
            float frac = (Time.time - startTime) / fadeTime;
            coreAS.volume = Mathf.Lerp(startVol, 0, frac);
            yield return null;
        }
    }

    /// <summary>
    /// Lerps from 0, not from the current volume, up to AudioMan's reactor hum level over fadeTime.
    /// </summary>
    IEnumerator FadeInReactorHum(float fadeTime) {
        float startTime = Time.time;

        while (coreAS.volume != AudioMan.AM.reactorHumVol) {
            float frac = (Time.time - startTime) / fadeTime;
            coreAS.volume = Mathf.Lerp(0, AudioMan.AM.reactorHumVol, frac);
            yield return null;
        }
    }
}
