/*
 * Moves a crusher head between bottomHeight and topHeight in local space, inside one endless
 * coroutine started in Initialise. At either end it can pause through PauseForTime, which zeroes
 * speed and the hum, then flips direction when the wait ends. The pillar under the head is either
 * resized every frame or sized once to the full top height. SetState freezes or resumes movement
 * and toggles the Deadly tag. Save and Load snapshot the head position, direction, speed and
 * remaining pause. An impact sound plays at each end except the first one reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrusherBeh : MonoBehaviour {

    public bool log = false;
    public bool updatePillarEveryFrame = false;

    public float topHeight = 3f;
    public float bottomHeight = 0f;
    public float normalSpeed = 3f;
    public float startDelay = 0f;
    public bool pauseAtTop = false;
    public bool pauseAtBottom = false;
    public float topPauseTime = 1f;
    public float bottomPauseTime = 1f;
    public GameObject pillar;
    public GameObject head;
    public GameObject killTrigger;

    public float zeroGravForceMulti = 5f;

    public float soundRadius = 4f;
    public float soundOuterRadiusMulti = 5f;

    bool goingUp = true;
    bool state = true;
    bool hazardous = true;
    bool touchingKillTrigger = false;

    Vector3 startPos;
    Vector3 endPos;

    /// <summary>
    /// Holds the current pause coroutine so Load can stop it. Initialise assigns an unstarted one
    /// so the reference is never null.
    /// </summary>
    IEnumerator pauseCo;
    IEnumerator moveCo;

    float lastYPos;

    bool startDelayFin = false;
    /// <summary>
    /// Swallows the first impact sound, whichever end the head reaches first.
    /// </summary>
    bool startSoundIgnore = true;

    TiledSpriteRenderer tsr;
    float speed;

    float startingTime;
    bool initialised = false;

    bool beenActive = false;

    float firstActiveTime;

    bool waiting = false;
    float startedWaiting;
    float waitTime;

    AudioSource AS;
    AudioSource AS2;

    bool saved = false;
    Vector3 savedHeadPos;
    bool savedGoingUp;
    bool savedWaiting;
    float savedWaitTime;
    float savedSpeed;

    public bool TouchingKillTrigger {
        set {
            touchingKillTrigger = value;
        }
    }

    public bool GoingUp {
        get {
            return goingUp;
        }
    }

    public float Speed {
        get {
            return speed;
        }
    }

    private void Awake() {
        if (!initialised ) Initialise();
    }

    private void Initialise() {

        // Clamps so the bottom is never above the top. With top 3 and bottom 5, both become 3.
        if (bottomHeight > topHeight) {
            bottomHeight = topHeight;
        }

        pauseCo = PauseForTime(0);
        startingTime = Time.time;
        startPos = Vector3.up * bottomHeight;
        endPos = Vector3.up * topHeight;
        tsr = pillar.GetComponent<TiledSpriteRenderer>();

        speed = normalSpeed;

        // A kill trigger that is inactive at setup makes the crusher harmless for good. SetState
        // then never retags the head.
        if (!killTrigger.activeInHierarchy) {
            hazardous = false;
            head.tag = "Untagged";
        }

        AS = head.AddComponent<AudioSource>();
        AS.loop = true;
        AS.playOnAwake = false;
        AS.clip = AudioMan.AM.crusherMoving;
        AS.volume = AudioMan.AM.crusherMovingVol;
        AS.spatialBlend = 1;
        AS.rolloffMode = AudioRolloffMode.Linear;
        AS.minDistance = soundRadius;
        AS.maxDistance = soundRadius * soundOuterRadiusMulti;
        AS.Play();

        AS2 = head.AddComponent<AudioSource>();
        AS2.loop = false;
        AS2.playOnAwake = false;
        AS2.spatialBlend = 1;
        AS2.rolloffMode = AudioRolloffMode.Linear;
        AS2.minDistance = soundRadius;
        AS2.maxDistance = soundRadius * soundOuterRadiusMulti;

        // Without per-frame updates, the pillar is sized once to reach the top position.
        if (!updatePillarEveryFrame) SetPillarMaximum();
        moveCo = Move();
        StartCoroutine(moveCo);
        initialised = true;
    }

    void Update() {

        if (updatePillarEveryFrame)
            UpdatePillar();
    }

    void UpdatePillar() {

        Vector3 pos = head.transform.localPosition;
        // Places the pillar below the head. With the head at y 3, the pillar centre is at -2.5 and
        // its height is 4.
        float yPos = pos.y * 0.5f * -1 - 1;
        pillar.transform.localPosition = new Vector3(pos.x, yPos, pos.z);
        tsr.size = new Vector2(tsr.size.x, head.transform.localPosition.y + 1);
        pillar.GetComponent<BoxCollider2D>().size = pillar.GetComponent<TiledSpriteRenderer>().size;
    }

    void SetPillarMaximum() {

        float pos = topHeight;
        tsr.size = new Vector2(tsr.size.x, topHeight);
        Vector3 headPos = head.transform.localPosition;
        // With topHeight 3, the pillar is 3 tall and centred at y -2.
        pillar.transform.localPosition = new Vector3(headPos.x, -(pos * 0.5f) - 0.5f, headPos.z);
        pillar.GetComponent<BoxCollider2D>().size = pillar.GetComponent<TiledSpriteRenderer>().size;
    }

    /// <summary>
    /// Runs every frame for the object's lifetime. While state is false or startDelay has not
    /// elapsed, the head stays where it is. SetState(true) resets startingTime, so the delay
    /// applies again after each re-enable.
    /// </summary>
    IEnumerator Move() {

        while (true) {

            if (state) {
                if (Time.time - startingTime > startDelay) {

                    lastYPos = head.transform.localPosition.y;

                    if (goingUp) {

                        // MoveTowards returns the target once within one step, which makes the
                        // exact equality check below reliable. The Vector2 result also sets local
                        // x and z to 0.
                        head.transform.localPosition = Vector2.MoveTowards(head.transform.localPosition, endPos, Time.deltaTime * speed);

                        if (head.transform.localPosition == endPos) {

                            if (pauseAtTop) {
                                // While paused, the head sits at the end and re-enters this branch
                                // each frame. The waiting flag stops another pause from starting.
                                if (!waiting) {
                                    pauseCo = PauseForTime(topPauseTime);
                                    StartCoroutine(pauseCo);
                                }
                            } else {
                                if (!startSoundIgnore) {
                                    AS2.PlayOneShot(AudioMan.AM.crusherImpact, AudioMan.AM.crusherImpactVol);
                                } else {
                                    startSoundIgnore = false;
                                }

                                // With no pause, direction flips on the same frame the end is
                                // reached.
                                goingUp = !goingUp;
                            }
                        }

                    } else {

                        head.transform.localPosition = Vector2.MoveTowards(head.transform.localPosition, startPos, Time.deltaTime * speed);

                        if (head.transform.localPosition == startPos) {

                            if (pauseAtBottom) {
                                if (!waiting) {
                                    pauseCo = PauseForTime(bottomPauseTime);
                                    StartCoroutine(pauseCo);
                                }
                            } else {
                                if (!startSoundIgnore) {
                                    AS2.PlayOneShot(AudioMan.AM.crusherImpact, AudioMan.AM.crusherImpactVol);
                                } else {
                                    startSoundIgnore = false;
                                }

                                goingUp = !goingUp;
                            }
                        }
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Plays the impact sound, or uses up the first-sound skip. It then zeroes speed and hum volume
    /// and records the start and duration for Save. After the wait, speed returns to normalSpeed
    /// and direction flips.
    /// </summary>
    IEnumerator PauseForTime(float time) {

        if (!startSoundIgnore) {
            AS2.PlayOneShot(AudioMan.AM.crusherImpact, AudioMan.AM.crusherImpactVol);
        } else {
            startSoundIgnore = false;
        }

        float tempSpeed = 0;
        tempSpeed = normalSpeed;
        speed = 0;
        AS.volume = 0;
        waiting = true;
        startedWaiting = Time.time;
        waitTime = time;
        yield return new WaitForSeconds(time);
        AS.volume = AudioMan.AM.crusherMovingVol;
        speed = tempSpeed;
        goingUp = !goingUp;
        waiting = false;
    }

    void CorrectPositionAfterWait(float timeInac) {

        float travelDistance = timeInac * Time.deltaTime * speed;

        Vector3 localPos = head.transform.localPosition;
        float yPos = localPos.y;
        if (goingUp)
            yPos += travelDistance;
        else
            yPos -= travelDistance;

        head.transform.localPosition = new Vector3(localPos.x, yPos, localPos.z);
    }

    /// <summary>
    /// Re-enabling restarts the startDelay timer. The tag changes only on hazardous crushers.
    /// </summary>
    public void SetState(bool newState) {

        state = newState;

        if (state) {
            startingTime = Time.time;

            if (hazardous) head.tag = "Deadly";
        } else {
            if (hazardous) head.tag = "Untagged";
        }
    }

    public void ToggleState() {

        SetState(!state);
    }

    public void Save() {

        if (!initialised) Initialise();

        // Saved in world space, while movement works in local space.
        savedHeadPos = head.transform.position;
        savedGoingUp = goingUp;

        savedSpeed = speed;


        if (waiting) {
            savedWaiting = true;
            // Remaining pause time. A 1 s pause saved 0.3 s in stores 0.7 s.
            savedWaitTime = startedWaiting + waitTime - Time.time;
        } else {
            savedWaiting = false;
        }

        saved = true;
    }

    public void Load() {

        if (!initialised) Initialise();

        if (saved) {
            head.transform.position = savedHeadPos;
            // Stops a running pause so it cannot flip direction after the restore.
            if (pauseCo != null) StopCoroutine(pauseCo);
            goingUp = savedGoingUp;

            if (savedWaiting) {
                // Resumes the pause for the remaining time. This replays the impact sound unless
                // the first-sound skip is still pending.
                pauseCo = PauseForTime(savedWaitTime);
                StartCoroutine(pauseCo);
            } else {
                // No pause was saved, so movement resumes at once with the saved speed and full
                // hum volume.
                waiting = false;
                speed = savedSpeed;
                AS.volume = AudioMan.AM.crusherMovingVol;
            }

        }
    }

}
