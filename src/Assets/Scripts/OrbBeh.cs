/*
 * Switches an orb pickable between present and absent while remembering the dispenser that
 * respawns it. SetOrbActive hides the orb, disables its collider, freezes it and marks its
 * PickableBeh dead, then asks the dispenser for a respawn. Save and Load restore presence,
 * cancelling a pending respawn when the saved orb was present.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(SpriteRenderer))]
public class OrbBeh : MonoBehaviour
{
    public OrbDispenserBeh dispenser;

    private SpriteRenderer sr;
    private Rigidbody2D rb;
    private CircleCollider2D col;

    private PickableBeh pickBeh;

    private bool initialised;

    private bool state = true;

    public bool State
    {
        get
        {
            return state;
        }
    }

    public OrbDispenserBeh Dispenser
    {
        get
        {
            return dispenser;
        }
    }

    private void Awake()
    {
        if (!initialised)
        {
            Initialise();
        }
    }

    private void Initialise()
    {
        if (!initialised)
        {
            initialised = true;
            sr = gameObject.GetComponent<SpriteRenderer>();
            rb = gameObject.GetComponent<Rigidbody2D>();
            col = gameObject.GetComponent<CircleCollider2D>();
            pickBeh = gameObject.GetComponent<PickableBeh>();
        }
    }

    public void SetDispenser(OrbDispenserBeh newDispenser)
    {
        dispenser = newDispenser;
    }

    public void RequestRespawn()
    {
        dispenser.RequestRespawn();
    }

    /// <summary>
    /// Deactivation first releases the orb from the player's grip, then requests a respawn only if
    /// a dispenser is linked.
    /// </summary>
    public void SetOrbActive(bool newState)
    {
        if (!initialised)
        {
            Initialise();
        }
        state = newState;
        pickBeh.Dead = !state;
        sr.enabled = state;
        col.enabled = state;
        if (!state)
        {
            rb.bodyType = RigidbodyType2D.Static;
            gameObject.GetComponent<PickableBeh>().CheckIfDroppedImmediately();
            if (dispenser != null)
            {
                RequestRespawn();
            }
        }
        else
        {
            rb.bodyType = RigidbodyType2D.Dynamic;
        }
    }

    private bool saved;
    private bool savedCharged;
    private bool savedState;

    public void Save()
    {
        if (!initialised)
        {
            Initialise();
        }
        // A dead pickable is saved as absent even if state still reads true.
        if (pickBeh.Dead)
        {
            savedState = false;
        }
        else
        {
            savedState = state;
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
            // An orb present now takes the saved state, and an absent saved state triggers a new
            // respawn request. An absent orb that was present at save is brought back and its
            // pending respawn cancelled; absent at both times leaves the pending respawn running.
            if (state)
            {
                SetOrbActive(savedState);
            }
            else
            {
                if (savedState)
                {
                    SetOrbActive(savedState);
                    if (dispenser != null)
                    {
                        dispenser.CancelRespawn();
                    }
                }
            }
        }
        // Runs whether or not a Save happened, so the pickable's own snapshot is applied on every
        // load.
        gameObject.GetComponent<PickableBeh>().Load();
    }
}
