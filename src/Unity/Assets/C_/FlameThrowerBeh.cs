/*
 * Turret that aims a flame jet at the player through a five-state machine run each Update. DORMANT
 * waits until the player is within maxRotDegree of the turret, in line of sight and in range.
 * OPENING triggers the open animation and waits for OpeningComplete. TRACKING slerps gunPivot
 * toward the player and flashes the indicator, then moves to ATTACKING when aimed within
 * attackAngle, or to CLOSING when sight is lost for trackingTime, the player is out of range, or
 * an on/off change is pending. ATTACKING enables the FlameJetBeh and keeps turning, and CLOSING
 * rotates back to startingDir, plays the close animation and returns to DORMANT.
 */
using UnityEngine;

public class FlameThrowerBeh : MonoBehaviour {

	public GameObject flameJet;
	public LayerMask LOSmask;
	public Transform gunPivot;
	public Transform firePos;
	public SpriteRenderer indicator;
	public ParticleSystem flameParticles;
	public float maxRotDegree = 90;
	public float maxTargetDis = 25;
	public float rotSpeed = 2;
	public float soundRadius = 4;
	public float soundOuterRadiusMulti = 5;
	bool state = true;
	bool turnedOn = true;
	public float trackingTime = 5;
	public float trackingIndicatorFlashTime = 0.3f;
	public float attackingIndicatorFlashTime = 0.1f;
	public float attackAngle = 10;
	public float closingSpeed = 5;

	Animator anim;
	GameObject player;
	States curBeh;
	Vector3 startingDir;
	Quaternion startingRot;
	bool initialised = false;
	GameObject target;
	float lastIndicatorFlash;
	float lastPlayerSighting;
	bool needsToTransition;
	FlameJetBeh flameJetBeh;
	AudioSource AS;
	bool finOpening = false;
	bool opening = false;
	float startedTracking;
	float attackStartedTime;
	bool attacking;
	public float flameLength;
	BoxCollider2D flameCol;
	bool finClosing = false;
	bool closing = false;

	public enum States {
		DORMANT,
		OPENING,
		TRACKING,
		ATTACKING,
		CLOSING
	}

	void Awake () {
		if (!initialised) {
			Initialise ();
		}
	}

	void Initialise () {
		////////init audio object
		AS = gameObject.AddComponent<AudioSource> ();
		AS.loop = false;
		AS.playOnAwake = false;
		AS.spatialBlend = 1;
		AS.rolloffMode = AudioRolloffMode.Linear;
		AS.minDistance = soundRadius;
		AS.maxDistance = soundRadius * soundOuterRadiusMulti;

		// Every start and Load begins in DORMANT with flames off.
		curBeh = States.DORMANT;
		attacking = false;
		player = GameObject.FindGameObjectWithTag ("Player");
		anim = gameObject.GetComponent<Animator> ();
		// startingDir is the world direction of the barrel at init and bounds tracking;
		// startingRot is restored every DORMANT frame.
		startingDir = gunPivot.transform.right;
		startingRot = gunPivot.transform.localRotation;
		flameJetBeh = flameJet.GetComponent<FlameJetBeh> ();
		flameCol = flameJet.GetComponent<BoxCollider2D> ();
		// Forwards to FlameJetBeh.SetState(false), whose own Initialise lets this run before the
		// jet's Awake.
		SetFlamesOn (false);

		initialised = true;
	}

	/// <summary>
	/// state changes at once, but turnedOn, which gates DORMANT, only follows it when EnactState
	/// runs.
	/// </summary>
	public void SetState (bool newState) {
		if (newState != state) {
			state = newState;
			needsToTransition = true;
		} else {
			needsToTransition = false;
		}
	}

	void EnactState () {
		turnedOn = state;
		needsToTransition = false;
	}

	void Update () {
		switch (curBeh) {
		case States.DORMANT:
			Dormant ();
			break;
		case States.OPENING:
			Open ();
			break;
		case States.TRACKING:
			Track ();
			break;
		case States.ATTACKING:
			Attack ();
			break;
		case States.CLOSING:
			Close ();
			break;
		}
	}

	public void Dormant () {
		if (needsToTransition) {//only change state when in this behaviour
			EnactState ();
		}
		//make sure flames are off
		SetFlamesOn (false);
		//make sure rot is right
		gunPivot.localRotation = startingRot;
		//do we see the player
		if (turnedOn) {
			// Measured from the fire position, and compared below against the turret body's right
			// rather than startingDir.
			Vector3 playerDirFromFP = (player.transform.position - firePos.transform.position).normalized;
			//is player in angle range
			if (Vector3.Angle (transform.right, playerDirFromFP) < maxRotDegree) {
				if(CheckLos(playerDirFromFP)) { //is player clear or LOS
					// Each passing check here also reports a deadly hazard to PlayerAnimationBeh,
					// because CheckDis and CheckLos both do so.
					if (CheckDis()) {
						curBeh = States.OPENING;
						return;
					}
				}
			}
		}
	}

	public void Open () {
		UpdateIndicator (false, 0f);
		SetFlamesOn (false);
		// The opening flag makes the Open trigger fire once rather than every frame while waiting.
		if (!opening) {
			anim.SetTrigger ("Open");
			opening = true;
			finOpening = false;
		}
		if (finOpening) {
			opening = false;
			finOpening = false;
			curBeh = States.TRACKING;
			return;
		}
	}

	public void Track () {
		
		// Tracking does not apply the change itself; it heads to CLOSING, which leads back to
		// DORMANT where the change is enacted.
		if (needsToTransition) { //if turned off while tracking
			curBeh = States.CLOSING;
			return;
		}

		SetFlamesOn (false);

		//don't know why but this seems to help aligning up with player
		UpdateIndicator (true, trackingIndicatorFlashTime);
		// The result is discarded, but a barrel ray that hits the player still refreshes
		// lastPlayerSighting.
		CheckLos(firePos.right);

		//if aligned with player and in attack range then attack
		Vector3 playerDirBarrel = (player.transform.position - gunPivot.transform.position).normalized;
		// For example, with attackAngle 10, a player 8° off the barrel, in range and visible along
		// it starts an attack.
		if (CheckDis() && CheckLos(firePos.right) && Vector3.Angle (firePos.right, playerDirBarrel) <= attackAngle) {
			curBeh = States.ATTACKING;
			return;
		}
		//if last seen tracking time has pased then resume original alignment
		else if (Time.time - lastPlayerSighting > trackingTime || !CheckDis()) {
			curBeh = States.CLOSING;
			return;
		} //if within max rot
		else if (Vector3.Angle (startingDir, playerDirBarrel) <= maxRotDegree) {
			Vector3 dir = (player.transform.position - gunPivot.position).normalized;
			float angle = Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg;
			Quaternion degreeRot = Quaternion.AngleAxis (angle, Vector3.forward);
			// Each frame covers a deltaTime*rotSpeed fraction of the remaining turn, about 3% at
			// 60 fps with rotSpeed 2, so the motion eases in.
			gunPivot.transform.rotation = Quaternion.Slerp (gunPivot.transform.rotation, degreeRot, Time.deltaTime * rotSpeed);
		}
	}

	public void Attack () {
		// Dropping to TRACKING lets the next frame turn flames off and route the pending change
		// through CLOSING.
		if (needsToTransition) { //if turned off during attack...
			curBeh = States.TRACKING;
			return;
		}

		UpdateIndicator (true, attackingIndicatorFlashTime);
		// The attacking flag means FlameJetBeh.SetState(true) is sent only on the first attacking
		// frame.
		SetFlamesOn (true);
		//track while attacking
		if (Vector3.Angle (startingDir, (player.transform.position - gunPivot.transform.position)) <= maxRotDegree) {
			Vector3 dir = (player.transform.position - gunPivot.position).normalized;
			float angle = Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg;
			Quaternion degreeRot = Quaternion.AngleAxis (angle, Vector3.forward);
			gunPivot.transform.rotation = Quaternion.Slerp (gunPivot.transform.rotation, degreeRot, Time.deltaTime * rotSpeed);
		}
		//if target out of/moved out of angle range then track
		if (Vector3.Angle (firePos.right, (player.transform.position - gunPivot.transform.position)) > attackAngle) {
			curBeh = States.TRACKING;
			return;
		} else {
			Vector3 playerDirFromFP = (player.transform.position - firePos.transform.position).normalized;
			//if target out of/moved out of distance or loss
			if (!CheckDis() || !CheckLos(playerDirFromFP)) {
				curBeh = States.TRACKING;
				return;
			}
		}
	}

	public void Close () {
		UpdateIndicator (false, 0f);
		SetFlamesOn (false);
		if (finClosing) {
			closing = false;
			finClosing = false;
			curBeh = States.DORMANT;
			return;
		} else {
			Vector3 rot = gunPivot.transform.right;
			// Unity's Vector3 comparison is approximate, so the slerp ends this branch once the
			// barrel is close enough to startingDir.
			if (rot != startingDir) {
				Vector3 dir = startingDir;
				float angle = Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg;
				Quaternion degreeRot = Quaternion.AngleAxis (angle, Vector3.forward);
				gunPivot.transform.rotation = Quaternion.Slerp (gunPivot.transform.rotation, degreeRot, Time.deltaTime * closingSpeed);
				// Without a pending switch, a player back in range, in sight and within
				// attackAngle cancels the close and resumes tracking.
				if (!needsToTransition) {
					Vector3 pf = (player.transform.position - firePos.transform.position).normalized;
					if (Vector3.Angle (startingDir, pf) < maxRotDegree) { //if within its range of attack
						if(CheckDis()) { 
							if(CheckLos(pf)) { //is player clear or LOS
								if(Vector3.Angle(firePos.right, (player.transform.position - gunPivot.transform.position).normalized) <= attackAngle) {
									curBeh = States.TRACKING;
									closing = false;
									finClosing = false;
									return;
								}
							}
						}
					}
				}
			} else {
				if (!closing) {
					// If layer 0 is already in the MissileLauncherClose state, closing counts as
					// done; otherwise the Close trigger fires once and ClosingComplete is awaited.
					if (!anim.GetCurrentAnimatorStateInfo (0).IsName ("MissileLauncherClose")) {
						closing = true;
						anim.SetTrigger ("Close");
					} else {
						finClosing = true;
					}
						//play close anim and when fin complet then return to dormant
				}
			}
		}
	}

	/// <summary>
	/// The off branch forwards every call, so FlameJetBeh.SetState(false) runs each frame in every
	/// state but ATTACKING.
	/// </summary>
	void SetFlamesOn (bool state) {
		if (state) {
			if (!attacking) {
				attacking = true;
				flameJetBeh.SetState (true);
			}
		} else {
			attacking = false;
			flameJetBeh.SetState (false);
		}
	}

	bool CheckDis () {
		// For example, with maxTargetDis 25, a distance of 24.9 passes and 25 does not.
		if (Vector2.Distance (firePos.transform.position, player.transform.position) < maxTargetDis) {
			PlayerAnimationBeh.PAM.DeadlyHazardEncountered ();
			return true;
		}
		return false;
	}

	bool CheckLos (Vector2 dir) {//raycast till something hit and check its tag
		// An infinite ray stops at the first LOSmask collider, and anything not tagged PlayerHit
		// counts as blocking.
		float distance = Mathf.Infinity;
		RaycastHit2D hit = Physics2D.Raycast (firePos.position, dir, distance, LOSmask);	
		if (hit.collider != null) {
			if (hit.collider.tag == "PlayerHit") {
				PlayerAnimationBeh.PAM.DeadlyHazardEncountered ();
				lastPlayerSighting = Time.time;
				return true;
			}
		}
		return false;
	}

	void UpdateIndicator (bool indicatorState, float rate) {
		if (indicatorState) {
			// The sprite toggles every rate seconds, so with 0.3 it is on 0.3 s and off 0.3 s,
			// beeping each time it turns on.
			if (Time.time - lastIndicatorFlash > rate) {
				indicator.enabled = !indicator.enabled;
				if (indicator.enabled) {
					AS.PlayOneShot (AudioMan.AM.missileLauncherIndicator, AudioMan.AM.missileLauncherIndicatorVol);
				}
				lastIndicatorFlash = Time.time;
			}
		} else {
			indicator.enabled = false;
		}
	}

	/// <summary>
	/// Open and Close poll these flags to leave their states.
	/// </summary>
	public void OpeningComplete () {
		finOpening = true;
	}

	public void ClosingComplete () {
		finClosing = true;
	}

	public void PlayOpen () {
		AS.PlayOneShot (AudioMan.AM.missileLauncherOpen, AudioMan.AM.missileLauncherOpenVol);
	}

	public void PlayHatchOpen () {
		AS.PlayOneShot (AudioMan.AM.missileLauncherHatchOpen, AudioMan.AM.missileLauncherHatchOpenVol);
	}

	public void PlayClose () {
		AS.PlayOneShot (AudioMan.AM.missileLauncherClose, AudioMan.AM.missileLauncherCloseVol);
	}

	public void PlayHatchClose () {
		AS.PlayOneShot (AudioMan.AM.missileLauncherHatchClose, AudioMan.AM.missileLauncherHatchCloseVol);
	}

	public void Load () {
		if (!initialised) {
			Initialise ();
		}

		opening = false;
		finOpening = false;
		closing = false;
		finClosing = false;

		// Rebind returns the animator to its defaults; gunPivot's rotation is restored by DORMANT
		// on the next frame.
		anim.Rebind ();
		UpdateIndicator (false, 0f);
		SetFlamesOn (false);
		curBeh = States.DORMANT;
	}
}
