using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//This class is the Tractor Beam behaviour. It pulls or pushes objects along it's z axis at a set rate whilst keeping them aligned with the middle of the beam, based on it's direction. The beam handles the pulling forces,
//while the tractor switch on either end of the beam handle which direction the beam is going. To turn the beam off, the switch should be ignored rather than the tractor beam object itself, as it handles all of the forces
//for the ingoing objects.
public class TractorBeamBeh : MonoBehaviour {

    //
    // PROPERTIES
    //

    //the lever mechanism that controls the direction of the beam
    public TractorSwitchBeh tractorSwitch;

    //the particle beam that shows the player where the tractor beam area actually is. It should extend as far as the exit end, but the width of the beam doesn't matter because it's a little push on aggregate
    //the particle beam should be looped rather than all on the x axis at the same time.
    public ParticleSystem particles;

    //the destination tractor to help define the field of the beam
    public Transform destTractor;

    //the sprite of the beam itself
    public Transform field;

    //Does the beam start reversed?
    public bool startReversed;

    //width of the beam itself in Unity units
    public float beamWidth = 0.8f;

    //the force at which objects are aligned to the center of the beam (perpendicular axis in local space)
    public float alignmentForce = 1;

    //just in case objects in the beam become unstable, objects are only aligned if they are a particular distance from where they should be, then they stop being aligned.
    public float minAlignmentDis = 0.25f;

    //the force along the beam (forward axis in local space)
    public float tractorForce = 1;

    //the velocity multiplier upon entering the beam for the objects
    public float velMulti = 0.25f;

    //the max speed of objects in the beam from the tractor force (might cause issues)
    public float tractorSpeed = 6;

    //how long the beam should wait to get going with it's forces (avoids explosion / stumble effects)
    public float beamForceDelay = 1;

    //particle effect beam controller
    public float numBeamParticlesPerUnitHeight = 10;

    //the sprites that can be flipped between when sending it on and off
    public Sprite onSprite, offSprite;

    //the sprite renderers of both of the switches so we can update them
    public SpriteRenderer srOrig, srDest;

    //the audiosource that represnets the beam itself
    private AudioSource AS;

    //the rate of change for the sound from off to on
    public float fadeVolumeRate = 0.01f;

    //the speed that the above rate is applied
    public float fadeVolumeTick = 0.1f;

    //
    // PRIVATE MEMBERS
    //

    //whether the gameobject reacts to player input
    private bool state = true;

    //whether the beam direction is reversed or not
    private bool reversed = false;

    //whether the game object has been initialised from awake
    private bool initialised = false;

    //the trigger box describing the area which catches objects influenced by the beam
    private BoxCollider2D triggerBox;

    //the list of all pickables currently in the beam
    List<PickableBeh> pickablesInBeam = new List<PickableBeh>();

    //the list of all colliders in the trigger currently (to make removing the player or beam state easier)
    List<GameObject> objectsInBeam = new List<GameObject>();

    //whether to allow the forces from the beam onto the intruder to happen at all
    private bool shouldForce = true;

    //return whether the beam is on or not
    public bool State
    {
        get { return state; }
    }

    public bool Reversed
    {
        get { return reversed; }
    }

    void Awake()
    {
        Initialise();
    }

    /// <summary>
    /// Guarded so SetState and SetDirection can run it before Awake, and the AudioSource is added
    /// only once.
    /// </summary>
    private void Initialise()
    {
        if (!initialised)
        {

            //set up the AS
            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = true;
            AS.playOnAwake = false;
            AS.clip = AudioMan.AM.tractorBeamHum;
            // Starts silent. FadeVolume raises it when the player enters.
            AS.volume = 0;
            AS.Play();


            //Initialise the physical beam behaviour
            InitialiseBeam();

            //Set the direction/orientation of it based on which tractor beam it is (set to false by default for now)
            //a beam with no switch is always on
            if (tractorSwitch == null || (tractorSwitch!=null && !tractorSwitch.gameObject.activeInHierarchy))
            {
                // With an active switch, the direction comes from the switch's own Initialise
                // through SetSwitchDirection. SetDirection takes "forward", so this leaves
                // reversed equal to startReversed.
                SetDirection(!startReversed);
            }
            
            initialised = true;
        }
    }

    //FixedUpdate is the physical behaviour that pushes or pulls objects along the z-axis towards a certain point. This is done by adding a minor tweak on
    //the velocity in an additive manner. 
    private void FixedUpdate()
    {

        // Collected and removed after the loop, because changing objectsInBeam inside the foreach
        // throws. Only one respawning player is handled per step.
        GameObject playerToRemove = null;

        //do gravity updates on all objects that are in the trigger once per physics update
        foreach (GameObject obj in objectsInBeam)
        {
            // A respawning player gets no force and is dropped from the beam.
            if (obj.tag == "Player" && PlayerBeh.PB.IsRespawning)
            {
                playerToRemove = obj;
            }
            else
            {
                SimulateBeam(obj);
            }
        }

        if (playerToRemove != null)
        {
            RemovePlayerFromBeam(playerToRemove);
        }

    }

    private void OnTriggerEnter2D(Collider2D col)
    {

        if (col.gameObject.tag == "Player")
        {

            objectsInBeam.Add(col.gameObject);

            // Gravity stays off until ResetGravity runs on exit, removal or switch-off. The entry
            // speed is then scaled by velMulti, so 8 units/s at 0.25 becomes 2.
            PlayerBeh.PB.SetGravityScale(0);
            PlayerBeh.PB.SetTractorBeam(true, gameObject);

            //add a multiplier to the velocity that the object comes in with
            col.gameObject.GetComponent<Rigidbody2D>().velocity *= velMulti;

            //set the ssopund
            StopAllCoroutines();
            // The StopAllCoroutines above cancels a running fade-out and any StopForceForTime, so
            // shouldForce has to be set back to true here.
            shouldForce = true;
            StartCoroutine(FadeVolume(true));

        }

        if (col.gameObject.tag == "Pickable")
        {
            // Pickable-tagged objects must carry PickableBeh and Rigidbody2D.
            PickableBeh pb = col.gameObject.GetComponent<PickableBeh>();
            Rigidbody2D rb = col.gameObject.GetComponent<Rigidbody2D>();
            

            //set a bool indicating to the player that they're in the beam
            pb.SetTractorBeam(true, gameObject);

            //add it as something in the beam (bool in the beam then we have to undo all of this stuff)
            pickablesInBeam.Add(pb);
            objectsInBeam.Add(col.gameObject);

            rb.gravityScale = 0;

            //add a multiplier to the velocity that the object comes in with
            rb.velocity *= velMulti;

        }

    }

    //quick removal of the player (for animation purposes)
    public void RemovePlayerFromBeam(GameObject player)
    {

        PlayerBeh.PB.ResetGravity();
        PlayerBeh.PB.SetTractorBeam(false, null);

        if (objectsInBeam.Contains(player))
        {
            objectsInBeam.Remove(player);
        }

        StopAllCoroutines();
        shouldForce = true;
        StartCoroutine(FadeVolume(false));

    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.tag == "Player")
        {

            PlayerBeh.PB.ResetGravity();
            PlayerBeh.PB.SetTractorBeam(false, null);

            if (objectsInBeam.Contains(col.gameObject))
            {
                objectsInBeam.Remove(col.gameObject);
            }

            StopAllCoroutines();
            shouldForce = true;
            StartCoroutine(FadeVolume(false));

        }

        if (col.gameObject.tag == "Pickable")
        {
            PickableBeh pb = col.gameObject.GetComponent<PickableBeh>();
            Rigidbody2D rb = col.gameObject.GetComponent<Rigidbody2D>();
            

            pb.SetTractorBeam(false, null);

            //remove it from the list (it's really useful to chnnge this back at the end if this is being disabled).
            if (objectsInBeam.Contains(col.gameObject))
            {
                objectsInBeam.Remove(col.gameObject);
            }

            if (pickablesInBeam.Contains(pb))
            {
                pickablesInBeam.Remove(pb);
            }

            //reset the gravity scale if it's not being moved (could create weird behaviour otherwise).
            if (!pb.BeingMoved)
            {
                // Only uncarried pickables get gravityScale 1 here.
                rb.gravityScale = 1;
            }

        }

    }

    //fading the volume in and out over time for the beam itself
    private IEnumerator FadeVolume(bool fadeIn)
    {

        if (fadeIn)
        {
            while (AS.volume < AudioMan.AM.tractorBeamHumVol)
            {
                // Steps by fadeVolumeRate every fadeVolumeTick seconds, so 0.01 and 0.1 take 5
                // seconds to reach 0.5. MoveTowards stops exactly on the target, so the loop ends.
                AS.volume = Mathf.MoveTowards(AS.volume, AudioMan.AM.tractorBeamHumVol, fadeVolumeRate);
                yield return new WaitForSeconds(fadeVolumeTick);
            }
        }
        else
        {
            while (AS.volume > 0)
            {
                AS.volume = Mathf.MoveTowards(AS.volume, 0, fadeVolumeRate);
                yield return new WaitForSeconds(fadeVolumeTick);
            }
        
        }
        
    }


    //simualte the beam on the object in the beam
    private void SimulateBeam(GameObject obj)
    {

        //The alignment force is defined as a vector created by drawing a line from the object's point P to the 
        //line on local axis Z that represents the current vector that can be indicated by the tractor direction switch as the tractor axis
        //In this axis, the force is represented as a normalised vector opposite than the vector found in local space, multiplied by the force to apply
        //finally, if the vector is too small, the vector is 0 because it's pretty much already on the beam.
        Vector3 pos = transform.position + transform.TransformDirection(Vector2.up) * Vector2.Distance(transform.position, obj.transform.position);
        // pos is the point on the beam axis at the object's distance from the beam origin, not a
        // perpendicular projection. An object at local (3, 4) is 5 away, which gives (0, 5) and a
        // pull towards (-3, 1).
        Vector3 align;
        // Within minAlignmentDis the alignment is zero, so objects near the axis are not nudged
        // back and forth.
        if (Vector3.Distance(pos, obj.transform.position) > minAlignmentDis)
        {
            align = (pos - obj.transform.position).normalized;
        }
        else
        {
            align = Vector3.zero;
        }

        //Tractor force is defined as the North direction of this tractor beam, impacted on the side that the player has enabled in the beam that the player is choosing.
        Vector2 tForceDir;
        if (!reversed)
        {
            tForceDir = transform.up;
        }
        else
        {
            tForceDir = -transform.up;
        }

        Rigidbody2D rb = obj.GetComponent<Rigidbody2D>();

        //steamroll in a force for the player
        if (obj.tag == "Player" && shouldForce)
        {
            // Only the player is gated by shouldForce. Its forces scale with its mass, so its
            // acceleration does not depend on that mass. A zero align stays zero when normalised.
            rb.AddForce(align.normalized * alignmentForce * PlayerBeh.PB.GetMass());
            rb.AddForce(tForceDir.normalized * tractorForce * PlayerBeh.PB.GetMass());

            // The cap applies to total speed, including the player's own movement.
            if (rb.velocity.magnitude > tractorSpeed)
            {
                rb.velocity = rb.velocity.normalized * tractorSpeed;
            }
        }

        //steam roll in a force for the objects
        if (obj.tag == "Pickable")
        {
            PickableBeh pb = obj.GetComponent<PickableBeh>();
            // Carried pickables are left alone.
            if (!pb.BeingMoved)
            {
                rb.AddForce(align.normalized * alignmentForce);
                rb.AddForce(tForceDir.normalized * tractorForce);

                if (rb.velocity.magnitude > tractorSpeed)
                {
                    rb.velocity = rb.velocity.normalized * tractorSpeed;
                }
            }
                
        }

    }

    private void InitialiseBeam()
    {
        
        //the vertical parameter is boss here so we update it before anything else so the box is uniformly defined. We can automate it for all three child objects so that everything moves apart and back together
        //without butchering the boxcollider's bounds. I define the horizontal position as 0f so that the alignment distance script doesn't barf up unforseen positions in local space. The width and the length
        //of the beam can come later for differently shaped beams to cater to all game design mechanics.
        Vector2 beamBoxPos = destTractor.transform.localPosition;
        // Snaps the far end onto the local up axis so the beam runs straight along transform.up.
        // For example, (0.3, 6) becomes (0, 6).
        destTractor.transform.localPosition = new Vector3(0f, beamBoxPos.y, 0f);

        //define the trigger box, add it if there's no reference to it already.
        if (triggerBox == null)
        {
            triggerBox = field.gameObject.AddComponent<BoxCollider2D>();
        }

        


        //define the width of it, set vertical is trigger to true and shut off the sprite renderer so that it's not visible
        triggerBox.isTrigger = true;

        //get the distance between the tractor beam and the destination tractor
        float dis = Vector2.Distance(gameObject.transform.position, destTractor.transform.position);

        //turn on the texture renderer
        field.gameObject.GetComponent<SpriteRenderer>().enabled = true;




        //set the scale so that the image isn't stretched (out or up)
        field.localScale = new Vector2(beamWidth, dis);

        // dis is a world distance used as a local length and offset, so the field spans both ends
        // when this object is unscaled. With dis 6 it is centred at y 3.
        beamBoxPos = field.localPosition;

        //there are issues with the scaling here but that just then makes the beams look like complete shit when scaled down, let's just not do that pls. also scale the position of the thing up to
        //offset the origin issue that just appears
        field.localPosition = new Vector2(0, dis * 0.5f);

        initialised = true;


        //if reversed, the particles come out um, backwards. simulate with positive or negative speed, depending on the direction.
        if (!reversed)
        {
            // When called from Initialise, reversed is still false here. SetDirection sets the
            // final sign afterwards.
            particles.startSpeed = 1;
        }
        else
        {
            particles.startSpeed = -1;
        }

        //update the particle startlifetime so that it's stretched along the entire thing
        Vector3 origScale = particles.transform.localScale;
        // The particle z scale follows the beam length.
        particles.transform.localScale = new Vector3(origScale.x, origScale.y, destTractor.localPosition.y);

        //also the emission scale needs to be set to the same as the trigger box scale regarding this
        Vector3 origPos = particles.transform.localPosition;
        particles.transform.localPosition = new Vector3(origPos.x, destTractor.transform.localPosition.y / 2, origPos.z);

        //set the emission rate

        ParticleSystem.EmissionModule em = particles.emission;
        // Emission scales with length: 6 units at 10 per unit gives 60 particles per second.
        em.rate = new ParticleSystem.MinMaxCurve(dis * numBeamParticlesPerUnitHeight);


    }

    //function for simple flipping of the beam direction outside of the widget
    public void SwitchDirection()
    {
        SetDirection(!reversed);
    }

    //function for the switch widget direction updates and otherwise
    public void SetDirection(bool newState)
    {
        Initialise();
        // newState true means pushing along transform.up.
        reversed = !newState;

        if (!reversed)
        {
            particles.startSpeed = 1;
        }
        else
        {
            particles.startSpeed = -1;
        }
    }

    //start the delay
    public void StartForceDelay()
    {
        // Pauses force on the player only. Entering or leaving the beam cancels the pause.
        StartCoroutine(StopForceForTime(beamForceDelay));
    }

    //delay the tractor beam influence on objects already in it. make this type of thing modular i guess?
    public IEnumerator StopForceForTime(float delay)
    {
        shouldForce = false;
        yield return new WaitForSeconds(delay);
        shouldForce = true;
    }

    public void SetState(bool newState)
    {

        Initialise();

        state = newState;

        //enable or disable certain components based on the new state (state needs to check if it's active!)

        //component 1: the particles of the beam.
        particles.gameObject.SetActive(state);

        //component 2: enable the trigger box of the tractor beam.
        triggerBox.enabled = state;

        //component 3: enable the actual beam itself.
        field.gameObject.SetActive(state);


        if (state)
        {
            srDest.sprite = onSprite;
            srOrig.sprite = onSprite;
        }
        else
        {
            srDest.sprite = offSprite;
            srOrig.sprite = offSprite;


            //if the player's in the beam when it's turned off, make sure they get poped out pls
            if (PlayerBeh.PB.InTractorBeam && PlayerBeh.PB.CurBeam==gameObject)
            {
                // Released only if this is the player's current beam, so another beam holding the
                // player is left alone.
                PlayerBeh.PB.ResetGravity();
                PlayerBeh.PB.SetTractorBeam(false, null);
                StartCoroutine(FadeVolume(false));
            }
            
            foreach (PickableBeh temp in pickablesInBeam)
            {
                temp.SetTractorBeam(false, null);
                if (!temp.BeingMoved)
                {
                    temp.ResetGravity();
                }
            }

            // Emptied so that objects still inside get no force until they enter again.
            pickablesInBeam.Clear();
            objectsInBeam.Clear();

        }

        //if the lever exists, at least update it
        if (tractorSwitch != null)
        {
            // Indicators are refreshed only while the switch is active.
            if (tractorSwitch.gameObject.activeInHierarchy)
            {
                tractorSwitch.UpdateIndicators();
            }
        }
        

    }

    //public functions

    //toggle just swaps the state
    public void ToggleState()
    {
        SetState(!state);
    }


}
