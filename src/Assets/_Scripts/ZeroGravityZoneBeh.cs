using System.Collections.Generic;
using UnityEngine;

public class ZeroGravityZoneBeh : MonoBehaviour {

    //stored reference to the player 
    private GameObject player;

    private List<GameObject> objs;

    //boolean for initialisation for awake to execute before start/update in case.
    private bool initialised = false;

    //the time that this zone has been checked for bad stuff
    private float lastCheck = 0;

    //the rate at which a BC has to apply itself to the log list again for it to be removed if it shouldn't be in there anymore
    private float checkRate = 0.5f;

    /// <summary>
    /// objs is created here, so the trigger and OnDisable callbacks rely on Awake having run.
    /// </summary>
    private void Awake()
    {
        if (!initialised)
        {
            Initialise();
        }

        //init list
        objs = new List<GameObject>();
    }

    private void Initialise()
    {
        player = GameObject.FindGameObjectWithTag("Player");

        lastCheck = 0;

        initialised = true;
    }

    private void OnTriggerStay2D(Collider2D col)
    {
        // Only dynamic bodies are tracked. This runs on every physics step of overlap, so zero
        // gravity is reapplied if something else changes it.
        if (col.gameObject.GetComponent<Rigidbody2D>() != null)
        {
            if (col.gameObject.GetComponent<Rigidbody2D>().bodyType == RigidbodyType2D.Dynamic)
            {

                ZoneEntered(col.gameObject);

                //add it to the list of things that have been calculated for this frame
                if (!objs.Contains(col.gameObject))
                {
                    objs.Add(col.gameObject);
                }
            }

        }

    }

    void OnTriggerExit2D(Collider2D col)
    {
        // Player and Pickable exits are handled even if untracked. Other objects are handled only
        // if tracked.
        if (col.gameObject.tag == "Pickable" || col.gameObject.tag == "Player" || objs.Contains(col.gameObject))
        {
            ZoneExited(col.gameObject);

            //remove this thing
            if (objs.Contains(col.gameObject))
            {
                objs.Remove(col.gameObject);
            }
        }
    }

    private void ZoneEntered(GameObject target)
    {
        if (target != null)
        {
            if (target.tag == "Player")
            {
                PlayerBeh.PB.SetZeroGravZone(true);
            }
            else
            {
                Rigidbody2D trb = target.GetComponent<Rigidbody2D>();

                trb.gravityScale = 0;
            }
        }
        
    }

    private void ZoneExited(GameObject target)
    {
        // Unity's null check also catches destroyed objects, so stale list entries are skipped.
        if (target != null)
        {
            if (target.tag == "Player")
            {
                PlayerBeh.PB.SetZeroGravZone(false);
            }
            else
            {
                Rigidbody2D trb = target.GetComponent<Rigidbody2D>();

                // Always sets 1, not the scale held before entering.
                trb.gravityScale = 1;
            }
        }
        
    }

    /// <summary>
    /// Restores every tracked object and empties the list, so a re-enabled zone starts with none.
    /// </summary>
    void OnDisable()
    {
        if (!initialised)
        {
            Initialise();
        }

        foreach (GameObject obj in objs)
        {
            ZoneExited(obj);
        }
        objs.Clear();
    }
}
