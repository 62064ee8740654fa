/*
 * Runs the player's death sequences. Death is the entry point and is guarded so hits while already
 * dead do nothing. It marks the player and game dead, disables input, clears thought bubbles,
 * counts the death toward achievements and starts one coroutine for the fate. Each coroutine hides
 * the normal player renderers, shows its effect through dsr or spawned objects, waits, undoes its
 * changes and calls RestartFromCheckpoint, which deactivates projectiles and hands over to
 * GameMan. Initialise must run before Death, because it caches the collider, rigidbody, audio
 * source, renderers and projectile parent the coroutines use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ RequireComponent( typeof( PlayerBeh ) ), RequireComponent( typeof( InputBeh ) ) ]
public class PlayerDeathMan : MonoBehaviour
{
    // globals
    public static PlayerDeathMan PDM;
    ////delays  
    public float menuButtonDisableTime = 0.2f;
    /// <summary>
    /// Duration of each death sequence before the restart; the acid fade can stretch its sequence
    /// beyond this.
    /// </summary>
    public float normalDeathTime = 0.5f;

    // sorting
    public SpriteRenderer dsr;
    /// <summary>
    /// Its sprite renderers, inactive children included, are cached and hidden or shown as a group
    /// by the death sequences.
    /// </summary>
    public GameObject playerVisuals;

    //physics 
    public CircleCollider2D targetCol;
    /// <summary>
    /// This collider and targetCol are switched off while body halves or blood stand in for the
    /// player in the laser, saw, explode and crush deaths.
    /// </summary>
    private CircleCollider2D col;
    ////Laser Death  
    public Sprite burnedPlayerSprite;
    public GameObject cutPlayerOnePrefab;
    public GameObject cutPlayerTwoPrefab;
    public float laserForce = 10;
    public float laserDeathVelMulti = 0.5f;
    public float laserDeathTorque = 2f;

    //Acid death 
    public GameObject corrodedPlayer;
    private Sprite normalPlayerSprite;
    public Sprite deadPlayerGenericSprite;
    /// <summary>
    /// Each acid tick adds this to the blend fraction; with the default 1 the fade completes on the
    /// second tick.
    /// </summary>
    public float colorBlendIncr = 1f;
    public float colorBlendTick = 0.01f;
    public Color opaque;
    public Color transparent;

    //elec death 
    public Sprite electrifiedPlayerSprite;
    private Rigidbody2D rb;

    //explode death 
    public GameObject bloodSplatter;

    bool initialised = false;

    AudioSource AS;

    SpriteRenderer[] pvr;
    private GameObject projectileParent;
    private void Awake() {
        Initialise();
    }

    public void Initialise() {
        if ( !initialised ) {
            // The first instance to initialise becomes the global PDM, and later ones don't
            // replace it.
            if ( PDM == null ) {
                PDM = this;
            }

            col = gameObject.GetComponent<CircleCollider2D>();
            rb = gameObject.GetComponent<Rigidbody2D>();
            AS = gameObject.AddComponent<AudioSource>();
            pvr = playerVisuals.GetComponentsInChildren<SpriteRenderer>( true );
            // Projectiles are gathered under one tagged object, found or created here, which
            // DeactivateProjectiles later walks.
            if ( GameObject.FindGameObjectWithTag( "ProjectileParent" ) != null ) {
                projectileParent = GameObject.FindGameObjectWithTag( "ProjectileParent" );
            }
            else {
                projectileParent = new GameObject( "ProjectileParent" );
                projectileParent.tag = "ProjectileParent";
            }
            initialised = true;
        }
    }

    public void Death( DeathTypes fate ) {
        // Deaths arriving while the player is already dead are ignored, so only the first fate
        // plays out.
        if ( !PlayerBeh.PB.Dead ) {

            //Takes control away from the player and handles the physicality of each players death
            PlayerBeh.PB.Dead = true;
            GameMan.GM.PlayerDead = true;
            InputBeh.IB.SetInputEnabled( false );
            HUDMan.HM.CancelAllThoughtBubbles( true );
            GameMan.GM.NumDeaths++;
            // Replaces the player's Particles child with an empty one, dropping any effects
            // attached there.
            DestroyParticles();
            PlayerBeh.PB.RegenMulti = 1;

            if ( transform.parent != null ) {
                // While riding a magnetic block, gravity is reset before the death sequence
                // detaches the player from it.
                if ( transform.parent.tag == "MagneticBlock" )
                    PlayerBeh.PB.ResetGravity();
            }

            HUDMan.HM.SetRadialEnergyBarTransparent( true );
            TBEventController.TBEC.PlayerDied( fate );
            // The camera is unparented but keeps its world position, so it stops moving with its
            // former parent during the sequence.
            Camera.main.transform.SetParent( null, true );
            //save total number of deaths - how many deaths achievement
            int t = 0;
            string tag = Files.timesDiedTag;
            // The death count starts at 0 when the achievement progress file has no entry yet, and
            // the incremented count is written back.
            if ( Files.Exists( Files.achievementProgress, tag ) ) {
                t = Files.Load<int>( Files.achievementProgress, tag );
            }
            t++;
            Files.Save<int>( t, Files.achievementProgress, tag );
            // Progress toward twenty deaths as a percentage: for example, the fifth death reports
            // 25 and the twentieth reports 100.
            double progress = ( t / 20.0 ) * 100;
            SocialMan.ProgressAchievement( Achievement.TIMES_DIED, progress );
            // Started with the same timing for every fate; see DisableMenuButtonAfterTime.
            StartCoroutine( DisableMenuButtonAfterTime() );
            switch ( fate ) {
                case DeathTypes.LASER:
                    SocialMan.ProgressAchievement( Achievement.DEATH_LASER, 100 );
                    StartCoroutine( Laser() );
                    break;

                case DeathTypes.FIRE:
                    SocialMan.ProgressAchievement( Achievement.DEATH_FLAME, 100 );
                    StartCoroutine( Fire() );
                    break;

                case DeathTypes.EXPLODE:
                    SocialMan.ProgressAchievement( Achievement.DEATH_EXPLODE, 100 );
                    StartCoroutine( Explode() );
                    break;

                case DeathTypes.ELEC:
                    SocialMan.ProgressAchievement( Achievement.DEATH_ELEC, 100 );
                    StartCoroutine( Elec() );
                    break;

                // Crushing reuses the explosion sequence but progresses its own achievement.
                case DeathTypes.CRUSH:
                    SocialMan.ProgressAchievement( Achievement.DEATH_CRUNCH, 100 );
                    StartCoroutine( Explode() );
                    break;

                case DeathTypes.ACID:
                    SocialMan.ProgressAchievement( Achievement.DEATH_ACID, 100 );
                    StartCoroutine( Acid() );
                    break;

                case DeathTypes.SAW:
                    SocialMan.ProgressAchievement( Achievement.DEATH_SAW, 100 );
                    StartCoroutine( Saw() );
                    break;
                // Any other fate runs only the shared steps above and starts no sequence, so no
                // restart is triggered from here.
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// A plain sequence: detach, wait normalDeathTime, stop the player, reset gravity and restart
    /// from the checkpoint.
    /// </summary>
    IEnumerator DeathProcess() {
        transform.SetParent( null );
        //Wait for fate to play out

        yield return new WaitForSeconds( normalDeathTime );

        PlayerBeh.PB.StopPlayer();
        PlayerBeh.PB.ResetGravity();

        RestartFromCheckpoint();
    }

    IEnumerator Laser() {

        //Player is cut into two and separates, normal player image returns at checkpoint
        AS.PlayOneShot( AudioMan.AM.laserDeath, AudioMan.AM.laserDeathVol );
        transform.SetParent( null );
        PlayerBeh.PB.StopPlayer();

        // The current gravity scale is handed to both halves before the player's own is set to
        // zero, so the halves fall as the player would have.
        float grav = PlayerBeh.PB.GetGravityScale();
        PlayerBeh.PB.SetGravityScale( 0 );
        dsr.sprite = null;
        SetPlayerVisualsActive( false );

        col.enabled = false;
        targetCol.enabled = false;

        GameObject cutPlayerOne = Instantiate( cutPlayerOnePrefab, transform.position, Quaternion.identity );

        Rigidbody2D rb1 = cutPlayerOne.GetComponent<Rigidbody2D>();

        rb1.gravityScale = grav;
        // Example with the defaults: a last velocity of (4, 0) halves to (2, 0). The halves then
        // leave at (-8, 0) and (12, 0) and spin in opposite directions.
        rb1.velocity = PlayerBeh.PB.LastVel * laserDeathVelMulti;
        rb1.velocity += -Vector2.right * laserForce;
        rb1.AddTorque( laserDeathTorque );

        GameObject cutPlayerTwo = Instantiate( cutPlayerTwoPrefab, transform.position, Quaternion.identity );

        Rigidbody2D rb2 = cutPlayerTwo.GetComponent<Rigidbody2D>();

        rb2.gravityScale = grav;
        rb2.velocity = PlayerBeh.PB.LastVel * laserDeathVelMulti;
        rb2.velocity += Vector2.right * laserForce;
        rb2.AddTorque( -laserDeathTorque );

        //Wait for death sequence

        yield return new WaitForSeconds( normalDeathTime );

        // The halves are destroyed and colliders, gravity and visuals restored before the restart,
        // so the player returns whole.
        Destroy( cutPlayerOne );
        Destroy( cutPlayerTwo );

        col.enabled = true;
        targetCol.enabled = true;
        PlayerBeh.PB.ResetGravity();
        SetPlayerVisualsActive( true );

        RestartFromCheckpoint();
    }

    /// <summary>
    /// Same sequence as Laser, differing only in the sound played.
    /// </summary>
    IEnumerator Saw() {

        //Player is cut into two and separates, normal player image returns at checkpoint

        AS.PlayOneShot( AudioMan.AM.sawDeath, AudioMan.AM.sawDeathVol );
        transform.SetParent( null );
        PlayerBeh.PB.StopPlayer();

        float grav = PlayerBeh.PB.GetGravityScale();
        PlayerBeh.PB.SetGravityScale( 0 );
        dsr.sprite = null;
        SetPlayerVisualsActive( false );

        col.enabled = false;
        targetCol.enabled = false;

        GameObject cutPlayerOne = Instantiate( cutPlayerOnePrefab, transform.position, Quaternion.identity );

        Rigidbody2D rb1 = cutPlayerOne.GetComponent<Rigidbody2D>();

        rb1.gravityScale = grav;
        rb1.velocity = PlayerBeh.PB.LastVel * laserDeathVelMulti;
        rb1.velocity += -Vector2.right * laserForce;
        rb1.AddTorque( laserDeathTorque );

        GameObject cutPlayerTwo = Instantiate( cutPlayerTwoPrefab, transform.position, Quaternion.identity );

        Rigidbody2D rb2 = cutPlayerTwo.GetComponent<Rigidbody2D>();

        rb2.gravityScale = grav;
        rb2.velocity = PlayerBeh.PB.LastVel * laserDeathVelMulti;
        rb2.velocity += Vector2.right * laserForce;
        rb2.AddTorque( -laserDeathTorque );

        //Wait for death sequence

        yield return new WaitForSeconds( normalDeathTime );

        Destroy( cutPlayerOne );
        Destroy( cutPlayerTwo );

        col.enabled = true;
        targetCol.enabled = true;
        PlayerBeh.PB.ResetGravity();
        SetPlayerVisualsActive( true );

        RestartFromCheckpoint();
    }

    IEnumerator Fire() {

        //Player is burnt away with burn and smoke effects, normal player image returns at checkpoint
        AS.PlayOneShot( AudioMan.AM.flameDeath, AudioMan.AM.flameDeathVol );

        GameObject burntEffect = Instantiate( ParticleMan.PM.burntEffect, transform.position, Quaternion.identity );
        GameObject smokeEffect = Instantiate( ParticleMan.PM.burntSmokeEffect, transform.position, ParticleMan.PM.burntSmokeEffect.transform.rotation );
        // Both effects are parented to the player so they move with it; the player is then
        // detached from its own parent.
        burntEffect.transform.SetParent( gameObject.transform );
        smokeEffect.transform.SetParent( gameObject.transform );

        transform.SetParent( null );

        // dsr shows the burned sprite while the normal renderers are hidden.
        dsr.sprite = burnedPlayerSprite;

        SetPlayerVisualsActive( false );

        //Wait for death sequence

        yield return new WaitForSeconds( normalDeathTime );

        Destroy( burntEffect );
        Destroy( smokeEffect );

        // Clearing dsr's sprite leaves only the normal renderers visible again.
        dsr.sprite = null;

        SetPlayerVisualsActive( true );

        RestartFromCheckpoint();
    }

    IEnumerator Explode() {
        AS.PlayOneShot( AudioMan.AM.playerExplosion, AudioMan.AM.playerExplosionVol );
        GameObject explodeEffect = Instantiate( ParticleMan.PM.playerExplosion, transform.position, Quaternion.identity );
        GameObject bloodEffect = Instantiate( ParticleMan.PM.bloodSplatter, transform.position, Quaternion.identity );
        transform.SetParent( null );
        // Unlike fire, the player is stopped, made weightless and loses its colliders while the
        // explosion and blood play.
        PlayerBeh.PB.StopPlayer();
        PlayerBeh.PB.SetGravityScale( 0 );

        dsr.sprite = null;

        SetPlayerVisualsActive( false );

        col.enabled = false;
        targetCol.enabled = false;

        GameObject blood = Instantiate( bloodSplatter, transform.position, Quaternion.identity );
        // The integer overload is used, so the splatter gets a whole-degree z rotation from 0 to
        // 358 while keeping the player's x and y angles.
        float ran = UnityEngine.Random.Range( 0, 359 );
        Vector3 rot = new Vector3( transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, ran );
        blood.transform.rotation = Quaternion.Euler( rot );
        //Wait for death sequence

        yield return new WaitForSeconds( normalDeathTime );
        // Effects and splatter are removed and collision restored only after the wait, just before
        // the restart.
        Destroy( explodeEffect );
        Destroy( bloodEffect );

        PlayerBeh.PB.ResetGravity();

        SetPlayerVisualsActive( true );

        col.enabled = true;
        targetCol.enabled = true;
        Destroy( blood );

        RestartFromCheckpoint();
    }

    IEnumerator Elec() {

        //Player is electrocuted and shown electrified, held in place while attached, normal player image returns at checkpoint
        AS.PlayOneShot( AudioMan.AM.electricityDeath, AudioMan.AM.electricityDeathVol );

        GameObject elecEffect = Instantiate( ParticleMan.PM.electrocutedEffect, transform.position, Quaternion.identity );

        dsr.sprite = electrifiedPlayerSprite;

        SetPlayerVisualsActive( false );

        elecEffect.transform.SetParent( gameObject.transform );

        // The player is frozen only while attached to a parent: velocities are zeroed and the body
        // becomes kinematic, then static, holding it in place for the sequence.
        if ( transform.parent != null ) {
            PlayerBeh.PB.SetGravityScale( 0 );
            PlayerBeh.PB.StopPlayer();
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0;
            rb.isKinematic = true;
            rb.bodyType = RigidbodyType2D.Static;
        }

        //Wait for death sequence

        yield return new WaitForSeconds( normalDeathTime );
        // Detaching happens only after the wait, so the player stays with what it was attached to
        // for the whole sequence.
        transform.SetParent( null );
        Destroy( elecEffect );
        PlayerBeh.PB.ResetGravity();

        dsr.sprite = null;

        SetPlayerVisualsActive( true );

        RestartFromCheckpoint();
    }

    IEnumerator Acid() {
        //Player is corroded away while vapour particles rise, normal player image returns at checkpoint
        AS.PlayOneShot( AudioMan.AM.acidDeath, AudioMan.AM.acidDeathVol );
        float colorBlendTime = 0;
        // Vapour and the corroded copy are parented to the player. The copy takes dsr's sorting
        // layer and order, so the two sprites sort together while one fades into the other.
        GameObject vapour = Instantiate( ParticleMan.PM.acidVapour, transform.position, Quaternion.identity );
        GameObject corrodedCopy = Instantiate( corrodedPlayer, transform.position, Quaternion.identity );
        corrodedCopy.transform.SetParent( gameObject.transform );
        SpriteRenderer csr = corrodedCopy.GetComponent<SpriteRenderer>();
        csr.sortingLayerName = dsr.sortingLayerName;
        csr.sortingOrder = dsr.sortingOrder;
        vapour.transform.SetParent( gameObject.transform );
        transform.SetParent( null );
        dsr.sprite = deadPlayerGenericSprite;
        SetPlayerVisualsActive( false );
        
        float startTime = Time.time;
        //Player sprite fades out while the corroded copy fades in
        while ( dsr.color != transparent ) {

            // Lerps from the current colour with a growing fraction, so each tick closes more of
            // the gap. Color.Lerp clamps, so once the fraction reaches 1 dsr is exactly
            // transparent and the loop ends. For example, with colorBlendIncr 1 the first tick
            // uses 0 and changes nothing, and the second uses 1 and finishes.
            dsr.color = Color.Lerp( dsr.color, transparent, colorBlendTime );
            csr.color = Color.Lerp( csr.color, opaque, colorBlendTime );
            colorBlendTime += colorBlendIncr;
            yield return new WaitForSeconds( colorBlendTick );
        }

        //Wait for death sequence

        if ( ( Time.time - startTime ) < normalDeathTime ) {
            yield return new WaitForSeconds( normalDeathTime - ( Time.time - startTime ) );
        }

        Destroy( vapour );
        Destroy( corrodedCopy );
        // The fade left dsr transparent, so its colour is set back to opaque for the next death.
        dsr.color = opaque;

        dsr.sprite = null;

        SetPlayerVisualsActive( true );

        RestartFromCheckpoint();
    }

    void RestartFromCheckpoint() {
        // Died is set and projectiles are deactivated before GameMan restarts from the checkpoint.
        GameMan.GM.Died = true;
        HUDMan.HM.CancelAllThoughtBubbles( true );
        DeactivateProjectiles();
        GameMan.GM.RestartFromCheckpoint();
    }

    IEnumerator DisableMenuButtonAfterTime() {
        // With the defaults this fires 0.3 s after death, making the menu button non-interactive
        // 0.2 s before a normalDeathTime sequence restarts.
        yield return new WaitForSeconds( normalDeathTime - menuButtonDisableTime );
        HUDMan.HM.SetMenuButtonInteractive( false );
    }
    private void DestroyParticles() {
        // Destroy takes effect at the end of the frame, so the old and new Particles children
        // briefly coexist; transform.Find looks for a direct child named exactly Particles.
        Destroy( transform.Find( "Particles" ).gameObject, 0f );
        GameObject g = new GameObject( "Particles" );
        g.transform.SetParent( gameObject.transform );
    }
    private void DeactivateProjectiles() {
        int count = projectileParent.transform.childCount;
        for ( int i = 0; i < count; i++ ) {
            // Projectiles are deactivated rather than destroyed, and only direct children of the
            // parent are affected.
            projectileParent.transform.GetChild( i ).gameObject.SetActive( false );
        }
    }
    /// <summary>
    /// Toggles the cached renderers' enabled flags and leaves their GameObjects active.
    /// </summary>
    private void SetPlayerVisualsActive( bool state ) {
        foreach ( SpriteRenderer ren in pvr ) {
            ren.enabled = state;
        }
    }
}
