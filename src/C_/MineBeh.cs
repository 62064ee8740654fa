/*
 * A floating mine that bobs on a sine wave and explodes on contact. Explode plays a sound, sends
 * Death to non-Indestructible colliders within aoe and pushes Indestructible rigidbodies away. It
 * then spawns particles and hides and disables itself. After aoeTime it leaves an Explosive-layer
 * trigger of the same radius for another aoeTime. Save records the on/off state; Load restores it
 * at once and again after loadDelay, and only pickables can trigger it in between.
 */
using UnityEngine;

public class MineBeh : MonoBehaviour {
	public float explodeForce = 20, aoe = 3, aoeTime = .15f, floatSpeed = 5, floatSpeedRanVar = 1, floatAmp = 2, soundRadius = 4, soundOuterRadiusMulti = 5;
	public GameObject mineImage;
	public float loadDelay = 2;
	float startingY;
	bool initialised;
	bool state = true;
	CircleCollider2D col;
	SpriteRenderer sr;
	AudioSource AS;
	bool loading;
	bool saved, savedState;
	void Awake() {
		if (!initialised) {
			Initialise();
		}
	}
	void Initialise() {
		startingY = transform.position.y;
		// Randomised per mine so mines bob out of phase. With floatAmp 2, y ranges over startingY
		// ± 2.
		floatSpeed += Random.Range(-floatSpeedRanVar, floatSpeedRanVar);
		sr = mineImage.GetComponent<SpriteRenderer>();
		col = gameObject.GetComponent<CircleCollider2D>();
		mineImage.transform.rotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(0, 360)));
		// Sound
		AS = gameObject.AddComponent<AudioSource>();
		AS.loop = false;
		AS.playOnAwake = false;
		AS.spatialBlend = 1;
		AS.rolloffMode = AudioRolloffMode.Linear;
		AS.minDistance = soundRadius;
		AS.maxDistance = soundRadius * soundOuterRadiusMulti;
		initialised = true;
	}
	void Update() {
		// Does not check state, so an exploded mine keeps bobbing.
		float newY = startingY + floatAmp * Mathf.Sin(floatSpeed * Time.time);
		transform.position = new Vector3(transform.position.x, newY, transform.position.z);
	}
	void SetState(bool newState) {
		if (!initialised) {
			Initialise();
		}
		state = newState;
		sr.enabled = state;
		if (state) {
			col.enabled = !state;
		}
		col.enabled = state;
	}
	void OnTriggerEnter2D(Collider2D col) {
		if (col.gameObject.layer != LayerMask.NameToLayer("DeadlyTrigger")) {
			// Colliders on the DeadlyTrigger layer never set it off, and during loading only
			// pickables do.
			if (!loading || col.tag == "Pickable") {
				Explode();
			}
		}
	}
	void Explode() {
		AS.PlayOneShot(AudioMan.AM.mineExplosion, AudioMan.AM.mineExplosionVol);
		Collider2D[] surroundedObstacles = Physics2D.OverlapCircleAll(transform.position, aoe);
		for (int i = 0; i < surroundedObstacles.Length; i++) {
			if (surroundedObstacles[i].gameObject.layer != LayerMask.NameToLayer("Indestructible")) {
				surroundedObstacles[i].gameObject.SendMessage("Death", DeathTypes.EXPLODE, SendMessageOptions.DontRequireReceiver);
			} else if (surroundedObstacles[i].gameObject.GetComponent<Rigidbody2D>() != null) {
				// Pushes along the line from the mine's centre to the object, with magnitude
				// explodeForce.
				surroundedObstacles[i].gameObject.GetComponent<Rigidbody2D>().AddForce((surroundedObstacles[i].transform.position - transform.position).normalized * explodeForce);
				if (surroundedObstacles[i].gameObject.GetComponent<PickableBeh>() != null) {
					surroundedObstacles[i].GetComponent<PickableBeh>().CheckIfDroppedImmediately();
				}
			}
		}
		GameObject particles = Instantiate(ParticleMan.PM.mineExplosion, transform.position, ParticleMan.PM.missileExplosion.transform.rotation);
		particles.transform.SetParent(ParticleMan.PM.transform);

		StartCoroutine(spawnAoeForTime());
		SetState(false);
	}
	System.Collections.IEnumerator spawnAoeForTime() {
		// With aoeTime .15, the trigger exists from about .15 to .30 seconds after the blast.
		yield return new WaitForSeconds(aoeTime);

		GameObject aoeTrigger = new GameObject("aoe");
		aoeTrigger.layer = LayerMask.NameToLayer("Explosive");
		aoeTrigger.transform.position = gameObject.transform.position;
		CircleCollider2D col = aoeTrigger.AddComponent<CircleCollider2D>();
		col.isTrigger = true;
		col.radius = aoe;

		yield return new WaitForSeconds(aoeTime);
		Destroy(aoeTrigger);
	}
	public void Save() {
		if (!initialised) { Initialise(); }
		savedState = state;
		saved = true;
	}
	public void Load() {
		loading = true;
		if (!initialised) { Initialise(); }
		if (saved) {
			SetState(savedState);
		}
		StartCoroutine(LoadAfterTime());
	}
	System.Collections.IEnumerator LoadAfterTime() {
		yield return new WaitForSeconds(loadDelay);
		if (saved) {
			// A repeat of the restore in Load, so a mine set off by a pickable during the delay
			// returns to the saved state.
			SetState(savedState);
		}
		loading = false;
	}
}
