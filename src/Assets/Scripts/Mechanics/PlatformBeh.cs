/*
 * Adds thin box colliders at the left and right ends of a platform, and kills a player or pickable
 * that touches the platform while it is also inside the linked kill trigger. Initialise builds the
 * side colliders once, on a kinematic child body. Update keeps that child's rotation matched to
 * the platform's body. The collision check reads PlatformKillTriggerBeh's list of overlapping
 * colliders.
 */
using UnityEngine;

using UnityEngine.Tilemaps;

public class PlatformBeh : MonoBehaviour {
	public bool hasSideColliders;
	public PlatformKillTriggerBeh ktb;
	public float sideColWidth = 0.1f;
	
	private bool initialised = false;
	private TiledSpriteRenderer tsr;
	private GameObject colChild;
	private Rigidbody2D rb;
	private Rigidbody2D crb;
	
	void Awake() {
		if (!initialised) {Initialise();}
	}
	
	private void Initialise() {
		if (!initialised) {
			initialised = true;
			
			if (hasSideColliders) {
				//Collider Side Panels
				if (gameObject.GetComponent<TiledSpriteRenderer>() != null) {
					tsr = gameObject.GetComponent<TiledSpriteRenderer>();
				}
				
				rb = gameObject.GetComponent<Rigidbody2D>();
				
				//Create child to store side colliders
				colChild = new GameObject("ColliderChild");
				crb = colChild.AddComponent<Rigidbody2D>();
				crb.isKinematic = true;
				
				//Set child pos to be parent pos
				colChild.transform.position = transform.position;
				colChild.transform.rotation = transform.rotation;
				colChild.transform.parent = transform;
				
				//Add colliders
				BoxCollider2D leftCol = colChild.AddComponent<BoxCollider2D>();
				leftCol.size = new Vector2(sideColWidth, transform.localScale.y);
				BoxCollider2D rightCol = colChild.AddComponent<BoxCollider2D>();
				rightCol.size = new Vector2(sideColWidth, transform.localScale.y);
				
				//Set positions
				if (tsr != null) {
					// Each offset puts a collider just outside one end. With a tiled width of 4
					// and sideColWidth 0.1, the centres sit at -2.05 and 2.05, so the inner faces
					// meet the ends at -2 and 2. Without a tiled renderer, the x scale is used as
					// the width.
					leftCol.offset = new Vector2(-tsr.size.x/2 - sideColWidth/2, 0);				
					rightCol.offset = new Vector2(tsr.size.x/2 + sideColWidth/2, 0);				
				} else {
					leftCol.offset = new Vector2(-transform.localScale.x/2 - sideColWidth/2, 0);				
					rightCol.offset = new Vector2(transform.localScale.x/2 + sideColWidth/2, 0);				
				}
			}
		}
	}
	
	void Update() {
		if (hasSideColliders) {
			crb.rotation = rb.rotation;
		}
	}
	
	void OnCollisionStay2D(Collision2D col) {
		if (ktb != null) {
			if (col.gameObject.tag == "Player" || col.gameObject.tag == "Pickable") {
				// The collider is removed from the list before Death is sent, so the message goes
				// out once for each entry into the trigger rather than on every stay callback.
				if (ktb.TouchingCols.Contains(col.collider)) {
					ktb.RemoveCol(col.collider);
					col.gameObject.SendMessage("Death", DeathTypes.EXPLODE, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
