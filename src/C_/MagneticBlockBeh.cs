/*
 * While on, pulls the player and pickables along the block's negative local x axis. Trigger enter
 * and exit keep a list of rigidbodies in the field, and FixedUpdate applies force to each.
 * Anything touching the solid collider is stuck by zeroing its gravity and parenting it to the
 * block, then released on exit or when the block turns off. SetState swaps sprites and particle
 * objects and enables the bounce and parent-on-contact behaviours only while off.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagneticBlockBeh : MonoBehaviour {
	public float pullForce = 5, pickablePullForce = 10, disCoef = 1.2f;
	public float endInset;
	public bool canChangeState = true; // Editor values
	public GameObject particles;
	public Sprite onSprite, offSprite;
	public BoxCollider2D trigger, col;
	bool initialised;
	bool state = true;
	float triggerHeight;
	List<SpriteRenderer> srs = new List<SpriteRenderer>();
	List<GameObject> pss = new List<GameObject>();
	List<Rigidbody2D> objectsInField = new List<Rigidbody2D>();
	#region GET/SET
	public bool State {
		get { return state; }
	}
	#endregion
	void Start() {
		Initialise();
	}
	void Initialise() {
		if (!initialised) {
			// Without its own sprite, the block is built from child segments, each with a
			// SpriteRenderer and a particle object as its first child. For example, three children
			// at local y 0, 1 and 2 give collider height 3 - 2*endInset and trigger height 3, both
			// centred at y 1.
			if (gameObject.GetComponent<SpriteRenderer>() == null) {
				float totYPositions = 0;
				foreach (Transform child in transform) {
					if (child.gameObject != gameObject) {
						totYPositions += child.localPosition.y;
						srs.Add(child.gameObject.GetComponent<SpriteRenderer>());
						pss.Add(child.GetChild(0).gameObject);
					}
				}
				int children = srs.Count;
				float avgYPosition = totYPositions / children;
				col.size = new Vector2(col.size.x, children - endInset * 2);
				col.offset = new Vector2(col.offset.x, avgYPosition);
				trigger.size = new Vector2(trigger.size.x, children);
				trigger.offset = new Vector2(trigger.offset.x, avgYPosition);
			} else {
				srs.Add(gameObject.GetComponent<SpriteRenderer>());
				pss.Add(transform.GetChild(0).gameObject);
			}
			gameObject.GetComponent<BasicBounceBeh>().enabled = !state;
			gameObject.GetComponent<ParentOnContactBeh>().enabled = !state;

			// Taken from the trigger's x size; it sets the distance over which the player's pull
			// falls to zero.
			triggerHeight = trigger.size.x;
			initialised = true;
		}
	}
	void FixedUpdate() {
		foreach (Rigidbody2D rb in objectsInField) {
			ApplyMagneticForce(rb);
		}
	}
	void OnTriggerEnter2D(Collider2D col) {
		if (col.tag == "Pickable" || col.tag == "Player") {
			if (!objectsInField.Contains(col.gameObject.GetComponent<Rigidbody2D>())) {
				objectsInField.Add(col.gameObject.GetComponent<Rigidbody2D>());
			}
		}
	}
	void OnTriggerExit2D(Collider2D col) {
		if (col.tag == "Pickable" || col.tag == "Player") {
			if (objectsInField.Contains(col.gameObject.GetComponent<Rigidbody2D>())) {
				objectsInField.Remove(col.gameObject.GetComponent<Rigidbody2D>());
			}
		}
	}
	void OnCollisionStay2D(Collision2D col) {
		// Objects stick only while the block is on, but OnCollisionExit2D releases them in either
		// state.
		if (state) {
			if (col.collider.gameObject.tag == "Player") {
				PlayerBeh.PB.SetGravityScale(0);
				col.transform.SetParent(gameObject.transform);
			} else if (col.collider.gameObject.tag == "Pickable") {
				col.gameObject.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
				col.gameObject.GetComponent<Rigidbody2D>().gravityScale = 0;
				col.transform.SetParent(gameObject.transform);
			}
		}
	}
	void OnCollisionExit2D(Collision2D col) {
		if (col.collider.gameObject.tag == "Player") {
			PlayerBeh.PB.ResetGravity();
			col.transform.SetParent(null);
		} else if (col.gameObject.GetComponent<Rigidbody2D>() != null && col.gameObject.GetComponent<PickableBeh>() != null) {
			col.transform.SetParent(null);
			// A pickable that is being carried keeps its current gravity scale.
			if (!col.gameObject.GetComponent<PickableBeh>().BeingMoved) {
				col.gameObject.GetComponent<Rigidbody2D>().gravityScale = 1;
			}
		}
	}
	void ApplyMagneticForce(Rigidbody2D rb) {
		Vector3 relPos = transform.InverseTransformPoint(rb.transform.position);
		float xDis = relPos.x;
		if (state) {
			if (rb.gameObject.tag == "Player") {
				// The force falls linearly from pullForce at xDis = disCoef and is clamped at
				// zero. For example, pullForce 5, triggerHeight 1 and xDis 1.7 give 5 -
				// 5*(1.7-1.2) = 2.5. Below disCoef it exceeds pullForce.
				float force = pullForce - pullForce / triggerHeight*(xDis-disCoef);
				force = Mathf.Clamp(force, 0, float.PositiveInfinity);
				if (PlayerBeh.PB.HoldingObject) {
					// A held object scales the player's pull by its mass.
					force *= PlayerBeh.PB.holdingObjectMass;
				}
				PlayerBeh.PB.ApplyForce(-transform.right, force);
			} else if (rb.gameObject.tag == "Pickable") {
				// Pickables get a constant pull, whatever their distance.
				rb.AddForce(-transform.right * pickablePullForce);
			}
		}
	}
	public void SetState(bool newState) {
		Initialise();
		if (canChangeState) {
			state = newState;

			foreach (GameObject p in pss) {
				p.SetActive(state);
			}
			gameObject.GetComponent<BasicBounceBeh>().enabled = !state;
			gameObject.GetComponent<ParentOnContactBeh>().enabled = !state;
			if (state) {
				foreach (SpriteRenderer sr in srs) {
					sr.sprite = onSprite;
				}
			} else {
				foreach (SpriteRenderer sr in srs) {
					sr.sprite = offSprite;
				}
			}

			if (!state) {
				// Includes all descendants, so everything parented by OnCollisionStay2D is
				// released together.
				Transform[] childrenTrans = gameObject.GetComponentsInChildren<Transform>();
				foreach (Transform c in childrenTrans) {
					if (c.tag == "Player") {
						c.SetParent(null);
						PlayerBeh.PB.SetGravityScale(1);
					}
					if (c.tag == "Pickable") {
						c.SetParent(null);
						c.gameObject.GetComponent<Rigidbody2D>().gravityScale = 1;
					}
				}
			}
		}
	}
	public void ToggleState() {
		SetState(!state);
	}
}
