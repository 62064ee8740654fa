/*
 * Builds a checkpoint beam at runtime between two base markers, using their vertical gap to size a
 * trigger collider, the beam sprite, the particle lifetime and a looping positional hum. When the
 * player enters while the checkpoint is enabled and untriggered, SetState(false) swaps the base
 * sprites, Update fades the beam toward the triggered colours, and the checkpoint registers itself
 * with GameMan. While a kinematic player stays inside the trigger, it is bobbed on a sine wave
 * around the respawn height. Public entry points run Initialise first, so they work even if called
 * before Awake.
 */
using UnityEngine;

public class CheckpointBeh : MonoBehaviour {

    public Transform respawnMarker;
    public Transform bottomBase;
    public Transform topBase;

    public float audioRadius = 8;
    public float audioOuterRadiusMulti = 4;
    public float triggerWidth = 1;
    public float beamWidth = 2;
    public float floatAmp = 0.2f;
    public float floatSpeed = 0.5f;

    public float colorBlendIncr = 0.1f;

    public Color startBackgroundColor;
    public Color startForegroundColor;
    public Color triggeredBackgroundColor;
    public Color triggeredForegroundColor;

    public Sprite startingSprite;
    public Sprite triggeredSprite;

    public GameObject bg;
    public GameObject fg;

    public ParticleSystem particles;
    bool checkpointEnabled = false;
    bool initialised = false;
    BoxCollider2D col;
    float startingYPos;
    /// <summary>
    /// Lerp factor for the colour fade. SetState resets it to 0, and Update raises it by
    /// colorBlendIncr per second. With 0.1, the factor reaches 0.5 after 5 s and 1 after 10 s.
    /// </summary>
    float colorBlendTime;

    SpriteRenderer bgSr;
    SpriteRenderer fgSr;
    SpriteRenderer topSr;
    SpriteRenderer bottomSr;

    bool state = true; //Enabled state of normal and not triggered
    AudioSource AS;
    AudioSource activatedAS;
    
    Rigidbody2D prb;

    bool saved = false;
    bool savedState = false;

    private void Awake() {

        // The initialised flag lets SetCheckpointEnabled, SetState, Save or Load run setup first
        // if another object calls them before this Awake.
        if (!initialised) Initialise();
    }

    private void Initialise() {

        if (!initialised) {
            initialised = true;

            // Midpoint and gap of the two bases. With bottom at y -2 and top at y 4, yPos is 1 and
            // distance is 6. The trigger is then 6 tall and centred at 1, and the beam is scaled
            // to 7.
            float yPos = (bottomBase.transform.localPosition.y + topBase.transform.localPosition.y) / 2;
            float distance = Mathf.Abs(topBase.transform.localPosition.y - bottomBase.transform.localPosition.y);

            prb = GameObject.FindGameObjectWithTag("Player").GetComponent<Rigidbody2D>();

            col = gameObject.AddComponent<BoxCollider2D>();
            gameObject.layer = LayerMask.NameToLayer("Checkpoint");
            col.isTrigger = true;
            col.offset = new Vector2(0, yPos);
            col.size = new Vector2(triggerWidth, distance);
            respawnMarker.localPosition = new Vector2(0, yPos);
            // Stored in world space after the marker is moved to the midpoint. BobUpAndDown
            // oscillates the player around this height.
            startingYPos = respawnMarker.position.y;

            bg.transform.localPosition = new Vector2(0, yPos);
            bg.transform.localScale = new Vector2(beamWidth, distance + 1);

            bgSr = bg.GetComponent<SpriteRenderer>();
            fgSr = fg.GetComponent<SpriteRenderer>();

            bgSr.color = startBackgroundColor;
            fgSr.color = startForegroundColor;

            topSr = topBase.GetComponent<SpriteRenderer>();
            bottomSr = bottomBase.GetComponent<SpriteRenderer>();

            topSr.sprite = startingSprite;
            bottomSr.sprite = startingSprite;

            // Lifetime is set so particles rise about the beam height before dying. A distance of
            // 6 at a top speed of 3 gives 2 s.
            particles.startLifetime = distance / particles.velocityOverLifetime.y.constantMax;

            AS = respawnMarker.gameObject.AddComponent<AudioSource>();
            AS.loop = true;
            AS.clip = AudioMan.AM.checkpointHum;
            AS.spatialBlend = 1;
            AS.rolloffMode = AudioRolloffMode.Linear;
            AS.minDistance = audioRadius;
            AS.maxDistance = audioRadius * audioOuterRadiusMulti;
            AS.volume = AudioMan.AM.checkpointHumVol;
            AS.Play();

            // A second source for the one-shot activation sound, so it does not interrupt the
            // looping hum on the respawn marker.
            activatedAS = gameObject.AddComponent<AudioSource>();
        }
    }

    void Update() {

        if (state) {

            // Lerp starts from the current colour each frame, and once the factor reaches 1 it
            // lands exactly on the target, which ends this branch.
            if (bgSr.color != startBackgroundColor) {
                bgSr.color = Color.Lerp(bgSr.color, startBackgroundColor, colorBlendTime);
                fgSr.color = Color.Lerp(fgSr.color, startForegroundColor, colorBlendTime);
                colorBlendTime += colorBlendIncr * Time.deltaTime;
            }
        } else {
            
            if (bgSr.color != triggeredBackgroundColor) {
                bgSr.color = Color.Lerp(bgSr.color, triggeredBackgroundColor, colorBlendTime);
                fgSr.color = Color.Lerp(fgSr.color, triggeredForegroundColor, colorBlendTime);
                colorBlendTime += colorBlendIncr * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Shows or hides the particles, beam and trigger. Disabling also resets the base sprites but
    /// leaves state untouched.
    /// </summary>
    public void SetCheckpointEnabled(bool newEnabled) {

        if (!initialised) Initialise();

        checkpointEnabled = newEnabled;

        particles.gameObject.SetActive(checkpointEnabled);
        col.enabled = checkpointEnabled;
        bg.SetActive(checkpointEnabled);
        fg.SetActive(checkpointEnabled);

        if (!checkpointEnabled) {
            topBase.GetComponent<SpriteRenderer>().sprite = startingSprite;
            bottomBase.GetComponent<SpriteRenderer>().sprite = startingSprite;
        }
    }

    void OnTriggerEnter2D(Collider2D col) {

        // Because SetState(false) clears state, this fires once per reset cycle. A dead player is
        // ignored.
        if (checkpointEnabled && state && col.tag == "Player") {
            if (!PlayerBeh.PB.Dead) {
                SetState(false);
                PlayerAnimationBeh.PAM.CheckpointEntered();
                activatedAS.PlayOneShot(AudioMan.AM.checkpointActivated, AudioMan.AM.checkpointActivatedVol);
                GameMan.GM.SetCheckpoint(this);
            }
        }
    }

    void OnTriggerStay2D(Collider2D col) {

        if (col.tag == "Player") {
            // prb is the tagged player's body, found once in Initialise. Bobbing applies only
            // while it is kinematic, as ReturnToCheckpoint leaves it.
            if (prb.isKinematic) {
                BobUpAndDown(col.gameObject.transform);
            }
        }
    }

    public void SetState(bool newState) {

        if (!initialised) Initialise();

        state = newState;
        colorBlendTime = 0;

        if (state) {
            topSr.sprite = startingSprite;
            bottomSr.sprite = startingSprite;
        } else {
            topSr.sprite = triggeredSprite;
            bottomSr.sprite = triggeredSprite;
        }
    }

    private void BobUpAndDown(Transform player) {

        // With floatAmp 0.2 and floatSpeed 0.5, the player moves ±0.2 around startingYPos with a
        // period of about 12.6 s.
        float yPos = startingYPos + floatAmp * Mathf.Sin(floatSpeed * Time.time);

        player.position = new Vector3(player.position.x, yPos, player.position.z);
    }

    /// <summary>
    /// Clears tutorial and thought-bubble UI, then makes the player kinematic and places it on the
    /// marker at the trigger's centre, so OnTriggerStay2D then bobs it.
    /// </summary>
    public void ReturnToCheckpoint(GameObject player) {

        if (GameMan.GM.isTutorial) {

            HUDMan.HM.CloseActiveTutorial();
        }

        HUDMan.HM.CancelAllThoughtBubbles(true);

        player.GetComponent<Rigidbody2D>().isKinematic = true;
        player.transform.position = respawnMarker.position;
    }

    /// <summary>
    /// Only the triggered state is saved. Load applies it through SetState, which restarts the
    /// colour fade, and does nothing if Save was never called.
    /// </summary>
    public void Save() {

        if (!initialised) Initialise();

        savedState = state;
        saved = true;
    }

    public void Load() {

        if (!initialised) Initialise();

        if (saved) {
            SetState(savedState);
        }
    }
}
