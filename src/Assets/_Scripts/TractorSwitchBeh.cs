using UnityEngine;

//This class is a mechanism for the control lever that switches the directionality of the beam. It computes force against the object entering it at an angle from
//a lower bound of dot produce.
public class TractorSwitchBeh : MonoBehaviour {

    //
    // PROPERTIES
    //

    //the rate at which the lever can rotate index is an example (in seconds)
    //(could factor in a velocity t'erms in for a more interesting and complex interacktion)
    public float switchCooldown;

    //the value corresponding to how much of the object's velocity consists of it moving towards the player touching the rotation button
    //(for the lever, down is applied as -transform.up
    public float switchVel = 4;

    //the value that's the minimum for it to switch if the dot product of the velocity normalised and the direction is too small (the vector is too angled)
    public float switchVectorMinDot = 0.5f;

    //the tractor beam (the actual parent object) that is being influenced by it
    public TractorBeamBeh tractorBeam;

    //the segment of this object that rotates upon switching on and off
    public Transform lever;

    //the sprites and the sprite rednerer for the indication that the tractor beam is on
    public SpriteRenderer upIndicator, downIndicator;
    public Sprite indicatorOff, indicatorOn;

    //cached animator for setting the switch
    private Animator anim;

    //the state of this class (i.e. rotation mode: up or down
    private bool state = true;

    //whether the areas have been initialised yet
    private bool initialised;

    //references to the time since the last switch
    private float lastSwitch;

    //Whether this switch has been broken from either a save load state or external influence?
    public bool broken;

    //soujnd source for the switch
    private AudioSource AS;

    //the radius over which the hum is in hearing distance metres
    public float soundRadius = 4, soundOuterRadiusMulti = 5;

    //the saved state
    private bool saved, savedState;
    
    void Awake()
    {
        Initialise();
    }

    void Initialise()
    {
        if (!initialised)
        {

            //set up this class' AS
            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            // Fetched before SetSwitchDirection below, which reads the animator state.
            anim = gameObject.GetComponent<Animator>();

            //if reference for the tractb is null, give us an error and list the gameObject that's got the issue in it
            if (tractorBeam == null)
            {
                // Without a beam, direction and indicators are skipped, because SetSwitchDirection
                // and UpdateIndicators both dereference tractorBeam.
                Debug.LogError("Tractor Beam switch has no tractor beam behaviour assigned to it. Please assign one.");
            }
            else if (tractorBeam.startReversed)
            {
                // Switch state true means the beam is not reversed.
                SetSwitchDirection(false);
            }
            else
            {
                SetSwitchDirection(true);
            }

            if (tractorBeam != null)
            {
                UpdateIndicators();
            }

            initialised = true;
        }
    }


    // Update is called once per frame
    void Update () {

	}

    //switch the state using the functions for both direct switching and through collider interactions
    private void SwitchState()
    {
        SetSwitchDirection(!state);
    }

    public void SetSwitchDirection(bool newState)
    {
        
        //if the direction changes or if the switch was idle last frame, we can consider this a state change and we can update the sprite this one to the on one while the other goes off
        if (newState!=state || anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            // Sound and animation play only on a real change or when layer 0 is idle. State, beam
            // direction and lastSwitch update either way.
            AS.PlayOneShot(AudioMan.AM.tractorBeamSwitch, AudioMan.AM.tractorBeamSwitchVol);
            if (newState)
            {
                anim.SetTrigger("Up");
            }
            else
            {
                anim.SetTrigger("Down");
            }
            
        }

        state = newState;
        // lastSwitch is stamped on every call, including from Initialise and Load, so the press
        // cooldown restarts then too.
        tractorBeam.SetDirection(state);

        //update last switch value
        lastSwitch = Time.time;

    }

    //Checking if the lever in question is being pressed by the object in question (using their velocity
    public void CheckPress(Vector2 vel)
    {
        // Presses within switchCooldown seconds of the last switch, or while broken, are ignored.
        if (!broken && (Time.time - lastSwitch) > switchCooldown)
        {
            if (state)
            {
                // In the up state the hit must travel along -transform.up, and in the down state
                // along +up. With switchVel 4 and switchVectorMinDot 0.5 it needs at least 4
                // units/s within 60 degrees of that direction. A zero velocity normalises to zero
                // and fails.
                if (vel.magnitude >= switchVel && Vector2.Dot(-transform.up, vel.normalized) > switchVectorMinDot)
                {
                    SwitchState();
                }
            }
            else
            {
                if (vel.magnitude >= switchVel && Vector2.Dot(transform.up, vel.normalized) > switchVectorMinDot)
                {
                    SwitchState();
                }
            }
            
        }
    }

    public void UpdateIndicators()
    {
        if (tractorBeam.State)
        {
            if (tractorBeam.Reversed)
            {
                upIndicator.sprite = indicatorOff;
                downIndicator.sprite = indicatorOn;
            }
            else
            {
                upIndicator.sprite = indicatorOn;
                downIndicator.sprite = indicatorOff;
            }
        }
        else
        {
            upIndicator.sprite = indicatorOff;
            downIndicator.sprite = indicatorOff;
        }
    }

    //saving this particular object's state
    public void Save()
    {
        // Initialise runs first so the saved state reflects the beam's start direction.
        Initialise();
        savedState = state;
        saved = true;
    }

    //quick loading of this object's state
    public void Load()
    {
        if (!initialised)
        {
            Initialise();
        }
        // Calling Load before any Save leaves the switch unchanged.
        if (saved)
        {
            SetSwitchDirection(savedState);
        }
        
    }
}
