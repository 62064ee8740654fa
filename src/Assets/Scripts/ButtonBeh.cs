/*
 * A latching button that flips on or off when the player or a pickable hits it hard enough from
 * the right direction, at most once per buttonCooldown seconds. Each change sends SetState to
 * every target, by broadcast or by SendMessage. The powerLines get SetState only while the
 * animator is in Idle. Two audio sources play the click and the charge clip, pitched by onPitch or
 * offPitch. Save and Load keep just the on/off state.
 */
using System;
using UnityEngine;

public class ButtonBeh : MonoBehaviour
{
    public GameObject[] targets;
    public GameObject powerLines;
    public bool startOn;
    private bool state;
    private float lastPress;
    public float pressVel = 4;
    public float pressVectorMinDot = 0.5f;
    public bool broadcastToTargets = true;
    public float buttonCooldown = 1;

    public float onPitch = 1;
    public float offPitch = 0.6f;

    private Animator anim;
    private GameObject player;
    
    private bool initialised = false;

    private AudioSource AS;
    private AudioSource AS2;
    public float soundRadius = 4;
    public float soundOuterRadiusMulti = 5;

    private bool saved = false;
    private bool savedState;

    public bool State
    {
        get { return state; }
    }

    void Awake()
    {
        if (!initialised)
            Initialise();
    }

    void Initialise()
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

            SetButtonState(startOn, false);
            initialised = true;
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // lastPress is set on every state change, including the silent one in Initialise, so hits
        // are ignored for buttonCooldown seconds after any change.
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
        // A press needs a speed of at least pressVel and a direction close to -transform.right,
        // with a dot product above pressVectorMinDot. With 0.5 the direction must be less than 60
        // degrees off, so a hit at speed 5 straight along -right counts but one 70 degrees off
        // does not.
        if (vel.magnitude >= pressVel && Vector2.Dot(-transform.right, vel.normalized) > pressVectorMinDot)
        {
            SwitchState();
        }
    }


    void SwitchState()
    {
        SetButtonState(!state, true);
    }

    void SetButtonState(bool newState, bool playSound)
    {
        // In Idle the instant triggers fire with no sound, even if the state is unchanged.
        // Otherwise an animated trigger fires only on a real change, and sounds play only if
        // playSound is true.
        if (newState != state || anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                if (newState)
                {
                    anim.SetTrigger("OnInstant");
                }
                else
                {
                    anim.SetTrigger("OffInstant");
                }
            }
            else if (newState)
            {
                anim.SetTrigger("On");
                if (playSound)
                {
                    AS.pitch = onPitch;
                    AS2.pitch = onPitch;
                    AS.PlayOneShot(AudioMan.AM.button, AudioMan.AM.buttonVol);
                    AS2.PlayOneShot(AudioMan.AM.buttonChargeUp, AudioMan.AM.buttonChargeUpVol);
                }
            }
            else
            {
                anim.SetTrigger("Off");
                if (playSound)
                {
                    AS.pitch = offPitch;
                    AS2.pitch = offPitch;
                    AS.PlayOneShot(AudioMan.AM.button, AudioMan.AM.buttonVol);
                    AS2.PlayOneShot(AudioMan.AM.buttonChargeDown, AudioMan.AM.buttonChargeDownVol);
                }
            }
        }
        state = newState;

        SetTargetStates(state);

        // Power lines are updated here only from Idle. The int is turned back into a bool with
        // Convert.ToBoolean, so 0 is off and any other value is on.
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            SetPowerlineStates(Convert.ToInt32(state));

        lastPress = Time.time;
    }

    /// <summary>
    /// Like SetButtonState, but it always uses the instant triggers, plays no sound and fires only
    /// when the state actually changes.
    /// </summary>
    void SetStateInstant(bool newState)
    {
        if (newState != state)
        {
            if (newState)
            {
                anim.SetTrigger("OnInstant");
            }
            else
            {
                anim.SetTrigger("OffInstant");
            }
        }
        state = newState;

        SetTargetStates(state);

        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            SetPowerlineStates(Convert.ToInt32(state));

        lastPress = Time.time;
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

    public void SetPowerlineStates(int newStateInt)
    {
        bool newState = Convert.ToBoolean(newStateInt);
        powerLines.BroadcastMessage("SetState", newState, SendMessageOptions.DontRequireReceiver);
    }
    
    public void Save()
    {
        if (!initialised)
            Initialise();

        savedState = state;

        saved = true;
    }

    public void Load()
    {
        if (!initialised)
            Initialise();

        if (saved)
        {
            // Restores through SetButtonState with sound off, so targets and the cooldown
            // timestamp are refreshed as for any silent change.
            SetButtonState(savedState, false);
        }
    }
}
