/*
 * Turns a tiled block into a launcher. While it is on, anything tagged Player or Pickable that
 * hits it is sent along the block's up direction at a speed scaled from its last velocity.
 * Initialise offsets the collider and spawns one particle system per tile. SetState switches the
 * sprite, particles and collider offset, and enables BasicBounceBeh only while the booster is off.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoosterBlockBeh : MonoBehaviour
{
    public GameObject particlesPrefab;
    public GameObject pParent;
    public Sprite onSprite;
    public Sprite offSprite;

    private AudioSource AS;
    bool initialised = false;

    TiledSpriteRenderer tsr;
    BasicBounceBeh bounceBeh;
    BoxCollider2D col;
    
    public float velMulti = 5;
    public float velCap = 12;

    public float soundRadius = 4;
    public float soundOuterRadiusMulti = 5;

    public float colOffset = 0.1f;

    public float inputDisableTime = 0.1f;

    private bool state = true;

    List<ParticleSystem> particles = new List<ParticleSystem>();

    void Awake()
    {
        Initialise();
    }

    private void Initialise()
    {
        if(!initialised)
        {
            AS = gameObject.AddComponent <AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            tsr = gameObject.GetComponentInChildren<TiledSpriteRenderer>();
            bounceBeh = gameObject.GetComponent<BasicBounceBeh>();
            col = gameObject.GetComponent<BoxCollider2D>();
            // The collider is raised by colOffset while on; SetState puts it back to zero when
            // off.
            col.offset = new Vector2(0, colOffset);

            SetupParticles();

            initialised = true;
        }
    }

    void SetupParticles()
    {
        // Makes one emitter per whole tile, centred in its cell. With a width of 3, xpos is -1, 0
        // and 1; with 4 it is -1.5, -0.5, 0.5 and 1.5.
        int numParticlesToMake = (int)tsr.size.x;
        for(int i = 0; i < numParticlesToMake; i++)
        {
            GameObject go = Instantiate(particlesPrefab, transform.position, Quaternion.identity);
            go.transform.SetParent(pParent.transform);
            go.transform.localRotation = Quaternion.identity;
            float xpos = 0;
            xpos = -(numParticlesToMake * 0.5f) + 0.5f + i;
            go.transform.localPosition = new Vector3(xpos, 0, 0);
            particles.Add(go.GetComponent<ParticleSystem>());
        }

        foreach (ParticleSystem p in particles)
        {
            p.Play();
        }
        pParent.SetActive(true);
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if(state)
        {
            if (col.collider.gameObject.tag == "Player")
            {
                // Launch speed is the last velocity's magnitude times velMulti, capped at velCap.
                // With the defaults, an incoming speed of 2 gives 10, and 3 gives 15, capped to
                // 12. Clip volume scales by vel/velCap, so 10 plays at 10/12 of full volume.
                float vel = PlayerBeh.PB.LastVel.magnitude * velMulti;
                vel = Mathf.Clamp(vel, 0, velCap);
                PlayerBeh.PB.SetVelocity(transform.up, vel);
                InputBeh.IB.DisableInputForTime(inputDisableTime);
                AS.PlayOneShot(AudioMan.AM.boosterBlock, AudioMan.AM.boosterBlockVol * (vel / velCap));
                PlayerAnimationBeh.PAM.BoosterBlockBounce();
            }

            if (col.collider.gameObject.tag == "Pickable")
            {
                PickableBeh p = col.gameObject.GetComponent<PickableBeh>();
                // The pickable is dropped first. Then its velocity is replaced by the launch and
                // its last angular velocity is kept.
                p.CheckIfDroppedImmediately();
                float vel = p.LastVel.magnitude * velMulti;
                vel = Mathf.Clamp(vel, 0, velCap);
                p.gameObject.GetComponent<Rigidbody2D>().velocity = transform.up * vel;
                p.gameObject.GetComponent<Rigidbody2D>().angularVelocity = p.LastAngVel;
                AS.PlayOneShot(AudioMan.AM.boosterBlock, AudioMan.AM.boosterBlockVol * (vel / velCap));
            }
        }
    }

    public void SetState(bool newState)
    {
        // Initialise is guarded by its flag, so calling it here is harmless and lets SetState work
        // even before Awake.
        Initialise();

        state = newState;
        bounceBeh.enabled = !state;

        if(state)
        {
            tsr.SetTiling(tsr.size, onSprite, SpriteAlignment.RightCenter);
            pParent.SetActive(true);
            col.offset = new Vector2(0, colOffset);
        }
        else
        {
            tsr.SetTiling(tsr.size, offSprite, SpriteAlignment.RightCenter);
            pParent.SetActive(false);
            col.offset = new Vector2(0, 0);
        }
    }

    public void ToggleState()
    {
        SetState(!state);
    }
}
