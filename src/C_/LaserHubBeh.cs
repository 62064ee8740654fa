/*
 * Draws laser beams from this hub to each connected hub. Setup builds, per connection, a line
 * object with a LineRenderer, a child trigger collider carrying LaserBeh and a hit-marker sprite,
 * plus one hub marker and a looping hum. Each LateUpdate while on, every beam is aimed at its hub,
 * or cut at the first raycast hit when its LaserBeh reports an Indestructible overlap. The
 * collider is then resized, centred and rotated, and the width pulsed. SetState, which may arrive
 * before Start, toggles lines, markers, hum and the colliders' Deadly layer unless
 * ignoreStateChange is set.
 */
using UnityEngine;

public class LaserHubBeh : MonoBehaviour {
	public bool log;
	public float laserWidth = .2f, laserWidthAmp = .05f, laserWidthSpeed = .5f, collisionMulti = .5f, raycastStartPosMod = .5f, soundRadius = 5, soundOuterRadiusMulti = 5;
	public LaserHubBeh[] connectedHubs;
	public GameObject laserHit, laserHitForHubPrefab;
	public bool ignoreStateChange;
	public Material mat;
	public LayerMask indestructibleMask;
	public int sortingOrder;
	public string sortingLayer = string.Empty;
	/// <summary>
	/// These arrays run parallel to connectedHubs: index i of each belongs to the same beam.
	/// </summary>
	GameObject[] lines;
	LineRenderer[] lineRenderers;
	GameObject[] colObjs;
	BoxCollider2D[] boxColliders;
	GameObject[] laserHitObjs;
	GameObject laserHitForHub;
	AudioSource AS;
	bool initialised;
	/// <summary>
	/// Starts true, so a hub that never receives SetState is live from Start.
	/// </summary>
	bool state = true;
	void Start() {
		if (!initialised) {
			InitLinesAndColliders();
		}
	}
	void LateUpdate() {
		UpdateLineAndCollision();
	}
	void InitLinesAndColliders() {
		lines = new GameObject[connectedHubs.Length];
		lineRenderers = new LineRenderer[connectedHubs.Length];
		colObjs = new GameObject[connectedHubs.Length];
		boxColliders = new BoxCollider2D[connectedHubs.Length];
		laserHitObjs = new GameObject[connectedHubs.Length];

		if (connectedHubs.Length > 0) {
			laserHitForHub = Instantiate(laserHitForHubPrefab, transform.position, Quaternion.identity);
			laserHitForHub.transform.SetParent(transform);
			laserHitForHub.SetActive(true);
		}

		for (int i = 0; i < lines.Length; i++) {
			// Create line object and initialise renderer
			lines[i] = new GameObject("Line");
			lines[i].transform.SetParent(transform);
			lineRenderers[i] = lines[i].AddComponent<LineRenderer>();
			lineRenderers[i].SetWidth(laserWidth, laserWidth);
			lineRenderers[i].SetPosition(0, transform.position);
			lineRenderers[i].SetPosition(1, connectedHubs[i].transform.position);
			lineRenderers[i].material = mat;
			lineRenderers[i].sortingOrder = sortingOrder;
			lineRenderers[i].sortingLayerName = sortingLayer;

			// Create colObj objects
			colObjs[i] = new GameObject("Collider");
			colObjs[i].transform.SetParent(lines[i].transform);
			colObjs[i].layer = LayerMask.NameToLayer("Deadly");
			Rigidbody2D rb = colObjs[i].AddComponent<Rigidbody2D>();
			rb.isKinematic = true; // allows continuous sending of OnTriggerEnter

			boxColliders[i] = colObjs[i].AddComponent<BoxCollider2D>();
			boxColliders[i].isTrigger = true;

			colObjs[i].AddComponent<LaserBeh>();

			laserHitObjs[i] = Instantiate(laserHit, transform.position, Quaternion.identity);
			laserHitObjs[i].transform.parent = gameObject.transform;
			laserHitObjs[i].GetComponent<SpriteRenderer>().enabled = true;
		}
		
		// Add laser hum sound
		AS = gameObject.AddComponent<AudioSource>();
		AS.loop = true;
		AS.playOnAwake = false;
		AS.spatialBlend = 1;
		AS.clip = AudioMan.AM.laserHum;
		AS.rolloffMode = AudioRolloffMode.Linear;
		AS.minDistance = soundRadius;
		AS.maxDistance = soundRadius * soundOuterRadiusMulti;
		if (state) {
			if (!AS.isPlaying) {
				AS.Play();
			}
		} else {
			if (AS.isPlaying) {
				AS.Stop();
			}
		}
		AS.volume = AudioMan.AM.laserHumVol;
		initialised = true;
	}
	void UpdateLineAndCollision() {
		if (state) {
			for (int i = 0; i < lines.Length; i++) {
				// Stop line and colob generation if redundant
				if (connectedHubs[i].transform.position != transform.position) {
					Vector3 laserEnd = connectedHubs[i].transform.position;
					if (colObjs[i].GetComponent<LaserBeh>().IsIntersected()) { // Do raycast to see where indestruct object is
						Vector3 dir = (laserEnd - transform.position).normalized;
						Vector3 raycastStartPos = transform.position + dir * raycastStartPosMod;
						// The ray starts raycastStartPosMod along the beam and stops the same
						// distance short of the target. For example, hubs 10 apart with .5 cast 9
						// units, from 0.5 to 9.5.
						float newLaserDis = Vector3.Distance(transform.position, laserEnd) - raycastStartPosMod * 2;

						RaycastHit2D hit = Physics2D.Raycast(raycastStartPos, dir, newLaserDis, indestructibleMask);
						if (hit.collider != null) {
							laserEnd = hit.point;
							laserHitObjs[i].transform.position = hit.point;
						} else {
							laserHitObjs[i].transform.position = connectedHubs[i].transform.position;
						}
					} else {
						laserHitObjs[i].transform.position = connectedHubs[i].transform.position;
					}

					// Set collider and line size, position and rotation
					float laserOffset = Vector3.Distance(transform.position, laserEnd);
					// The box spans the whole visible beam, with thickness
					// laserWidth*collisionMulti, for example .2*.5 = .1.
					boxColliders[i].size = new Vector2(laserOffset, laserWidth * collisionMulti);
					Vector3 colliderPos = (transform.position + laserEnd) / 2;
					colObjs[i].transform.position = colliderPos;
					Vector3 transCoords = transform.position;
					if (Vector2.Distance(transCoords, laserEnd) != 0) {
						// m is the slope magnitude, negated when the beam runs up-left or
						// down-right; Atan then gives an angle from -90 to 90. For example, an end
						// at (+1,+1) gives 45° and one at (-1,+1) gives -45°. A vertical beam
						// divides by zero to infinity, and Atan gives 90°.
						float m = (Mathf.Abs(transCoords.y - laserEnd.y) / Mathf.Abs(transCoords.x - laserEnd.x));
						if ((transCoords.y < laserEnd.y && transCoords.x > laserEnd.x) || (laserEnd.y < transCoords.y && laserEnd.x > transCoords.x)) {
							m = -m;
						}
						m = Mathf.Rad2Deg * Mathf.Atan(m);
						Vector3 colliderRot = transform.rotation.eulerAngles;
						colObjs[i].transform.rotation = Quaternion.Euler(colliderRot.x, colliderRot.y, m);

						// Set line renderer points
						lineRenderers[i].SetPosition(0, transform.position);
						lineRenderers[i].SetPosition(1, laserEnd);
					}
				}
				// Set width
				float newWidth = laserWidth + laserWidthAmp * Mathf.Sin(laserWidthSpeed * Time.time);
				lineRenderers[i].SetWidth(newWidth, newWidth);
			}
		}
	}
	public void SetState(bool newState) {
		if (!ignoreStateChange) {
			if (!initialised) {
				InitLinesAndColliders();
			}
			state = newState;
			if (state) {
				if (!AS.isPlaying) {
					AS.Play();
				}
			} else {
				if (AS.isPlaying) {
					AS.Stop();
				}
			}

			if (!initialised) {
				InitLinesAndColliders();
			}
			for (int i = 0; i < lines.Length; i++) {
				lines[i].SetActive(state);
				if (!state) { // Turn off colObj
					laserHitObjs[i].GetComponent<SpriteRenderer>().enabled = false;
					colObjs[i].layer = LayerMask.NameToLayer("Default"); // Parents laser colObjs so they can turn off too, rather than disable
				} else {
					laserHitObjs[i].GetComponent<SpriteRenderer>().enabled = true;
					colObjs[i].layer = LayerMask.NameToLayer("Deadly");
				}
			}
			if (connectedHubs.Length > 0) {
				// Only created when there is at least one connection, hence the same guard here.
				laserHitForHub.SetActive(state);
			}
		}
	}
	public void ToggleState() {
		SetState(!state);
	}
}
