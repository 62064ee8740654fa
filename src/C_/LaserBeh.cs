/*
 * Sits on each laser segment's trigger collider. It kills pickables and the player on contact and
 * tracks overlapping Indestructible objects, so the hub knows when to raycast for a shortened
 * beam.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaserBeh : MonoBehaviour {
	AudioSource AS;
	bool initalised;
	public float soundRadius = 4, soundOuterRadiusMulti = 5;
	/// <summary>
	/// Holds each overlapping Indestructible object once; IsIntersected reports true while any
	/// remain.
	/// </summary>
	List<GameObject> intersectingObjs = new List<GameObject>();
	void Awake() {
		Initialise();
	}
	void Initialise() {
		if (!initalised) {
			AS = gameObject.AddComponent<AudioSource>();
			AS.loop = false;
			AS.playOnAwake = false;
			AS.spatialBlend = 1;
			AS.rolloffMode = AudioRolloffMode.Linear;
			AS.minDistance = soundRadius;
			AS.maxDistance = soundRadius * soundOuterRadiusMulti;
			initalised = true;
		}
	}
	void OnTriggerEnter2D(Collider2D col) {
		if (col.gameObject.layer == LayerMask.NameToLayer("Indestructible")) {
			if (!intersectingObjs.Contains(col.gameObject)) {
				intersectingObjs.Add(col.gameObject);
			}
		}
		if (col.tag == "Pickable") {
			// Pickables without a Death receiver are skipped silently.
			col.gameObject.SendMessage("Death", DeathTypes.LASER, SendMessageOptions.DontRequireReceiver);
		}
		if (col.tag == "PlayerHit") {
			PlayerDeathMan.PDM.Death(DeathTypes.LASER);
		}
	}
	void OnTriggerExit2D(Collider2D col) {
		if (col.gameObject.layer == LayerMask.NameToLayer("Indestructible")) {
			if (intersectingObjs.Contains(col.gameObject)) {
				intersectingObjs.Remove(col.gameObject);
			}
		}
	}
	public bool IsIntersected() {
		return (intersectingObjs.Count > 0) ? true : false;
	}
	void Update() {

	}
}
