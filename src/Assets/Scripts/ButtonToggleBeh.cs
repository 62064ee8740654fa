/*
 * A timed button. A hard enough hit switches it away from startingState, and a countdown switches
 * it back after activeTime seconds, ticking and toggling the power-line colour during the last
 * flashTime seconds. The ButtonReturn clip is slowed to span the active time, and a press during
 * it restarts the countdown and jumps the press-down clip to the matching point. Save records
 * whether it is pressed, the time left and the return clip's progress, and Load rebuilds the
 * countdown from them.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ObjectPersistence))]
public class ButtonToggleBeh : MonoBehaviour
{
    public GameObject[] targets;
    public GameObject powerLines;
    public bool startingState;
    private float lastPress;
    private bool pressed = false;

    public bool broadcastToTargets = true;
    public float pressVel = 4;
    public float pressVectorMinDot = 0.5f;
    public float buttonCooldown = 1;
    public float activeTime = 6;
    public float flashTime = 2;
    public float flashRate = 5;

    public float onPitch = 1;
    public float offPitch = 0.6f;

    private Animator anim;
    private GameObject player;
    bool state;
    
    public bool log = false;
    bool initialised = false;
    int numFlashes;

    private AudioSource AS;
    private AudioSource AS2;
    public float soundRadius = 4;
    public float soundOuterRadiusMulti = 5;

    //data to save
    private bool saved = false;
    private bool savedPressed;
    private float savedRemPressedTime;
    private float savedAnimTime;

    public bool State
    {
        get { return state; }
    }

    void Awake()
    {
        if (!initialised)
            Initialise();
    }

    private void Initialise()
    {
        if (!initialised)
        {
            AS = gameObject.AddComponent <AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            AS2 = gameObject.AddComponent <AudioSource>();
            AS2.loop = false;
            AS2.playOnAwake = false;
            AS2.spatialBlend = 1;
            AS2.rolloffMode = AudioRolloffMode.Linear;
            AS2.minDistance = soundRadius;
            AS2.maxDistance = soundRadius * soundOuterRadiusMulti;


            anim = gameObject.GetComponent<Animator>();
            player = GameObject.FindGameObjectWithTag("Player");

            state = startingState;
            SetButtonState(state);

            // Rounds flashTime to an odd whole number of flashRate periods. With the defaults, 2 /
            // 5 truncates to 0, which becomes 1, so flashTime becomes 5. activeTime (6) is raised
            // only if it is shorter than that, and the colour is toggled an odd number of times.
            numFlashes = (int)(flashTime / flashRate);
            if (numFlashes % 2 == 0)
                numFlashes++;
            flashTime = numFlashes * flashRate;

            if (flashTime > activeTime)
                activeTime = flashTime;

            initialised = true;
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (Time.time - lastPress > buttonCooldown)
        {
            if (col.gameObject.tag == "Player")
            {
                CheckButtonPress(PlayerBeh.PB.LastVel);
            }
            else if (col.gameObject.tag == "Pickable")
            {
                CheckButtonPress(col.gameObject.GetComponent<PickableBeh>().LastVel);
            }
        }
    }

    public void CheckButtonPress(Vector2 vel)
    {
        if (vel.magnitude >= pressVel && Vector2.Dot(-transform.right, vel.normalized) > pressVectorMinDot)
        {
            Press();
        }
    }


	void Update () 
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("ButtonReturn"))
        {
            // Slows the animator while in ButtonReturn: with activeTime 6 the speed is 1/6, so the
            // clip runs six times longer.
            anim.speed = 1/activeTime;
        }
        else
        {
            anim.speed = 1;
        }
        
	}

    void Press()
    {
        // A press mid-return mirrors the progress: if ButtonReturn is 30% through, ButtonPressDown
        // starts at 0.7.
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("ButtonReturn"))
        {
            AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
            float animTime = 1 - stateInfo.normalizedTime;
            anim.Play("ButtonPressDown", -1, animTime);
        }
        else
            anim.SetTrigger("Pressed");

        pressed = true;
        // Any running countdown is stopped before the new one starts, so each press restarts the
        // full timer.
        StopAllCoroutines();
        SetButtonState(!startingState);
        StartCoroutine(StartCountdown(activeTime));
        lastPress = Time.time;
    }

    IEnumerator StartCountdown(float totalTime)
    {
        int curNumFlashes = numFlashes;

        SetPowerlineStates(!startingState);

        // With the defaults, 6 minus 5 leaves a 1 second wait, then one flash and a 5 second wait,
        // so the button flips back after 6 seconds. When less time remains than flashTime, as
        // after a Load, flashes are dropped and the count kept odd. For example, totalTime 3 gives
        // 1 - (int)(2/5) = 1 flash.
        if(totalTime - flashTime > 0)
        {
            yield return new WaitForSeconds(totalTime - flashTime);
        }
        else
        {
            curNumFlashes -= (int)((flashTime - totalTime) / flashRate);
            if (curNumFlashes % 2 == 0)
                curNumFlashes++;
        }

        for(int i = 0; i < curNumFlashes; i++)
        {
            TogglePowerLineColor();
            AS.PlayOneShot(AudioMan.AM.timerButtonTick, AudioMan.AM.timerButtonTickVol);
            yield return new WaitForSeconds(flashRate);
        }
        
        pressed = false;

        // Ends by inverting the current state, which after a press returns it to startingState.
        SetButtonState(!state);
    }



    /// <summary>
    /// Every change, including the one in Initialise, notifies targets and power lines and plays
    /// the click and charge clips.
    /// </summary>
    void SetButtonState(bool newState)
    {
        state = newState;          

        SetTargetStates(state);
        SetPowerlineStates(state);

        if (state)
        {
            AS.pitch = onPitch;
            AS2.pitch = onPitch;
            AS.PlayOneShot(AudioMan.AM.button, AudioMan.AM.buttonVol);
            AS2.PlayOneShot(AudioMan.AM.buttonChargeUp, AudioMan.AM.buttonChargeUpVol);
        }
        else
        {
            AS.pitch = offPitch;
            AS2.pitch = offPitch;
            AS.PlayOneShot(AudioMan.AM.button, AudioMan.AM.buttonVol);
            AS2.PlayOneShot(AudioMan.AM.buttonChargeDown, AudioMan.AM.buttonChargeDownVol);
        }
    }

    public void SetTargetStates(bool newState)
    {
        for (int i = 0; i < targets.Length; i++)
        {
            if (broadcastToTargets)
                targets[i].BroadcastMessage("SetState", newState, SendMessageOptions.DontRequireReceiver);
            else
                targets[i].SendMessage("SetState", newState, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SetPowerlineStates(bool newState)
    {
        powerLines.BroadcastMessage("SetTimerState", newState, SendMessageOptions.DontRequireReceiver);
    }

    private void TogglePowerLineColor()
    {
        powerLines.BroadcastMessage("ToggleColor", SendMessageOptions.DontRequireReceiver);
    }

    public void Save()
    {
        if (!initialised)
            Initialise();

        if (pressed)
        {
            savedPressed = true;
            // Remaining time is activeTime minus the time since the press. The animation progress
            // is read only while in ButtonReturn.
            savedRemPressedTime = activeTime - (Time.time - lastPress);
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("ButtonReturn"))
            {
                savedAnimTime = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
            }

        }
        else
            savedPressed = false;

        saved = true;
    }

    public void Load()
    {
        if (!initialised)
            Initialise();

        if (saved)
        {
            if (savedPressed)
            {
                anim.Play("ButtonReturn", -1, savedAnimTime);
                pressed = true;
                StopAllCoroutines();
                SetButtonState(!startingState);
                StartCoroutine(StartCountdown(savedRemPressedTime));
                // lastPress is back-dated so that the elapsed time, and so a later Save, match the
                // restored remaining time.
                lastPress = Time.time - (activeTime - savedRemPressedTime);
            }
            else
            {
                // When the button is not pressed, a return clip in progress is jumped to its end
                // and the button is set back to startingState.
                if (anim.GetCurrentAnimatorStateInfo(0).IsName("ButtonReturn"))
                {
                    anim.Play("ButtonReturn", -1, 1);
                }

                StopAllCoroutines();
                SetButtonState(startingState);
            }
        }
    }
}
