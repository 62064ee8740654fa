/*
 * Runs a flame jet whose damaging trigger box extends along transform.up, with its length limited
 * by a circle cast against mask. Initialise records the box's authored height as the maximum and
 * starts switched off. An intermittent jet then waits startDelay in a coroutine, while a constant
 * jet turns on at once. A coroutine moves the box length toward triggerLength each frame, and a
 * repeating invoke scales the looping sound with that length. state is the external on/off switch
 * set by SetState, and active is whether flames are burning now. Update cycles active on
 * onTime/offTime for intermittent jets and recomputes the length when tracked Indestructible
 * objects enter, leave or move.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FlameJetBeh : MonoBehaviour {

	public bool intermittent;
	public float startDelay;
	public float onTime;
	public float offTime;
	public ParticleSystem flameParticles;
	public BoxCollider2D triggerBox;
	public LayerMask mask;
	public float flameSpeed = 20;
	public float soundRadius = 3;
	public float soundOuterRadiusMulti = 4;
	public bool log = false;


	bool state = true;
	bool active = true;
	float lastSwitch;
	float maxTriggerLength;
	float triggerLength;
	List<Transform> intersectingObjs = new List<Transform> ();
	bool startDelayFinished = false;
	bool initialised;
	IEnumerator startDelayCo;
	bool intersectListChanged = false;
	AudioSource AS;

	void Awake () {
		Initialise ();
	}

	void Initialise () {
		if (!initialised) {
			////////init audio object
			AS = gameObject.AddComponent<AudioSource> ();
			AS.loop = true;
			AS.playOnAwake = false;
			AS.clip = AudioMan.AM.flameJet;
			AS.spatialBlend = 1;
			AS.rolloffMode = AudioRolloffMode.Linear;
			AS.minDistance = soundRadius;
			AS.maxDistance = soundRadius * soundOuterRadiusMulti;
			// Starts silent; UpdateVolume sets the real volume from the box length every 0.2
			// seconds.
			AS.volume = 0;

			// Must be read before any SetTriggerAttr call, because those calls overwrite the box
			// height.
			maxTriggerLength = triggerBox.size.y;
			// Collapses the box to zero and stops particles, so the jet starts off whichever
			// branch follows.
			SetActivated (false);
			if (intermittent) {
				startDelayCo = StartDelay ();
				StartCoroutine (startDelayCo);
			} else {
				SetActivated (true);
			}
			CalculateNewLength ();
			StartCoroutine (LerpTriggerLength ());
			InvokeRepeating ("UpdateVolume", 0.2f, 0.2f);
			initialised = true;
		}
	}

	void Update () {
		if (state && active) {
			if (CheckIntersectChanged ()) {
				CalculateNewLength ();
			}
		}
		if (startDelayFinished) {
			if (state) {
				if (intermittent) {
					if (active) {
						// For example, with onTime 2 and a switch at t=10, flames go off on the
						// first frame after t=12.
						if (Time.time - lastSwitch > onTime) {
							SetActivated (false);
						} 
					} else if (!active) {
						if (Time.time - lastSwitch > offTime) {
							SetActivated (true);
						}
					}
				}
			}
		}
	}

	IEnumerator StartDelay () {
		startDelayFinished = false;
		yield return new WaitForSeconds (startDelay);
		// state may have been turned off during the wait, so activation is checked again.
		if (state) {
			SetActivated (true);
		}
		startDelayFinished = true;
	}

	IEnumerator LerpTriggerLength () {
		while (true) {
			if (triggerBox.size.y != triggerLength) {
				// Grows or shrinks by flameSpeed units per second; at 20 and 60 fps that is about
				// 0.33 per frame, so 0 to 6 takes about 18 frames.
				SetTriggerAttr (Mathf.MoveTowards(triggerBox.size.y, triggerLength, flameSpeed * Time.deltaTime));
			}
			yield return null;
		}
	}

	/// <summary>
	/// Snaps the box to the new length immediately instead of letting the coroutine animate it.
	/// </summary>
	void SetTriggerLength (float desiredLength) {
		triggerLength = desiredLength;
		SetTriggerAttr (triggerLength);
	}

	void CalculateNewLength () {
		float maxDist = maxTriggerLength;
		Vector3 dir = transform.up;

		// Sweeps a circle 20% as wide as the box along the jet, up to the maximum length.
		RaycastHit2D hit = Physics2D.CircleCast (transform.position, triggerBox.size.x*0.2f, dir, maxDist, mask);

		if (hit.collider != null) {
			float foundDistance = Vector2.Distance (transform.position, hit.point);

			// A nearer obstacle snaps the box shorter at once so the flame never reaches through
			// it, while a farther one only sets the target for the coroutine. For example, target
			// 6 and a hit at 2 snap to 2, and a later hit at 5 grows back toward 5.
			if (foundDistance < triggerLength) {
				SetTriggerLength (foundDistance);
			} else {
				triggerLength = foundDistance;
			}

			if (log) {
				Debug.Log (hit.collider.gameObject.name);
			}
			
		} else {
			// With nothing blocking, the target returns to full length and the coroutine grows
			// toward it.
			triggerLength = maxTriggerLength;
		}
	}

	public void SetState (bool newState) {
		// Initialise is idempotent, so SetState works even when another component calls it before
		// this Awake.
		Initialise ();
		state = newState;
		if (!state) {
			SetActivated (false);
			// Stops Update's on/off cycling until a fresh start delay completes.
			startDelayFinished = false;
		} else {
			if (intermittent) {
				// Restarting the delay coroutine means each switch-on waits the full startDelay
				// again.
				StopCoroutine (startDelayCo);
				startDelayCo = StartDelay ();
				StartCoroutine (startDelayCo);
			} else {
				SetActivated (true);
			}
		}
	}

	void SetActivated (bool activated) {
		active = activated;
		// Update measures onTime and offTime from this timestamp.
		lastSwitch = Time.time;
		SetFlamesState (active);
		if (activated) {
			CalculateNewLength ();
		} else {
			SetTriggerLength (0);
		}
		// Sound keeps looping while off; it goes quiet because UpdateVolume scales it by the box
		// length, which is zero here.
		if (!AS.isPlaying) {
			AS.Play ();
		}
	}

	void SetFlamesState (bool newState) {
		if (newState) {
			flameParticles.Play(true);
		} else {
			flameParticles.Stop(true);
		}
	}

	void OnTriggerEnter2D (Collider2D col) {
		if (col.gameObject.tag == "PlayerHit") {
			PlayerDeathMan.PDM.Death(DeathTypes.FIRE);
		}
		if (col.gameObject.tag == "Pickable") {
			col.gameObject.SendMessage ("Death", DeathTypes.FIRE, SendMessageOptions.DontRequireReceiver);
		}
		// Only Indestructible objects are tracked, each transform at most once, since they are the
		// ones that change the flame length.
		if (col.gameObject.layer == LayerMask.NameToLayer("Indestructible") && !intersectingObjs.Contains(col.transform)) {
			intersectingObjs.Add (col.transform);
			intersectListChanged = true;
		}
	}

	void OnTriggerExit2D (Collider2D col) {
		if (col.gameObject.layer == LayerMask.NameToLayer("Indestructible") && intersectingObjs.Contains(col.transform)) {
			intersectingObjs.Remove (col.transform);
			intersectListChanged = true;
		}
	}

	bool CheckIntersectChanged () {
		if (intersectListChanged) {
			intersectListChanged = false;
			return true;
		} else {
			// With nothing intersecting, a target still below maximum reports a change so the
			// flame can grow back.
			if (intersectingObjs.Count == 0 && triggerLength != maxTriggerLength) {
				return true;
			} else {
				foreach (Transform t in intersectingObjs) {
					// Any tracked transform with hasChanged set triggers a recalculation.
					if (t.hasChanged) {
						return true;
					}
				}
			}
		}
		return false;
	}

	void SetTriggerAttr (float newLength) {
		triggerBox.size = new Vector2 (triggerBox.size.x, newLength);
		// Offsetting by half the length anchors the box at the pivot; length 4 gives offset 2,
		// spanning 0 to 4 along local up.
		triggerBox.offset = new Vector2 (triggerBox.offset.x, newLength/2.0f);
	}

	void UpdateVolume () {
		// For example, a box at 3 of a maximum 6 plays at half of flameJetVol.
		AS.volume = (triggerBox.size.y / maxTriggerLength) * AudioMan.AM.flameJetVol;
	}
}
