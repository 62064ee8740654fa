/*
 * Runs a wall camera collectable that watches the player and can be smashed. While it is alive and
 * input is enabled, Update re-checks range and line of sight every LOScheckRate seconds, turns the
 * pivot toward the player or back to its start direction, and moves the pupil and lens. Hits from
 * the player or from pickable objects take away health, and SetDestroyedState switches between the
 * intact, damaged and destroyed looks, blinking and hinge physics. Save and Load keep a checkpoint
 * snapshot in memory. SavePersistent and LoadPersistent store the destroyed flag and broken sprite
 * index under the object's unique id.
 */
using System.Collections;
using UnityEngine;

public class WallCameraBeh : MonoBehaviour
{
    [Header("Normal Behaviour Settings")]
    public float maxRotDegree = 90.0f;
    public float maxTargetDis = 25.0f;
    /// <summary>
    /// Distance the lens moves each frame toward its target position; the step does not use
    /// Time.deltaTime.
    /// </summary>
    public float lensSpeed = 0.2f;
    /// <summary>
    /// World-space distance the pupil is pushed from the eye-white centre toward the player.
    /// </summary>
    public float pupilDis = 0.3f;
    /// <summary>
    /// Seconds between range and line-of-sight checks; between checks the last result in
    /// canSeePlayer is reused.
    /// </summary>
    public float LOScheckRate = 2.0f;
    public float trackingSpeed = 2.0f;
    public float blinkTimeBase = 3.0f;
    /// <summary>
    /// The blink delay is blinkTimeBase plus or minus this, so the defaults 3 and 2 give 1 to 5
    /// seconds.
    /// </summary>
    public float blinkTimeVar = 2.0f;
    public float bounceback = 0.5f;

    [Header("Destruction Settings")]
    public float health = 10.0f;
    public float damagedHealth = 5.0f;
    /// <summary>
    /// Impacts at or below this speed are ignored; faster ones subtract their full speed from
    /// curHealth.
    /// </summary>
    public float minDamage = 3.0f;
    public float bodyMass = 5.0f;
    public float bodyDrag = 2.5f;
    public float soundRadius = 4.0f;
    public float soundOuterRadiusMulti = 5.0f;
    /// <summary>
    /// World-space facing of the pivot, captured once in Initialise; used as the centre of the
    /// tracking cone and as the rest direction.
    /// </summary>
    Vector3 startingDir;
    Quaternion pivotStartingRot;
    Quaternion camMainStartingRot;
    Vector3 camMainStartingLocalPos;
    /// <summary>
    /// Set before any other setup so that the Initialise calls made from the persistent load and
    /// save methods return at once instead of recursing.
    /// </summary>
    bool initialised = false;

    public LayerMask LOSmaskTargeting;

    public Transform pivot;
    public Transform viewPos;
    public Transform eyeWhite;
    public Transform pupil;
    public Transform lens;
    public Vector3 extendedLensPos;
    public Vector3 retractedLensPos;
    public Animation anim;

    public ParticleSystem sparks;
    public ParticleSystem[] destroyParticles;

    //targeting variables
    GameObject target;
    GameObject player;
    float lastLOScheck;
    bool canSeePlayer;
    Vector3 dirToPlayer;

    //misc variables
    string uid;

    //destruction variables
    IEnumerator blinkCo;

    Rigidbody2D rb;
    Rigidbody2D pivotRb;
    HingeJoint2D hinge;
    float curHealth;
    bool alive = true;
    bool damaged = false;
    /// <summary>
    /// Picks the matching sprite in brokenCams, damagedCams and damagedEyes; chosen at random once
    /// and persisted so a destroyed camera keeps the same broken look.
    /// </summary>
    int brokenCamIndex;

    /// <summary>
    /// True when the camera was loaded as already destroyed, so LevelComplete does not count it a
    /// second time.
    /// </summary>
    bool alreadyCollected;

    public SpriteRenderer camSR;
    public Sprite[] brokenCams;
    public Sprite[] damagedCams;
    public Sprite normalCam;
    public Sprite[] damagedEyes;
    public Sprite normalEye;

    public SpriteRenderer camMainSr;
    public SpriteRenderer camEyeSr;
    public SpriteRenderer[] srToDisable;

    public GameObject cameraBody;

    Collision2D lastCollision;
    AudioSource AS;

    //variables used for save/checkpoints
    bool saved;
    bool savedAlive = true;
    bool savedDamaged;
    float savedHealth;

    private void Awake()
    {
        if (!initialised)
        {
            Initialise();
        }
    }

    /// <summary>
    /// Caches the unique id, the starting orientations and the player, then applies any persistent
    /// state before creating the AudioSource. The order is safe because the NONE and DESTROYED
    /// states used by the load do not touch AS.
    /// </summary>
    void Initialise()
    {
        if (!initialised)
        {
            initialised = true;
            uid = gameObject.GetComponent<UniqueId>().uniqueId;
            startingDir = pivot.transform.right;
            pivotStartingRot = pivot.transform.localRotation;
            camMainStartingRot = cameraBody.transform.localRotation;
            camMainStartingLocalPos = cameraBody.transform.localPosition;
            player = GameObject.FindGameObjectWithTag("Player");
            sparks.gameObject.SetActive(false);
            curHealth = health;
            brokenCamIndex = Random.Range(0, brokenCams.Length);
            // A NONE load already starts the blink coroutine; the blinkCo null check below stops a
            // second loop from starting.
            LoadPersistent();

            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            AS.spatialBlend = 1.0f;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            // Linear rolloff: full volume within soundRadius, fading to silence at soundRadius
            // times soundOuterRadiusMulti (4 and 5 give 20 units).
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            if (alive && blinkCo == null)
            {
                blinkCo = blinkCoroutine();
                StartCoroutine(blinkCo);
            }
        }
    }

    void Update()
    {
        if (alive && InputBeh.IB.InputEnabled)
        {
            if (Time.time - lastLOScheck > LOScheckRate)
            {
                // The player counts as seen only when both the range test and the raycast pass.
                if (CheckDis())
                {
                    if (CheckLos(dirToPlayer))
                    {
                        canSeePlayer = true;
                    }
                    else
                    {
                        canSeePlayer = false;
                    }
                }
                else
                {
                    canSeePlayer = false;
                }
                lastLOScheck = Time.time;
            }

            if (canSeePlayer)
            {
                RotateTowardPlayer();
            }
            else
            {
                RevertRotation();
            }
            // Computed after the checks, so the line-of-sight tests run on the next frame use this
            // frame's direction.
            dirToPlayer = (player.transform.position - viewPos.position);
            UpdateEye();
            UpdateLens();
        }
    }

    /// <summary>
    /// Rotate the camera so the the eye is facing the player
    /// </summary>
    void RotateTowardPlayer()
    {
        // The player must be within maxRotDegree of startingDir. Outside that cone the pivot holds
        // its current rotation rather than reverting.
        if (Vector3.Angle(startingDir, (player.transform.position - pivot.position).normalized) <= maxRotDegree)
        {
            Vector3 dir = (player.transform.position - pivot.position).normalized;
            // Converts the direction to a z-axis angle; for example (0,1) gives 90 degrees.
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            Quaternion q = Quaternion.AngleAxis(angle, Vector3.forward);
            // Slerp with factor deltaTime times trackingSpeed moves part of the remaining angle
            // each frame, about 0.033 at 60 fps with the default 2, so the turn eases in.
            pivot.rotation = Quaternion.Slerp(pivot.rotation, q, Time.deltaTime * trackingSpeed);
        }
    }

    /// <summary>
    /// Rotate the camera back to it's starting position
    /// </summary>
    void RevertRotation()
    {
        Vector3 dir = startingDir;
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        Quaternion q = Quaternion.AngleAxis(angle, Vector3.forward);
        pivot.rotation = Quaternion.Slerp(pivot.rotation, q, Time.deltaTime * trackingSpeed);
    }

    /// <summary>
    /// Returns true if the player is withing range of the camera
    /// </summary>
    /// <returns></returns>
    bool CheckDis()
    {
        // Vector2.Distance ignores z, so only the 2D separation matters.
        return (Vector2.Distance(viewPos.position, player.transform.position) < maxTargetDis);
    }

    /// <summary>
    /// Returns true if the raycast to the player is not broken
    /// </summary>
    /// <param name="dir"></param>
    /// <returns></returns>
    bool CheckLos(Vector3 dir)
    {
        float dis = Mathf.Infinity;
        // The ray has no length limit; the first collider on LOSmaskTargeting decides the result,
        // so anything closer than the player blocks the view.
        RaycastHit2D hit = Physics2D.Raycast(viewPos.position, dir, dis, LOSmaskTargeting);
        if (hit.collider != null)
        {
            if (hit.collider.tag == "PlayerHit")
            {
                return true;
            }
        }
        return false;
    }

    bool CheckAngle()
    {
        Vector3 targetDir = dirToPlayer;
        return (Vector3.Angle(startingDir, targetDir) < maxRotDegree);
    }

    void UpdateEye()
    {
        if (CheckDis() && CheckLos(dirToPlayer))
        {
            //turn pupil to look at player
            Vector3 pupDir = (player.transform.position - eyeWhite.position).normalized;
            // Places the pupil at a fixed distance from the eye centre along the direction to the
            // player, not scaled by how far away the player is.
            pupil.position = eyeWhite.position + (pupDir * pupilDis);
        }
        else
        {
            pupil.localPosition = Vector3.zero;
        }
    }

    void UpdateLens()
    {
        // Casts along the camera's current facing rather than toward the player. The lens retracts
        // only when the player is in range and directly in front of the camera, and extends
        // otherwise.
        if (CheckDis() && CheckLos(viewPos.right))
        {
            lens.localPosition = Vector3.MoveTowards(lens.localPosition, retractedLensPos, lensSpeed);
        }
        else
        {
            lens.localPosition = Vector3.MoveTowards(lens.localPosition, extendedLensPos, lensSpeed);
        }
    }

    /// <summary>
    /// Play the wall camera blink animation and wait for a certain amount of time
    /// </summary>
    /// <returns></returns>
    IEnumerator blinkCoroutine()
    {
        // alive is only checked after each wait, so the loop ends on its next wake once the camera
        // is destroyed, unless it has already been stopped.
        while (alive)
        {
            yield return new WaitForSeconds(blinkTimeBase + Random.Range(-blinkTimeVar, blinkTimeVar));
            anim.Play();
        }
    }

    /// <summary>
    /// Used to remove gravity when going into zero gravity areas
    /// </summary>
    /// <param name="col"></param>
    void OnTriggerEnter2D(Collider2D col)
    {
        // rb exists only after AddHinge has created it for a destroyed camera, so only a hanging
        // broken body loses gravity.
        if (col.tag == "ZeroGravity" && rb != null && rb.gravityScale != 0.0f)
        {
            rb.gravityScale = 0.0f;
        }
    }

    /// <summary>
    /// Checks if a collision will trigger destruction logic for the wall camera or just take damage
    /// </summary>
    /// <param name="col"></param>
    void OnCollisionEnter2D(Collision2D col)
    {
        if (alive)
        {
            lastCollision = col;
            if (col.gameObject.tag == "Player")
            {
                // Uses the player's recorded velocity rather than the collision's relative
                // velocity.
                CheckDestroyed(PlayerBeh.PB.LastVel, true);
            }
            else if (col.gameObject.tag == "Pickable")
            {
                CheckDestroyed(col.gameObject.GetComponent<PickableBeh>().LastVel, false);
            }
        }
    }

    /// <summary>
    /// Checks how much damage to take and destroys the wall camera if the camera's health goes to zero
    /// </summary>
    /// <param name="hitVel"></param>
    void CheckDestroyed(Vector2 hitVel, bool wasPlayer)
    {
        // Example with health 10, damagedHealth 5 and three hits at speed 4: health goes to 6 (hit
        // sound), then 2 (damaged), then -2 (destroyed). A health of exactly 0 is not destroyed,
        // because the test is less than zero.
        if (hitVel.magnitude > minDamage)
        {
            if (wasPlayer)
            {
                float dotWithColNormal = Vector2.Dot(Vector2.up, lastCollision.contacts[0].normal);
                float dotWithCreatureVel = Vector2.Dot(Vector2.up, PlayerBeh.PB.LastVel.normalized);
                // The bounce only applies while the player has gravity.
                if (PlayerBeh.PB.GetGravityScale() != 0.0f)
                {
                    PlayerBeh.PB.Bounce(PlayerBeh.PB.LastVel.normalized, bounceback);
                }
            }
            curHealth -= hitVel.magnitude;
            if (curHealth < 0.0f)
            {
                CameraDestroyed(wasPlayer);
                if (wasPlayer)
                {
                    GameObject obj = Instantiate(ParticleMan.PM.cameraDestElecEffect, player.transform.position, Quaternion.identity);
                    // Parented to the player so the electric effect travels with it.
                    obj.transform.SetParent(player.transform);
                }
            }
            else if (curHealth < damagedHealth)
            {
                CameraDamaged();
            }
            else
            {
                PlayCameraHitSound();
            }
        }
    }

    public void Death(DeathTypes deathMethod)
    {
        if (alive)
        {
            // Credits an achievement and destroys the camera without giving the player credit for
            // it.
            SocialMan.ProgressAchievement(SocialMan.WASNT_ME_INDEX, 100.0f);
            CameraDestroyed(false);
        }
    }

    void CameraDestroyed(bool wasPlayer)
    {
        SetDestroyedState(DamageStates.DESTROYED);
        // Each destruction particle object is switched on before it is played, so it can stay
        // inactive until needed.
        foreach (ParticleSystem ps in destroyParticles)
        {
            ps.gameObject.SetActive(true);
            if (ps.gameObject != null)
            {
                ps.Play();
            }
        }
        AS.PlayOneShot(AudioMan.AM.cameraDestroyed, AudioMan.AM.cameraDestroyedVol);
        sparks.Play();
        SocialMan.ProgressAchievement(SocialMan.I_SPY_INDEX, 100.0f);
        // Player-only credit goes through the event controller and player animation.
        if (wasPlayer)
        {
            TBEventController.TBEC.CameraDestroyed();
            PlayerAnimationBeh.PAM.CollectableDestroyed();
        }
    }

    public enum DamageStates
    {
        NONE, DAMAGED, DESTROYED
    };

    public void PlayCameraHitSound()
    {
        AS.PlayOneShot(AudioMan.AM.cameraHit, AudioMan.AM.cameraHitVol);
    }

    void CameraDamaged()
    {
        AS.PlayOneShot(AudioMan.AM.cameraDamaged, AudioMan.AM.cameraDamagedVol);
        SetDestroyedState(DamageStates.DAMAGED);
    }

    void SetDestroyedState(DamageStates state)
    {
        switch (state)
        {
            // The intact and damaged states both remove the hinge physics and restart blinking,
            // stopping any running loop first so two do not overlap. They differ only in sprites
            // and the damaged flag.
            case DamageStates.NONE:
                alive = true;
                damaged = false;
                sparks.gameObject.SetActive(false);
                ResetSprites();
                RemoveHinge();
                if (blinkCo != null)
                {
                    StopCoroutine(blinkCo);
                }
                blinkCo = blinkCoroutine();
                StartCoroutine(blinkCo);
                break;
            case DamageStates.DAMAGED:
                alive = true;
                damaged = true;
                sparks.gameObject.SetActive(false);
                SetSpriteRenderersEnabled(true);
                // Damaged sprites are bounds- and null-checked because those arrays may be shorter
                // than brokenCams; the destroyed state indexes brokenCams directly.
                if (damagedCams.Length > brokenCamIndex && damagedCams[brokenCamIndex] != null)
                {
                    camMainSr.sprite = damagedCams[brokenCamIndex];
                }
                if (damagedEyes.Length > brokenCamIndex && damagedEyes[brokenCamIndex] != null)
                {
                    camEyeSr.sprite = damagedEyes[brokenCamIndex];
                }
                RemoveHinge();
                if (blinkCo != null)
                {
                    StopCoroutine(blinkCo);
                }
                blinkCo = blinkCoroutine();
                StartCoroutine(blinkCo);
                break;
            case DamageStates.DESTROYED:
                alive = false;
                damaged = false;
                if (blinkCo != null)
                {
                    StopCoroutine(blinkCo);
                }
                sparks.gameObject.SetActive(true);
                SetSpriteRenderersEnabled(false);
                // brokenCamIndex was drawn from the range of brokenCams in Initialise, or loaded
                // from the persistent save.
                camSR.sprite = brokenCams[brokenCamIndex];
                // Turns the camera body into a dynamic rigidbody hinged to the pivot, so the
                // broken camera swings from its mount.
                AddHinge();
                break;
        }
    }

    /// <summary>
    /// Puts back the pivot and body transforms after the body may have swung on its hinge; Load
    /// calls this after the state has been set.
    /// </summary>
    void ResetRotations()
    {
        pivot.transform.localRotation = pivotStartingRot;
        cameraBody.transform.localRotation = camMainStartingRot;
        cameraBody.transform.localPosition = camMainStartingLocalPos;
    }
    void ResetSprites()
    {
        SetSpriteRenderersEnabled(true);
        camMainSr.sprite = normalCam;
        camEyeSr.sprite = normalEye;
    }

    /// <summary>
    /// Reuses existing components where present. The kinematic pivot body acts as a fixed anchor,
    /// and the hinge on the pivot is connected to the dynamic body, whose mass and drag damp the
    /// swing.
    /// </summary>
    void AddHinge()
    {
        if (rb == null)
        {
            rb = cameraBody.AddComponent<Rigidbody2D>();
        }
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.mass = bodyMass;
        rb.drag = bodyDrag;
        if (pivotRb == null)
        {
            pivotRb = pivot.gameObject.AddComponent<Rigidbody2D>();
        }
        pivotRb.bodyType = RigidbodyType2D.Kinematic;
        if (hinge == null)
        {
            hinge = pivot.gameObject.AddComponent<HingeJoint2D>();
        }
        hinge.connectedBody = rb;
    }

    void RemoveHinge()
    {
        // Unity destroys components at the end of the frame and then treats these references as
        // null, so a later AddHinge creates fresh components.
        Destroy(hinge);
        Destroy(pivotRb);
        Destroy(rb);
    }

    void SetSpriteRenderersEnabled(bool state)
    {
        foreach(SpriteRenderer sr in srToDisable)
        {
            sr.enabled = state;
        }
    }

    /// <summary>
    /// Snapshot for checkpoints, held only in memory; Load does nothing until Save has been called
    /// at least once.
    /// </summary>
    public void Save()
    {
        saved = true;
        savedAlive = alive;
        savedDamaged = damaged;
        savedHealth = curHealth;
    }

    public void Load()
    {
        if (saved)
        {
            // Health is restored first so the state set below matches the value it was saved with.
            curHealth = savedHealth;
            if (savedAlive)
            {
                if (savedDamaged)
                {
                    SetDestroyedState(DamageStates.DAMAGED);
                }
                else
                {
                    SetDestroyedState(DamageStates.NONE);
                }
            }
            else
            {
                SetDestroyedState(DamageStates.DESTROYED);
            }
            ResetRotations();
        }
    }

    /// <summary>
    /// Writes a destroyed flag of true along with the sprite index, so the next session rebuilds
    /// the same broken camera.
    /// </summary>
    void SavePersistent()
    {
        Initialise();
        string keyToUse = uid + Files.collectCamDestroyedTag;
        Files.Save(true, Files.persistentObjs, keyToUse);
        keyToUse = uid + Files.collectCamSpriteIndexTag;
        Files.Save(brokenCamIndex, Files.persistentObjs, keyToUse);
    }

    void LoadPersistent()
    {
        Initialise();
        string keyToUse = uid + Files.collectCamDestroyedTag;
        // With no stored flag nothing changes and the camera keeps its default intact state.
        if (Files.Exists(Files.persistentObjs, keyToUse))
        {
            if (Files.Load<bool>(Files.persistentObjs, keyToUse))
            {
                keyToUse = uid + Files.collectCamSpriteIndexTag;
                if (Files.Exists(Files.persistentObjs, keyToUse))
                {
                    brokenCamIndex = Files.Load<int>(Files.persistentObjs, keyToUse);
                }
                else
                {
                    Debug.LogError("Could not find the destroyed sprite index for wall camera " + uid);
                }
                // Marks the camera as counted already, so LevelComplete skips it.
                alreadyCollected = true;
                SetDestroyedState(DamageStates.DESTROYED);
            }
            else
            {
                SetDestroyedState(DamageStates.NONE);
            }
        }
    }

    public void LevelComplete()
    {
        // Counts only cameras destroyed during this play-through, then persists them so later
        // loads start destroyed.
        if (!alive && !alreadyCollected) //if dead and not already added to the camera collected total
        {
            GameMan.GM.AddCameraCollected();
            SavePersistent();
        }
    }

}
