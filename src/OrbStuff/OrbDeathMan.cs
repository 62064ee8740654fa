/*
 * Handles an orb's death. Death runs once per life, and not after the player has died. It maps
 * each death type to a coroutine: laser and saw split the orb into two prefab halves flung apart,
 * fire swaps to a burned sprite and fades, explode and crush play an explosion, and acid
 * cross-fades into a corroded copy. Each path calls SetInactive, which switches the orb off
 * through OrbBeh, parents it to its dispenser or to nothing, freezes its body and restores its
 * sprite and colour. Awake caches the components and builds a 3D AudioSource that the coroutines
 * rely on.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(PickableBeh))]
public class OrbDeathMan : MonoBehaviour {

	public bool log;

	OrbBeh orbBeh;
	PickableBeh pickBeh;
	SpriteRenderer sr;
	Rigidbody2D rb;
	Sprite normalSprite;
	bool initialised;

	AudioSource AS;

	public GameObject orbCutOnePrefab;
	public GameObject OrbCutTwoPrefab;

	public GameObject corrodedOrb;

	public Color opaque;
	public Color transparent;

	public Sprite burnedOrbSprite;
	public float normalDeathTime = 0.75f;
	public float soundRadius = 4f;
	public float soundOuterRadiusMulti = 5f;
	float explodeTime = 0.1f;

	public float laserForce = 10;
	public float laserDeathVelMulti = 0.5f;
	public float laserDeathTorque = 2;

	public float colorBlendIncr = 1f;
	public float colorBlendTick = 0.01f;
	public float fadeOutTick = 0.1f;
	public float fadeOutIncr = 0.05f;

	void Awake() {
		Initialise();
	}	

	void Initialise() {
		if(!initialised) {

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
			orbBeh = gameObject.GetComponent<OrbBeh>();
			pickBeh = gameObject.GetComponent<PickableBeh>();
			
			initialised = true;
		}
	}

	public void Death(DeathTypes fate) {

		pickBeh.CheckIfDroppedImmediately();

		// Dead is set before any coroutine starts, so repeated Death calls do nothing. An
		// unhandled type still marks the orb dead and unparents it.
		if(!pickBeh.Dead && !GameMan.GM.PlayerDead) {
			pickBeh.Dead = true;
			transform.SetParent(null);
			
			switch(fate) {
			case DeathTypes.LASER:
				StartCoroutine(Laser());
				break;
			case DeathTypes.FIRE:
				StartCoroutine(Fire());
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
				StartCoroutine(Saw());
				break;
			default:
				break;
			}
		}
	}

	IEnumerator DeathProcess() {
		yield return new WaitForSeconds(normalDeathTime);
		SetInactive();
	}

	IEnumerator Laser() {

		AS.PlayOneShot(AudioMan.AM.laserOrbDeath, AudioMan.AM.laserOrbDeathVol);

		GameObject cutOrbOne = Instantiate(orbCutOnePrefab, transform.position, Quaternion.identity);
		
		Rigidbody2D rb1 = cutOrbOne.GetComponent<Rigidbody2D>();

		rb1.gravityScale = rb.gravityScale;

		// Each half inherits a scaled copy of the orb's last velocity plus a sideways push. With
		// LastVel (2, 0), multi 0.5 and force 10, this half gets (-9, 0) and the other half (11,
		// 0).
		rb1.velocity = pickBeh.LastVel * laserDeathVelMulti;
		rb1.velocity += -Vector2.right * laserForce;

		// The halves spin in opposite directions with equal torque.
		rb1.AddTorque(laserDeathTorque);

		GameObject cutOrbTwo = Instantiate(OrbCutTwoPrefab, transform.position, Quaternion.identity);

		Rigidbody2D rb2 = cutOrbTwo.GetComponent<Rigidbody2D>();

		rb2.gravityScale = rb.gravityScale;

		rb2.velocity = pickBeh.LastVel * laserDeathVelMulti;
		rb2.velocity += Vector2.right * laserForce;

		rb2.AddTorque(-laserDeathTorque);

		// SetInactive runs straight away, while the halves keep moving on their own bodies.
		SetInactive();

		yield return new WaitForSeconds(normalDeathTime);
		
		// After normalDeathTime each half fades and then destroys its own GameObject, independent
		// of this orb.
		StartCoroutine(FadeOutAndDestroy(cutOrbOne.GetComponent<SpriteRenderer>()));
		StartCoroutine(FadeOutAndDestroy(cutOrbTwo.GetComponent<SpriteRenderer>()));
		
		if(orbBeh.Dispenser != null) {
			transform.SetParent(orbBeh.Dispenser.transform);
		}
		else transform.SetParent(null);
}

	IEnumerator Saw() {
		
		AS.PlayOneShot(AudioMan.AM.sawDeath, AudioMan.AM.sawDeathVol);

		// SetInactive runs before the halves spawn, so rb.gravityScale is already 1 when the
		// halves copy it.
		SetInactive();

		GameObject cutOrbOne = Instantiate(orbCutOnePrefab, transform.position, Quaternion.identity);
		
		Rigidbody2D rb1 = cutOrbOne.GetComponent<Rigidbody2D>();
		
		rb1.gravityScale = rb.gravityScale;
		
		rb1.velocity = pickBeh.LastVel * laserDeathVelMulti;
		rb1.velocity += -Vector2.right * laserForce;
		
		rb1.AddTorque(laserDeathTorque);
		
		GameObject cutOrbTwo = Instantiate(OrbCutTwoPrefab, transform.position, Quaternion.identity);
		
		Rigidbody2D rb2 = cutOrbTwo.GetComponent<Rigidbody2D>();
		
		rb2.gravityScale = rb.gravityScale;
		
		rb2.velocity = pickBeh.LastVel * laserDeathVelMulti;
		rb2.velocity += Vector2.right * laserForce;
		
		rb2.AddTorque(-laserDeathTorque);
		
		yield return new WaitForSeconds(normalDeathTime);
		
		StartCoroutine(FadeOutAndDestroy(cutOrbOne.GetComponent<SpriteRenderer>()));
		StartCoroutine(FadeOutAndDestroy(cutOrbTwo.GetComponent<SpriteRenderer>()));
		
		if(orbBeh.Dispenser != null) {
			transform.SetParent(orbBeh.Dispenser.transform);
		}
		else transform.SetParent(null);
	}
	

	IEnumerator Fire() {
		AS.PlayOneShot(AudioMan.AM.flameDeath, AudioMan.AM.flameDeathVol);

		GameObject burntEffect = Instantiate(ParticleMan.PM.burntEffect, transform.position, Quaternion.identity);
		burntEffect.transform.SetParent(gameObject.transform);

		sr.sprite = burnedOrbSprite;
		
		yield return new WaitForSeconds(normalDeathTime);
		
		Destroy(burntEffect);
		
		float colorBlendTime = 0;
		
		while(sr.color != transparent) {
			sr.color = Color.Lerp(sr.color, transparent, colorBlendTime);
			colorBlendTime += colorBlendIncr;
			yield return new WaitForSeconds(colorBlendTick);
		}
		
		SetInactive();
	}

	IEnumerator Explode() {
		// The sound plays at once, and only the particle effect waits for explodeTime.
		AS.PlayOneShot(AudioMan.AM.mineExplosion, AudioMan.AM.mineExplosionVol);

		yield return new WaitForSeconds(explodeTime);

		GameObject explodeEffect = Instantiate(ParticleMan.PM.playerExplosion, transform.position, Quaternion.identity);
		explodeEffect.transform.SetParent(ParticleMan.PM.gameObject.transform);
		
		SetInactive();
	}

	IEnumerator Acid() {
		AS.PlayOneShot(AudioMan.AM.acidDeath, AudioMan.AM.acidDeathVol);

		GameObject vapour = Instantiate(ParticleMan.PM.acidVapour, transform.position, Quaternion.identity);

		GameObject corrodedCopy = Instantiate(corrodedOrb, transform.position, transform.rotation);

		corrodedCopy.transform.SetParent(gameObject.transform);

		SpriteRenderer csr = corrodedCopy.GetComponent<SpriteRenderer>();
		csr.sortingLayerName = sr.sortingLayerName;
		csr.sortingOrder = sr.sortingOrder;

		vapour.transform.SetParent(gameObject.transform);

		// Docking to the dispenser happens first, and the corroded copy and vapour, as children of
		// the orb, move with it.
		if(orbBeh.Dispenser != null) {
			transform.SetParent(orbBeh.Dispenser.transform);
		}

		float colorBlendTime = 0;
		
		// One shared t fades the orb out and the copy in, and with colorBlendIncr 1 this takes two
		// ticks.
		while(sr.color != transparent) {
			sr.color = Color.Lerp(sr.color, transparent, colorBlendTime);
			csr.color = Color.Lerp(csr.color, opaque, colorBlendTime);
			colorBlendTime += colorBlendIncr;
			yield return new WaitForSeconds(colorBlendTick);
		}

		colorBlendTime = 0;
		
		// With fadeOutIncr 0.05 and fadeOutTick 0.1, t reaches 1 after about 20 steps, roughly 2
		// seconds.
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
		if(orbBeh.Dispenser != null) {

			orbBeh.SetOrbActive(false);
			transform.SetParent(orbBeh.Dispenser.transform);
		}
		else {
			orbBeh.SetOrbActive(false);
			transform.SetParent(null);
		}

		// The body is made kinematic and then static so the orb stays where it is docked. Sprite
		// and colour then return to the values cached in Initialise.
		rb.isKinematic = true;
		rb.bodyType = RigidbodyType2D.Static;

		sr.sprite = normalSprite;
		sr.color = opaque;
		rb.gravityScale = 1;
	}

	IEnumerator FadeOutAndDestroy(SpriteRenderer spriteRen) {
		float colorBlendTime = 0;
		// Each step lerps from the current colour. Because Lerp clamps t, the loop ends at the
		// latest once the accumulated t reaches 1.
		while(spriteRen.color != transparent) {
			spriteRen.color = Color.Lerp(spriteRen.color, transparent, colorBlendTime);
			colorBlendTime += fadeOutIncr;
			yield return new WaitForSeconds(fadeOutTick);
		}
		
		// This destroys the renderer's whole GameObject, not just the renderer.
		Destroy(spriteRen.gameObject);
	}
}
