/*
 * Runs a squashable wall slime collectable. On its first spawn in a level it randomises size, grey
 * shade and splatter rotation and saves them under its unique id, so later sessions rebuild the
 * same slime. In levels, a periodic raycast to the player drives the WallSlimeEyeBeh eyes. Impacts
 * from the player or pickable objects either squash it or make it recoil, and hard impacts lower
 * the squash threshold. Menu slimes skip persistence and the eyes, and are squashed by a click or
 * touch. Save and Load keep a checkpoint snapshot in memory, and LevelComplete records a kill
 * persistently.
 */
using System.Collections;
using UnityEngine;

public class WallSlimeBeh : MonoBehaviour
{
    public float sizeVar = 0.3f;
    public float xSizeVar = 0.1f;
    /// <summary>
    /// Base impact speed needed to squash; it is multiplied by the slime's x scale and lowered by
    /// hard hits.
    /// </summary>
    public float squashVel = 6.0f;
    /// <summary>
    /// Impacts faster than this reduce squashVel by the excess, even when they do not squash.
    /// </summary>
    public float damageThreshold = 6.0f;
    //these colours/sizes are initialised when the object is first spawned
    public float splatterStartScale = 0.001f;
    public float splatterSpeed = 1.0f;

    //eye track target variables
    public float maxViewDis = 15.0f;
    /// <summary>
    /// Grey levels on a 0 to 255 scale; SetColor divides by 255.
    /// </summary>
    public float colorMin = 120.0f;
    public float colorMax = 200.0f;

    //Eye blink variables
    public float blinkTime = 5.0f;
    public float blinkTimeVar = 3.0f;
    public float checkForPlayerRate = 1.0f;
    public float soundRadius = 4.0f;
    public float soundOuterRadiusMulti = 6.0f;
    public float bounceback = 0.5f;

    public bool alive = true;

    public SpriteRenderer pustuleRen;
    public Sprite[] pustules;
    public SpriteRenderer deadRen;
    public Sprite[] deadSprites;
    public GameObject splatterGo;

    public WallSlimeEyeBeh[] eyes;
    public GameObject liveSlimeGo;
    public GameObject deadSlimeGo;
    public GameObject bloodSplatterGo;
    public SpriteRenderer liveSlimeBodySr;
    public SpriteRenderer deadSlimeBodySr;
    public ParticleSystem[] bloodParticles;

    public Animator anim;

    public LayerMask LOSmaskTargeting;
    public Transform raycastPos;

    GameObject player;
    float lastCheckForPlayer;
    bool canSeePlayer;
    AudioSource AS;

    Vector3 slimeSize;
    float slimeColor;
    float splatterRot;
    float eyeScale = 1.0f;

    bool alreadyCollected;
    UniqueId uid;
    bool initialised = false;
    Collision2D lastCollision;

    /// <summary>
    /// Menu slimes have no unique id or player reference and react to clicks or touches instead of
    /// collisions.
    /// </summary>
    public bool menuSlime = false;

    //variables used for save/checkpoints
    bool saved;
    bool savedAlive = true;
    float savedSquashVel;

    public float EyeScale
    {
        get { return eyeScale; }
    }

    void Awake()
    {
        Initialise();
    }

    /// <summary>
    /// initialised is set first so that the Initialise calls inside LoadPersistent and
    /// SavePersistent return at once.
    /// </summary>
    void Initialise()
    {
        if (!initialised)
        {
            initialised = true;
            if (!menuSlime)
            {
                uid = gameObject.GetComponent<UniqueId>();
                player = GameObject.FindGameObjectWithTag("Player");
            }

            AS = gameObject.AddComponent<AudioSource>();
            AS.loop = false;
            AS.playOnAwake = false;
            AS.spatialBlend = 1.0f;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = soundRadius;
            AS.maxDistance = soundRadius * soundOuterRadiusMulti;

            if (pustules.Length > 0)
            {
                pustuleRen.sprite = pustules[Random.Range(0, pustules.Length)];
            }
            if (!menuSlime)
            {
                // Uses the stored look when one exists; otherwise it rolls a new one and saves it
                // immediately, so the look is fixed from the first spawn.
                if (CheckPersistentSaved())
                {
                    LoadPersistent();
                }
                else
                {
                    alive = true;
                    SetSlimeGameObjectsState(alive);
                    //gameobject settings are unique to each object (size/color/blood rotation)
                    SetSlimeSize(Random.Range(-sizeVar, sizeVar), Random.Range(-xSizeVar, xSizeVar));
                    SetColor(Random.Range(colorMin, colorMax));
                    SetSplatterRotation();
                    bloodSplatterGo.transform.localScale = new Vector3(splatterStartScale, splatterStartScale, splatterStartScale);
                    SavePersistent();
                }

            }
            else
            {
                alive = true;
                SetSlimeGameObjectsState(alive);
                //gameobject settings are unique to each object (size/color/blood rotation)
                SetSlimeSize(Random.Range(-sizeVar, sizeVar), Random.Range(-xSizeVar, xSizeVar));
                SetColor(Random.Range(colorMin, colorMax));
                SetSplatterRotation();
                bloodSplatterGo.transform.localScale = new Vector3(splatterStartScale, splatterStartScale, splatterStartScale);
            }

            // Smaller of the two scale axes, exposed through EyeScale; a scale of (1.2, 0.9) gives
            // 0.9.
            eyeScale = Mathf.Min(transform.localScale.x, transform.localScale.y);
            // A random normalized start time keeps neighbouring slimes from pulsating in step.
            anim.Play("Pulsate", 0, Random.value);
        }
    }

    void SetSlimeSize(float alt, float xAlt)
    {
        // alt changes both axes and xAlt only x. For example (1,1) with alt 0.2 and xAlt -0.05
        // gives (1.15, 1.2, 1). slimeSize keeps the result for persistence and the squash
        // threshold.
        transform.localScale = new Vector3(transform.localScale.x + alt + xAlt, transform.localScale.y + alt, 1.0f);
        slimeSize = transform.localScale;
    }

    void SetSlimeSize(Vector3 newSize)
    {
        transform.localScale = newSize;
        slimeSize = newSize;
    }

    void SetSplatterRotation()
    {
        float rot = Random.Range(0.0f, 360.0f);
        splatterRot = rot;
        Vector3 e = new Vector3(0.0f, 0.0f, rot);
        splatterGo.transform.rotation = Quaternion.Euler(e);
    }

    void SetSplatterRotation(float zVal)
    {
        splatterRot = zVal;
        Vector3 e = new Vector3(0.0f, 0.0f, zVal);
        splatterGo.transform.rotation = Quaternion.Euler(e);
    }

    void SetColor(float colorVal)
    {
        slimeColor = colorVal;
        // The raw value is kept for saving, and the 0 to 1 value applies the same shade to the
        // live and dead bodies, so 120 to 200 maps to about 0.47 to 0.78.
        colorVal /= 255.0f;
        Color col = new Color(colorVal, colorVal, colorVal, 1.0f);
        liveSlimeBodySr.color = col;
        deadSlimeBodySr.color = col;
    }

    void Update()
    {
        if (!menuSlime)
        {
            UpdateEyes();
        }
        else if (alive)
        {
            // Mouse input is checked first, and only the first touch's Began phase counts, so a
            // held finger does not squash again.
            if (Input.GetMouseButtonDown(0)) //single touch
            {
                CheckIfTouchedOn(Input.mousePosition);
            }
            else if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                   CheckIfTouchedOn(Input.GetTouch(0).position);
                }
            }
        }
    }

    void CheckIfTouchedOn(Vector2 touchSP)
    {
        Vector3 p3d = Camera.main.ScreenToWorldPoint(touchSP);
        Vector2 p2d = new Vector2(p3d.x, p3d.y);
        Collider2D[] cols = Physics2D.OverlapPointAll(p2d);
        for (int i = 0; i < cols.Length; i++)
        {
            GameObject thisGo = cols[i].gameObject;
            // A hit on any collider in this slime's hierarchy squashes it once, and the loop stops
            // there.
            if (thisGo.transform.IsChildOf(transform))
            {
                Squashed(false);
                break;
            }
        }
    }

    void SetSlimeGameObjectsState(bool alive)
    {
        if (alive)
        {
            deadSlimeGo.SetActive(false);
            liveSlimeGo.SetActive(true);
        }
        else
        {
            deadSlimeGo.SetActive(true);
            liveSlimeGo.SetActive(false);
        }
    }

    void UpdateEyes()
    {
        // Between checks the eyes keep using the last canSeePlayer result.
        if (Time.time - lastCheckForPlayer > checkForPlayerRate)
        {
            CheckCanSee();
        }

        if (canSeePlayer)
        {
            foreach (WallSlimeEyeBeh wseb in eyes)
            {
                wseb.UpdateEye(player.transform.position);
            }
        }
        else
        {
            foreach (WallSlimeEyeBeh wseb in eyes)
            {
                wseb.ResetPupilPosition();
            }
        }
    }

    void CheckCanSee()
    {
        lastCheckForPlayer = Time.time;
        if (Vector2.Distance(transform.position, player.transform.position) < maxViewDis)
        {
            Vector3 dir = (player.transform.position - transform.position);
            float dis = maxViewDis;
            // Range is measured from the slime's position, but the ray starts at raycastPos and is
            // capped at maxViewDis. The first collider on the mask must be tagged PlayerHit.
            RaycastHit2D hit = Physics2D.Raycast(raycastPos.position, dir, dis, LOSmaskTargeting);
            if (hit.collider != null)
            {
                if (hit.collider.tag == "PlayerHit")
                {
                    canSeePlayer = true;
                    return;
                }
            }
        }
        canSeePlayer = false;
    }

    void ScaleUpSplatter()
    {
        StartCoroutine(ScaleUpSplatterCo());
    }

    IEnumerator ScaleUpSplatterCo()
    {
        // MoveTowards lands exactly on Vector3.one, so the loop ends; from 0.001 with
        // splatterSpeed 1 this takes about one second.
        while (splatterGo.transform.localScale.x != 1.0f)
        {
            splatterGo.transform.localScale = Vector3.MoveTowards(splatterGo.transform.localScale, Vector3.one, splatterSpeed * Time.deltaTime);
            yield return null;
        }
    }

    void PlayBloodParticles()
    {
        foreach (ParticleSystem bs in bloodParticles)
        {
            bs.Play(true);
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (alive && !menuSlime)
        {
            lastCollision = col;
            if (col.gameObject.tag == "Player")
            {
                CheckSquashed(PlayerBeh.PB.LastVel.magnitude, true);
            }
            else if (col.gameObject.tag == "Pickable")
            {
                CheckSquashed(col.gameObject.GetComponent<PickableBeh>().LastVel.magnitude, false);
            }
        }
    }

    public void PlaySlimeHitSound()
    {
        AS.PlayOneShot(AudioMan.AM.slimeHit, AudioMan.AM.slimeHitVol);
    }

    void CheckSquashed(float vel, bool wasPlayer)
    {
        // The threshold scales with width: 6 times a 1.2 x scale needs more than 7.2.
        if (vel > squashVel * slimeSize.x)
        {
            Squashed(wasPlayer);
            if (wasPlayer)
            {
                float dotWithColNormal = Vector2.Dot(Vector2.up, lastCollision.contacts[0].normal);
                float dotWithCreatureVel = Vector2.Dot(Vector2.up, PlayerBeh.PB.LastVel.normalized);
                if (PlayerBeh.PB.GetGravityScale() != 0.0f)
                {
                    PlayerBeh.PB.Bounce(PlayerBeh.PB.LastVel.normalized, bounceback);
                }
                PlayerBeh.PB.DisplaySlimeBlood(transform.position - player.transform.position, transform.localScale.x);
            }
        }
        else
        {
            Recoil();
        }
        // Example: a hit at 8 with damageThreshold 6 lowers squashVel from 6 to 4. Once squashVel
        // reaches 0 or less, any impact squashes.
        if (vel > damageThreshold)
        {
            squashVel -= vel - damageThreshold;
        }
    }

    void Recoil()
    {
        anim.SetTrigger("Recoil");
        AS.PlayOneShot(AudioMan.AM.slimeHit, AudioMan.AM.slimeHitVol);
        foreach (WallSlimeEyeBeh wseb in eyes)
        {
            wseb.BlinkImmediate();
        }
    }

    /// <summary>
    /// Dead state: swaps to the dead objects, plays blood and grows the splatter. Achievements and
    /// player credit apply only outside the menu.
    /// </summary>
    void Squashed(bool wasPlayer)
    {
        AS.PlayOneShot(AudioMan.AM.slimeSquashed, AudioMan.AM.slimeSquashedVol);
        alive = false;
        SetSlimeGameObjectsState(alive);
        PlayBloodParticles();
        ScaleUpSplatter();
        if (!menuSlime)
        {
            SocialMan.ProgressAchievement(SocialMan.HORRIBLE_PERSON_INDEX, 100.0f);
            if (wasPlayer)
            {
                TBEventController.TBEC.SlimeSquashed();
                PlayerAnimationBeh.PAM.CollectableDestroyed();
            }
        }
    }

    /// <summary>
    /// Used for checkpoint loads. Objects and splatter scale change only when the state actually
    /// flips; a revived slime gets a small splatter and reset eyes.
    /// </summary>
    void SetSquashed(bool newState)
    {
        if (alive != newState)
        {
            alive = newState;
            SetSlimeGameObjectsState(alive);
            if (alive)
            {
                bloodSplatterGo.transform.localScale = new Vector3(splatterStartScale, splatterStartScale, splatterStartScale);
                foreach (WallSlimeEyeBeh eye in eyes)
                {
                    eye.ResetEye();
                }
            }
            else
            {
                bloodSplatterGo.transform.localScale = Vector3.one;
            }
        }
        // Restarts the pulse at a random point whenever the slime is alive afterwards, even if it
        // was already alive.
        if (newState)
        {
            anim.Play("Pulsate", 0, Random.value);
        }
    }

    public void Death(DeathTypes deathMethod)
    {
        if (alive)
        {
            SocialMan.ProgressAchievement(SocialMan.WASNT_ME_INDEX, 100.0f);
            Squashed(false);
        }
    }

    /// <summary>
    /// Snapshot for checkpoints, held only in memory; Load is ignored until Save has run.
    /// </summary>
    public void Save()
    {
        saved = true;
        savedAlive = alive;
        savedSquashVel = squashVel;
    }

    public void Load()
    {
        if (saved)
        {
            SetSquashed(savedAlive); //if saved alive, alive = true
            squashVel = savedSquashVel;
        }
    }

    bool CheckPersistentSaved()
    {
        // Returns true only when the key exists and holds true.
        string keyToUse = uid.uniqueId + Files.collectSlimeSavedTag;
        if (Files.Exists(Files.persistentObjs, keyToUse))
        {
            if (Files.Load<bool>(Files.persistentObjs, keyToUse)) //exists and saved = true
            {
                return true;
            }
        }
        else
        {
            return false;
        }
        return false;
    }

    void SavePersistent()
    {
        Initialise();
        string keyToUse = uid.uniqueId + Files.collectSlimeSavedTag;
        Files.Save(true, Files.persistentObjs, keyToUse);
        keyToUse = uid.uniqueId + Files.collectSlimeKilledTag;
        // The alive flag is stored under collectSlimeKilledTag and read back as alive in
        // LoadPersistent.
        Files.Save(alive, Files.persistentObjs, keyToUse);
        keyToUse = uid.uniqueId + Files.collectSlimeSizeTag;
        Files.Save(slimeSize, Files.persistentObjs, keyToUse);
        keyToUse = uid.uniqueId + Files.collectSlimeSplatterRotTag;
        Files.Save(splatterRot, Files.persistentObjs, keyToUse);
        keyToUse = uid.uniqueId + Files.collectSlimeColorTag;
        Files.Save(slimeColor, Files.persistentObjs, keyToUse);
    }

    void LoadPersistent()
    {
        Initialise();
        string keyToUse = uid.uniqueId + Files.collectSlimeKilledTag;
        // Without this key the slime keeps whatever state it had and only an error is logged.
        if (Files.Exists(Files.persistentObjs, keyToUse))
        {
            alive = Files.Load<bool>(Files.persistentObjs, keyToUse);
            SetSlimeGameObjectsState(alive);
            if (alive)
            {
                bloodSplatterGo.transform.localScale = new Vector3(splatterStartScale, splatterStartScale, splatterStartScale);
            }
            else
            {
                // A slime already dead on load has been counted before, so LevelComplete skips it
                // and its splatter starts fully grown.
                alreadyCollected = true;
                bloodSplatterGo.transform.localScale = Vector3.one;
            }

            keyToUse = uid.uniqueId + Files.collectSlimeSizeTag;
            if (Files.Exists(Files.persistentObjs, keyToUse))
            {
                Vector3 vec = Files.Load<Vector3>(Files.persistentObjs, keyToUse);
                SetSlimeSize(vec);
            }
            else
            {
                // Any single missing key falls back to a fresh random value, so a partial record
                // still produces a complete slime.
                SetSlimeSize(Random.Range(-sizeVar, sizeVar), Random.Range(-xSizeVar, xSizeVar));
            }
            keyToUse = uid.uniqueId + Files.collectSlimeSplatterRotTag;
            if (Files.Exists(Files.persistentObjs, keyToUse))
            {
                float zVal = Files.Load<float>(Files.persistentObjs, keyToUse);
                SetSplatterRotation(zVal);
            }
            else
            {
                SetSplatterRotation();
            }
            keyToUse = uid.uniqueId + Files.collectSlimeColorTag;
            if (Files.Exists(Files.persistentObjs, keyToUse))
            {
                float lumVal = Files.Load<float>(Files.persistentObjs, keyToUse);
                SetColor(lumVal);
            }
            else
            {
                SetColor(Random.Range(colorMin, colorMax));
            }
        }
        else
        {
            Debug.LogError("Could not load slime skill information even though slimeSaved was loaded as being true");
        }
    }

    public void LevelComplete()
    {
        // Counts only slimes squashed in this play-through, and never menu slimes, then saves so
        // the dead state reloads next time.
        if (!alive && !alreadyCollected && !menuSlime) //if dead (collected) and not already added to the slimes collected total
        {
            GameMan.GM.AddSlimeCollected();
            SavePersistent();
        }
    }

}
