/*
 * Spins a UI orb image and swaps its sprite once per animation cycle. A coroutine starts the
 * Animation clip at a random point, then on each cycle picks a sprite (normal, brain or special),
 * rerolls the spin speed, replays the clip and waits the clip length plus a random delay. Update
 * applies the current speed and direction every frame. The brain chance grows with each
 * consecutive normal pick. Special sprites are shuffled once and then shown in turn, with a
 * randomised minimum gap between them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MenuOrbAnimationBeh : MonoBehaviour {

    public float brainChanceBase = 0.05f;
    public float brainChanceIncr = 0.01f;

    public float specialChance = 0.05f;
    public Sprite[] specialSprites;
    public float specialMinTimeBase = 5.0f;
    public float specialMinTimeVar = 2.0f;

    public float animDelayVariance = 2.0f;
    public float animDelayVarianceMin;

    public float rotSpeedBase = 80.0f;
    public float rotSpeedVariance = 25.0f;

    public bool clockwise = true;
    private int rotDir = 1; // Rotation direction (1 or -1)
    public Sprite normalSprite;
    public Sprite brainSprite;

    private Animation anim;
    private Image img;
    private RectTransform rt;

    private float rotSpeed;
    private int brainRanCount;
    private float brainChance;
    private int counter;

    private float lastSpecial;
    private float specialDelay;

	void Awake () {
        img = gameObject.GetComponent <Image> ();
        anim = gameObject.GetComponent <Animation> ();
        rt = gameObject.GetComponent <RectTransform> ();

        brainChance = brainChanceBase;
        if (!clockwise) rotDir = -1;
        // StartCoroutine runs the coroutine only up to its first wait, and RandomBrain reads
        // specialSprites only after that wait, so the shuffle below is finished before any use.
        StartCoroutine (AnimController ());

        // Shuffle special sprites around
        for (int i = 0; i<specialSprites.Length; i++) {
            // The integer Random.Range excludes its maximum, so ranIndex lies in 0..i. This swaps
            // each element with a random earlier or equal slot.
            int ranIndex = Random.Range (0, i + 1);
            Sprite temp = specialSprites [i];
            specialSprites [i] = specialSprites [ranIndex];
            specialSprites [ranIndex] = temp;
        }

        specialDelay = specialMinTimeBase + Random.Range (-specialMinTimeVar, specialMinTimeVar);
	}

    void RandomBrain() {
        float ranPoint = Random.value;
        // With a base of 0.05 and an increment of 0.01, three normal picks in a row raise the
        // chance to 0.08.
        float rangeMax = brainChance + brainChanceIncr * brainRanCount; // Increment chance for brain with every normal sprite
        if (ranPoint < rangeMax) {
            // A special sprite needs all three conditions: special sprites exist, the
            // specialChance roll passes, and specialDelay seconds have passed since the last
            // special sprite. Otherwise a winning roll shows the brain sprite.
            if (specialSprites.Length > 0 && Random.value < specialChance && Time.time - lastSpecial > specialDelay) {
                // The counter modulo the array length cycles through the shuffled order, wrapping
                // back to the start.
                img.sprite = specialSprites [counter % specialSprites.Length];
                counter++;
                specialDelay = specialMinTimeBase + Random.Range (-specialMinTimeVar, specialMinTimeVar);
                lastSpecial = Time.time;
            } else {
                img.sprite = brainSprite;
            }
            // Any brain or special result resets the extra chance back to brainChance.
            brainRanCount = 0;
        } else {
            img.sprite = normalSprite;
            brainRanCount++;
        }
    }

    void RandomRotSpeed() {
        rotSpeed = rotSpeedBase + Random.Range (-rotSpeedVariance, rotSpeedVariance);
    }

    void Update () {
        // rotDir is -1 when clockwise is off. Multiplying by deltaTime makes rotSpeed degrees per
        // second around the forward axis.
        rt.Rotate (transform.forward * Time.deltaTime * rotSpeed * rotDir); // Rotate the circle
    }

    IEnumerator AnimController() {
        // The first pass starts the clip at a random time and waits randomPoint seconds before the
        // first sprite pick, so several orbs do not change in step.
        float length = anim [anim.clip.name].length;
        float randomPoint = Random.Range (0.0f, length);
        float yieldTime = randomPoint; // Overall yield time

        anim.Play ();
        anim [anim.clip.name].time = randomPoint;
        yield return new WaitForSeconds (yieldTime);

        while (true) {
            RandomBrain ();
            RandomRotSpeed ();
            anim.Play ();
            // With a clip length of 1 s and delay bounds of 0 and 2, each cycle lasts between 1
            // and 3 seconds.
            yieldTime = anim.clip.length+Random.Range (animDelayVarianceMin, animDelayVariance); // Overall yield time
            yield return new WaitForSeconds (yieldTime);
        }
    }
}
