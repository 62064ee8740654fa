/*
 * Spins a saw blade that kills the player and sends Death to ordinary pickables. Pickables on the
 * Indestructible layer are instead tracked by the triggers and pushed away in FixedUpdate on each
 * physics step while they overlap. One looping source plays the saw sound, and a second, pitched
 * up by pitchMod, plays impact one-shots. SetState moves the blade between onPos and offPos, swaps
 * its layer between Deadly and Default and fades the loop volume, cancelling any earlier move or
 * fade first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SawBeh : MonoBehaviour {
	public float flingAwayForce = 50f;
	public float retractRate = 5f;
	public float rotSpeed = 100f;
	public Vector3 onPos;
	public Vector3 offPos;
	
	public float soundRadius = 4f;
	public float soundOuterRadiusMulti = 5f;
	public float sawFlingVolMulti = 5f;
	public float pitchMod = 0.4f;
	public float volIncr = 0.05f;
	public float volIncrTick = 0.05f;
	
	public float retractedVolFrac = 0.3f;
	
	private AudioSource AS;
	private AudioSource AS2;
	
	private bool state;
	private bool initialised = false;
	
	private List<GameObject> indestructibleObjs = new List<GameObject>();
	
	void Awake() {
		if (!initialised) {Initialise();}
	}
	
	private void Initialise() {
		if (!initialised) {
			AS = gameObject.AddComponent<AudioSource>();
			AS.loop = true;
			AS.playOnAwake = false;
			AS.clip = AudioMan.AM.saw;
			AS.volume = AudioMan.AM.sawVol;
			AS.spatialBlend = 1;
			AS.rolloffMode = AudioRolloffMode.Linear;
			AS.minDistance = soundRadius;
			AS.maxDistance = soundRadius * soundOuterRadiusMulti;
			AS.Play();
			
			AS2 = gameObject.AddComponent<AudioSource>();
			AS2.loop = false;
			AS2.playOnAwake = false;
			AS2.spatialBlend = 1; //full 3D
			// An AudioSource starts at pitch 1, so with pitchMod 0.4 this source plays at 1.4.
			AS2.pitch += pitchMod;
			AS2.rolloffMode = AudioRolloffMode.Linear;
			AS2.minDistance = soundRadius;
			AS2.maxDistance = soundRadius * soundOuterRadiusMulti;
			
			initialised = true;
		}
	}
	
	void Update() {
		transform.Rotate(transform.forward * Time.deltaTime * rotSpeed);
	}
	
	void FixedUpdate() {
		foreach (GameObject obj in indestructibleObjs) {
			ApplyForceToIndestructibles(obj);
		}
	}
	
	void OnTriggerEnter2D(Collider2D col) {
		if (col.tag == "PlayerHit") {
			PlayerDeathMan.PDM.Death(DeathTypes.SAW);
		} else if (col.tag == "Pickable") {
			if(col.gameObject.layer == LayerMask.NameToLayer("Indestructible")) {
				if (!indestructibleObjs.Contains(col.gameObject)) {
					indestructibleObjs.Add(col.gameObject);
				}
				AS2.PlayOneShot(AudioMan.AM.metalCrateImpact, AudioMan.AM.metalCrateImpactVol * sawFlingVolMulti);
			} else {
				col.gameObject.SendMessage("Death", DeathTypes.SAW, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	void OnTriggerExit2D(Collider2D col) {
		if (col.tag == "Pickable" && col.gameObject.layer == LayerMask.NameToLayer("Indestructible") && indestructibleObjs.Contains(col.gameObject)) {
			indestructibleObjs.Remove(col.gameObject);
		}
	}
	
	private void ApplyForceToIndestructibles(GameObject obj) {
		// The push runs along the line from the saw centre to the object. Because the direction is
		// normalised, its size is flingAwayForce whatever the distance. A spin of half that force
		// is added, 25 with the default of 50.
		obj.GetComponent<PickableBeh>().CheckIfDroppedImmediately();
		Rigidbody2D rb = obj.GetComponent<Rigidbody2D>();
		Vector2 direction = obj.transform.position - gameObject.transform.position; 
		rb.AddForce(direction.normalized * flingAwayForce);
		rb.AddTorque(flingAwayForce * 0.5f);
	}
	
	private void SetState(bool newState) {
		Initialise();
		
		state = newState;
		
		StopAllCoroutines();
		
		if (state) {
			Extend();
			gameObject.layer = LayerMask.NameToLayer("Deadly");
		} else {
			// Clearing the list on retract stops the pushes on objects that are still inside the
			// trigger.
			indestructibleObjs.Clear();
			Retract();
			gameObject.layer = LayerMask.NameToLayer("Default");
		}
	}
	
	private void Extend() {
		StopAllCoroutines();
		StartCoroutine(MoveBlade(onPos));
		StartCoroutine(ChangeVolume(AudioMan.AM.sawVol));
	}
	
	private void Retract() {
		StopAllCoroutines();
		StartCoroutine(MoveBlade(offPos));
		StartCoroutine(ChangeVolume(AudioMan.AM.sawVol * retractedVolFrac));
	}
	
	private IEnumerator MoveBlade(Vector3 pos) {
		// Moves the blade retractRate local units per second. MoveTowards lands exactly on the
		// target and Unity's vector comparison is approximate, so the loop ends.
		while (transform.localPosition != pos) {
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, pos, retractRate * Time.deltaTime);
			yield return 0;
		}
	}
	
	private IEnumerator ChangeVolume(float target) {
		// Steps the volume by volIncr every volIncrTick seconds. With sawVol 1, retracting to 0.3
		// takes 14 steps, which is 0.7 seconds.
		while (AS.volume != target) {
			AS.volume = Mathf.MoveTowards(AS.volume, target, volIncr);
			yield return new WaitForSeconds(volIncrTick);
		}
	}
}
