/*
 * Toggles an airlock between its entered and exited animator states each time the player enters
 * its trigger, playing a transition sound. SetState shows an on or off sprite on each door and
 * gates the trigger, which only acts while on. Save records the current configuration. Load snaps
 * back to it with the instant animator triggers and no sound, so a checkpoint restore doesn't
 * replay the transition.
 */
using UnityEngine;

public class AirlockBeh : MonoBehaviour
{
    public bool startingInsideAirlockZone = false;
    public Sprite onSprite;
    public Sprite offSprite;
    public SpriteRenderer[] doorSR;
    public float airlockAnimSpeed = 1f;
    public float inputDisableTime = 0.2f;


    /// <summary>
    /// Gates the trigger; SetState keeps it in step with the door sprites.
    /// </summary>
    bool state = true;
    Animator anim;
    /// <summary>
    /// True while the airlock is in its entered configuration; each player trigger entry flips it.
    /// </summary>
    bool curConfig = false;
    bool initialised = false;
    AudioSource AS;
    bool saved = false;
    bool savedCurState = false;

    private void Awake() {
        // The AudioSource is only added here, so the sound in SetConfig depends on Awake having
        // run.
        if ( !initialised ) {
            AS = gameObject.AddComponent<AudioSource>();
            Initialise();
        }
    }

    private void Initialise() {

        anim = gameObject.GetComponent<Animator>();
        anim.speed = airlockAnimSpeed;
        SetConfigInstant( startingInsideAirlockZone );
        initialised = true;
    }


    private void OnTriggerEnter2D( Collider2D col ) {
        if ( state && col.gameObject.tag == "Player" ) {
            // Input is disabled for inputDisableTime as the transition begins.
            InputBeh.IB.DisableInputForTime( inputDisableTime );
            SetConfig( !curConfig );
        }
    }
    public void SetState( bool newState ) {
        state = newState;
        foreach ( SpriteRenderer sr in doorSR ) {
            if ( state ) {
                sr.sprite = onSprite;
            }
            else {
                sr.sprite = offSprite;
            }
        }
    }
    private void SetConfig( bool newConfig ) {
        curConfig = newConfig;
        AS.PlayOneShot( AudioMan.AM.airlockTransition, AudioMan.AM.airlockTransitionVol );
        if ( curConfig ) {
            anim.SetTrigger( "AirlockEntered" );
        }
        else {
            anim.SetTrigger( "AirlockExited" );
        }
    }

    private void SetConfigInstant( bool newState ) {
        curConfig = newState;
        if ( curConfig ) {
            anim.SetTrigger( "AirlockEnteredInstant" );
        }
        else {
            anim.SetTrigger( "AirlockExitedInstant" );
        }
    }
    public void Save() {
        // Save and Load initialise on demand, so the animator and a starting configuration exist
        // even when they're called before Awake.
        if ( !initialised ) {
            Initialise();
        }
        savedCurState = curConfig;
        saved = true;
    }
    public void Load() {
        if ( !initialised ) {
            Initialise();
        }
        // Nothing happens until Save has run once. A configuration that already matches is left
        // alone, so no trigger fires.
        if ( saved ) {
            if ( curConfig != savedCurState ) {
                SetConfigInstant( savedCurState );
            }
        }
    }
}
