/*
 * Builds a straight energy barrier between this object and otherSource and switches it on and off.
 * The first call to Start or SetState runs InitLineAndCollision, guarded by initialised. It adds a
 * looping hum source and a one-shot source, a child LineRenderer spanning the two points, and
 * under that a static box collider sized and rotated to the segment. SetState shows or hides the
 * line object, and with it the collider parented beneath it, starts or stops the hum, and plays
 * on/off sounds only on a real change. While on, hits from the player or a Pickable moving fast
 * enough play a hit sound.
 */
using UnityEngine;

public class FieldDoorBeh : MonoBehaviour {

	public Material mat;
	public Transform otherSource;
	public int fieldOrderInLayer;
	public float fieldWidth = 0.5f;
	public float collisionMulti = 1;
	public float fieldBounciness = 0.2f;
	public float soundRadius = 4;
	public float soundOuterRadiusMulti = 5;
	public float hitSoundVelMin = 5;
	public string fieldSortingLayer = "";

	bool state = false;
	LineRenderer line;
	GameObject lineObj;
	BoxCollider2D col;
	GameObject colObj;
	bool initialised = false;
	float lineWidth;
	AudioSource AS;
	AudioSource AS2;

	void Start () {
		// Flattening otherSource first means an init started from here measures the line and
		// collider from the corrected position.
		CheckOtherSourcePosition ();
		if (!initialised) {
			InitLineAndCollision ();
		}
	}

	void CheckOtherSourcePosition () {
		// Keeps only the local x offset, so otherSource sits on this object's local x axis; for
		// example, local (3, 1.5, 0) becomes (3, 0, 0).
		Vector2 pos = otherSource.transform.localPosition;
		pos = new Vector3 (pos.x, 0, 0);
		otherSource.transform.localPosition = pos;
	}

	void InitLineAndCollision () {
		////////init audio object
		AS = gameObject.AddComponent<AudioSource> ();
		AS.loop = true;
		AS.playOnAwake = false;
		AS.clip = AudioMan.AM.fieldDoorHum;
		AS.volume = AudioMan.AM.fieldDoorHumVol;
		AS.spatialBlend = 1;
		AS.rolloffMode = AudioRolloffMode.Linear;
		AS.minDistance = soundRadius;
		AS.maxDistance = soundRadius * soundOuterRadiusMulti;
		AS.Play ();

		AS2 = gameObject.AddComponent<AudioSource> ();
		AS2.loop = false;
		AS2.playOnAwake = false;
		AS2.spatialBlend = 1;
		AS2.rolloffMode = AudioRolloffMode.Linear;
		AS2.minDistance = soundRadius;
		AS2.maxDistance = soundRadius * soundOuterRadiusMulti;

		lineWidth = fieldWidth;
		lineObj = new GameObject ("Line");
		lineObj.transform.SetParent (this.transform);
		line = lineObj.AddComponent<LineRenderer> ();
		line.SetWidth (lineWidth, lineWidth);
		// Endpoints are written once as world positions; nothing here moves them afterwards.
		line.SetPosition(0, transform.position);
		line.SetPosition(1, otherSource.transform.position);

		line.material = mat;
		line.sortingLayerName = fieldSortingLayer;
		line.sortingOrder = fieldOrderInLayer;

		colObj = new GameObject ("Collider");
		colObj.isStatic = true;
		// FlameJetBeh treats objects on this layer as obstacles that shorten its flame, so an
		// active barrier blocks jets.
		colObj.layer = LayerMask.NameToLayer ("Indestructible");
		// Parenting under lineObj means SetState's SetActive on the line also enables or disables
		// this collider.
		colObj.transform.SetParent (lineObj.transform);
		col = colObj.AddComponent<BoxCollider2D> ();
		BasicBounceBeh bounceBeh = colObj.AddComponent<BasicBounceBeh> ();
		bounceBeh.bounciness = fieldBounciness;
		//set collider pos
		float dist = Vector3.Distance (transform.position, otherSource.transform.position);
		// Length runs along local x and thickness is the line width scaled by collisionMulti;
		// endpoints 4 apart with width 0.5 and multi 1 give a 4 x 0.5 box.
		col.size = new Vector2 (dist, lineWidth * collisionMulti);

		Vector3 midwayPoint = (transform.position + otherSource.transform.position)/2;
		colObj.transform.position = midwayPoint;

		//Rotate with trigonometry
		Vector3 a = transform.position;
		Vector3 b = otherSource.transform.position;

		// The slope magnitude is taken from absolute differences, and the check below restores its
		// sign when the segment runs up-left or down-right.
		float dy = Mathf.Abs (a.y - b.y);
		float dx = Mathf.Abs (a.x - b.x);

		float angle = dy / dx;

		if (a.y < b.y && a.x > b.x || b.y < a.y && b.x > a.x) {
			angle = angle * -1;
		}

		// For example, a=(0,0) and b=(2,2) give 1 and then 45°, while a=(2,0) and b=(0,2) are
		// flipped to -1 and then -45°.
		angle = Mathf.Rad2Deg * Mathf.Atan (angle);

		Vector3 rot = transform.rotation.eulerAngles;
		// Keeps this object's x and y Euler angles and replaces only z with the segment's angle.
		colObj.transform.rotation = Quaternion.Euler (rot.x, rot.y, angle);

		initialised = true;
	}	

	void OnCollisionEnter2D (Collision2D col) {
		if (state) {
			if (col.collider.tag == "Player") {
				// Uses the player's recorded LastVel rather than the collision's relative velocity
				// to decide whether the hit is hard enough.
				if (PlayerBeh.PB.LastVel.magnitude >= hitSoundVelMin) {
					AS2.PlayOneShot (AudioMan.AM.fieldDoorHit, AudioMan.AM.fieldDoorHitVol);
				}
			}
			if (col.collider.tag == "Pickable") {
				if (col.collider.gameObject.GetComponent<PickableBeh>().LastVel.magnitude >= hitSoundVelMin) {
					AS2.PlayOneShot (AudioMan.AM.fieldDoorHit, AudioMan.AM.fieldDoorHitVol);
				}
			}
		}
	}

	public void SetState (bool newState) {
		if (!initialised) {
			InitLineAndCollision ();
		}
		// On/off one-shots play only on an actual change, but the hum and line visibility are
		// reapplied on every call.
		if (state != newState) {
			if (newState) {
				AS2.PlayOneShot (AudioMan.AM.fieldDoorOn, AudioMan.AM.fieldDoorOnVol);
			} else {
				AS2.PlayOneShot (AudioMan.AM.fieldDoorOff, AudioMan.AM.fieldDoorOffVol);
			}
		}
		state = newState;
		if (state) {
			AS.Play ();
		} else {
			AS.Stop ();
		}
		line.gameObject.SetActive (state);
	}

	public void ToggleState () {
		SetState (!state);
	}
}
