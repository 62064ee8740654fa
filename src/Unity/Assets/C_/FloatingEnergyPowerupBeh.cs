/*
 * Energy pickup that, once the living player's trigger touches it, turns off its own trigger and
 * flies toward the player with increasing speed. Within collectDis it is collected: it plays a
 * sound, grants energy unless the game reports the player dead, hides, and may schedule a respawn.
 * SetState switches visuals, particles and trigger together and snaps back to startPos. Save and
 * Load snapshot whether it is hidden and how long ago it was collected, so a reload resumes the
 * remaining respawn countdown.
 */
using UnityEngine;
using System.Collections;

public class FloatingEnergyPowerupBeh : MonoBehaviour {

	public int energyBonus = 10;
	public float regenMulti = 2.5f;
	public float regenTime = 3f;
	public SpriteRenderer spriteRenderer;
	public GameObject particles;
	public bool shouldRespawn = true;
	public float respawnTime = 5f;
	public float moveVariance = 0.3f;
	public float collectDis = 1f;
	public float particleDis = 1;
	public float moveTowardDelta = 20;

	bool state = true;
	bool moving;
	float lastCollected;
	CircleCollider2D colTrigger;
	GameObject player;
	Vector2 startPos;
	bool initialised = false;
	AudioSource AS;
	float startedMovingTime;
	bool saved = false;
	bool savedState;
	float savedRespawnTime;

	public bool State {
		get {
			return state;
		}
	}

	void Awake () {
		Initialise ();
	}

	void Initialise () {
		if (!initialised) {
			////////init audio object
			AS = gameObject.AddComponent<AudioSource> ();
			
			colTrigger = gameObject.GetComponent<CircleCollider2D> ();
			// Captured once, so each OnEnable, hide and Load returns to the position from first
			// initialisation.
			startPos = transform.position;
			initialised = true;
		}
	}

	void OnEnable () {
		Initialise ();
		transform.position = startPos;
	}

	void Update () {
		if (moving) {
			// Speed grows linearly with flight time; with moveTowardDelta 20 it is 20 units/s at
			// start, 30 after 0.5 s and 40 after 1 s.
			float curMoveTowardDelta = moveTowardDelta + ((Time.time - startedMovingTime) * moveTowardDelta);
			transform.position = Vector2.MoveTowards (transform.position, player.transform.position, curMoveTowardDelta * Time.deltaTime);
			if (Vector2.Distance (transform.position, player.transform.position) <= collectDis) {
				Collect (player);
			}
		}
	}

	void OnTriggerEnter2D (Collider2D col) {
		if (col.gameObject.tag == "Player" && !PlayerBeh.PB.Dead) {
			player = col.gameObject;
			// Turning off the trigger stops repeated pickups during the flight; SetState(true)
			// turns it back on.
			colTrigger.enabled = false;
			StartCoroutine (SpawnParticle ());
			moving = true;
			startedMovingTime = Time.time;
		}
	}

	IEnumerator SpawnParticle () {
		// The loop ends once the pickup is within particleDis or has been hidden by Collect, and
		// the effect then spawns at the player under its Particles child.
		while (state && Vector2.Distance (this.transform.position, player.transform.position) > particleDis) {
			yield return 0;
		}
		GameObject pickupEffect = Instantiate(ParticleMan.PM.energyPickup, player.transform.position, ParticleMan.PM.energyPickup.transform.rotation);
		pickupEffect.transform.SetParent (player.transform.Find ("Particles"));
	}

	void Collect (GameObject player) {
		AS.PlayOneShot (AudioMan.AM.energyPickup, AudioMan.AM.energyPickupVol);
		// The sound always plays, but energy and events are granted only while the game reports
		// the player alive.
		if (!GameMan.GM.PlayerDead) {
			PlayerAnimationBeh.PAM.EnergyCollected ();
			PlayerBeh.PB.AddEnergy (energyBonus);
			TBEventController.TBEC.EnergyPickup ();
		}
		if (shouldRespawn) {
			StartCoroutine (RespawnTimer (respawnTime));
		}
		moving = false;
		// Save uses this to work out how much of the respawn delay has already passed.
		lastCollected = Time.time;
		SetState (false);
	}

	void SetState (bool newState) {
		state = newState;
		particles.SetActive (state);
		spriteRenderer.enabled = state;
		colTrigger.enabled = state;
		//reset start pos
		transform.position = startPos;
	}

	IEnumerator RespawnTimer (float delay) {
		yield return new WaitForSeconds (delay);
		SetState (true);

	}

	public void Save () {
		if (!initialised) {
			Initialise ();
		}

		savedState = state;
		if (!state) {
			// For example, collected at t=40 and saved at t=42 stores 2 seconds elapsed.
			savedRespawnTime = Time.time - lastCollected;
		}

		saved = true;
	}

	public void Load () {
		if (!initialised) {
			Initialise ();
		}

		// Without a prior Save, Load leaves the pickup as it is.
		if (saved) {
			moving = false;
			transform.position = startPos;
			// Cancels any pending respawn and particle coroutine so that only the restored
			// countdown runs.
			StopAllCoroutines ();
			SetState (savedState);
			if (!state && shouldRespawn) {
				lastCollected = Time.time - savedRespawnTime;
				// With respawnTime 5 and 2 seconds saved, it reappears 3 seconds after loading;
				// lastCollected is rewound so a later Save measures from the original collection.
				StartCoroutine (RespawnTimer (respawnTime - savedRespawnTime));
			}
		}
	}
}
