/*
 * Handles a battery's death. Death runs once per life, and not after the player has died. It
 * starts a coroutine for the effect that ends in SetInactive, which switches the battery off
 * through BatteryBeh, docks it in its dispenser if it has one and restores its look. Acid gets a
 * cross-fade into a corroded copy, and every other handled death type uses the same short
 * explosion. Awake caches the components and builds a 3D AudioSource once, and the coroutines
 * depend on both.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(PickableBeh))]
public class BatteryDeathMan : MonoBehaviour {

	BatteryBeh batteryBeh;
	PickableBeh pickBeh;
	SpriteRenderer sr;
	Rigidbody2D rb;
	Sprite normalSprite;
	bool initialised;

	AudioSource AS;

	public GameObject corrodedBattery;

	public Color opaque;
	public Color transparent;

	public Sprite burnedBatterySprite;
	public float normalDeathTime = 0.75f;
	public float soundRadius = 4f;
	public float soundOuterRadiusMulti = 5f;
	float explodeTime = 0.1f;

	public float colorBlendIncr = 1f;
	public float colorBlendTick = 0.01f;
	public float fadeOutTick = 0.1f;
	public float fadeOutIncr = 0.05f;


	void Awake() {
		Initialise();
	}

	void Initialise() {
		if(!initialised) {

			// Fully 3D sound with linear falloff: full volume within soundRadius, silent beyond
			// soundRadius times soundOuterRadiusMulti, which is 4 to 20 units with the defaults.
			AS = gameObject.AddComponent<AudioSource>();
			AS.loop = false;
			AS.playOnAwake = false;
			AS.spatialBlend = 1;
			AS.rolloffMode = AudioRolloffMode.Linear;
			AS.minDistance = soundRadius;
			AS.maxDistance = soundRadius * soundOuterRadiusMulti;

			sr = gameObject.GetComponent<SpriteRenderer>();
			normalSprite = sr.sprite;
			rb = gameObject.GetComponent<Rigidbody2D>();
			pickBeh = gameObject.GetComponent<PickableBeh>();
			batteryBeh = gameObject.GetComponent<BatteryBeh>();

			initialised = true;
		}
	}

	public void Death(DeathTypes fate) {

		pickBeh.CheckIfDroppedImmediately();

		// Dead is set before any coroutine starts, so a repeated Death call during the effect does
		// nothing.
		if(!pickBeh.Dead && !GameMan.GM.PlayerDead) {
			pickBeh.Dead = true;
			transform.SetParent(null);
			
			switch(fate) {
			case DeathTypes.LASER:
				StartCoroutine(Explode());
				break;
			case DeathTypes.FIRE:
				StartCoroutine(Explode());
				break;	
			case DeathTypes.EXPLODE:
				StartCoroutine(Explode());
				break;
			case DeathTypes.CRUSH:
				StartCoroutine(Explode());
				break;
			case DeathTypes.ACID:
				StartCoroutine(Acid());
				break;
			case DeathTypes.SAW:
				StartCoroutine(Explode());
				break;
			default:
				break;
			}
		}
	}

	IEnumerator DeathProcess(float delay) {
		yield return new WaitForSeconds(delay);
		SetInactive();
	}
	
	IEnumerator Fire() {
		GameObject burntEffect = Instantiate(ParticleMan.PM.burntEffect, transform.position, Quaternion.identity);
		burntEffect.transform.SetParent(gameObject.transform);
		
		sr.sprite = burnedBatterySprite;
		
		yield return new WaitForSeconds(normalDeathTime);
		
		Destroy(burntEffect);
		
		float colorBlendTime = 0;
		
		// Color.Lerp clamps t to 0..1 and each step starts from the current colour. With
		// colorBlendIncr 1, the first pass (t 0) changes nothing and the second (t 1) lands
		// exactly on transparent, which ends the loop.
		while(sr.color != transparent) {
			sr.color = Color.Lerp(sr.color, transparent, colorBlendTime);
			colorBlendTime += colorBlendIncr;
			yield return new WaitForSeconds(colorBlendTick);
		}
		
		SetInactive();
	}
	
	IEnumerator Explode() {
		yield return new WaitForSeconds(explodeTime);
		
		AS.PlayOneShot(AudioMan.AM.mineExplosion, AudioMan.AM.mineExplosionVol);

		GameObject explodeEffect = Instantiate(ParticleMan.PM.playerExplosion, transform.position, Quaternion.identity);
		// The effect is parented to ParticleMan's object, so it stays put when SetInactive moves
		// this battery.
		explodeEffect.transform.SetParent(ParticleMan.PM.gameObject.transform);
		
		SetInactive();
	}
	
	IEnumerator Acid() {
		AS.PlayOneShot(AudioMan.AM.acidDeath, AudioMan.AM.acidDeathVol);
		
		GameObject vapour = Instantiate(ParticleMan.PM.acidVapour, transform.position, Quaternion.identity);
		
		GameObject corrodedCopy = Instantiate(corrodedBattery, transform.position, transform.rotation);
		
		corrodedCopy.transform.SetParent(gameObject.transform);
		
		SpriteRenderer csr = corrodedCopy.GetComponent<SpriteRenderer>();
		// The corroded copy uses the battery's sorting layer and order so the two overlap during
		// the cross-fade.
		csr.sortingLayerName = sr.sortingLayerName;
		csr.sortingOrder = sr.sortingOrder;
		
		vapour.transform.SetParent(gameObject.transform);
		
		transform.SetParent(null);
		
		float colorBlendTime = 0;
		
		// Both colours move with the same t, so the battery fades out while the copy fades in. The
		// loop ends once the battery is transparent.
		while(sr.color != transparent) {
			sr.color = Color.Lerp(sr.color, transparent, colorBlendTime);
			csr.color = Color.Lerp(csr.color, opaque, colorBlendTime);
			colorBlendTime += colorBlendIncr;
			yield return new WaitForSeconds(colorBlendTick);
		}
		
		colorBlendTime = 0;
		
		// t rises by fadeOutIncr per fadeOutTick, so with 0.05 and 0.1 it reaches 1 after about 20
		// steps, roughly 2 seconds.
		while(csr.color != transparent) {
			csr.color = Color.Lerp(csr.color, transparent, colorBlendTime);
			colorBlendTime += fadeOutIncr;
			yield return new WaitForSeconds(fadeOutTick);
		}
		
		Destroy(vapour);
		Destroy(corrodedCopy);
		
		SetInactive();
	}

	void SetInactive() {
		batteryBeh.SetBatteryActive(false, false);
		if(batteryBeh.Dispenser != null) {
			transform.SetParent(batteryBeh.Dispenser.transform);
			batteryBeh.Dispenser.SetToDockTransform();
		}
		else transform.SetParent(null);
		
		// A static body no longer moves. The sprite returns to the one cached in Initialise and
		// the colour to opaque, undoing any fade.
		rb.bodyType = RigidbodyType2D.Static;
		
		sr.sprite = normalSprite;
		sr.color = opaque;
		rb.gravityScale = 1f;
	}
}
