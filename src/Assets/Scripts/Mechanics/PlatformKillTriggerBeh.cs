/*
 * Keeps a list, without duplicates, of the player and pickable colliders currently inside this
 * trigger, for PlatformBeh to check and prune.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Tilemaps;

public class PlatformKillTriggerBeh : MonoBehaviour {
	public TiledSpriteRenderer parentTiledSpriteRenderer;
	
	private LinkedList<Collider2D> touchingCols = new LinkedList<Collider2D>();
	
	public LinkedList<Collider2D> TouchingCols {
		get {return touchingCols;}
	}
	
	void Start() {
		if (parentTiledSpriteRenderer != null) {
			// Sets the trigger's x scale to the parent's tiled width, hides its own sprite and
			// detaches it from the parent, so afterwards it no longer follows the parent's
			// transform.
			Vector3 curScale = transform.localScale;
			float curXScale = parentTiledSpriteRenderer.size.x;
			transform.localScale = new Vector3(curXScale, curScale.y, curScale.z);		
		} else {
			Debug.LogError("No parent tiled sprite renderer reference found on platform kill trigger");
		}
		
		gameObject.GetComponent<SpriteRenderer>().enabled = false;
		transform.SetParent(null);
	}
	
	void OnTriggerEnter2D(Collider2D col) {
		if (col.tag == "Player" || col.tag == "Pickable") {
			if (!touchingCols.Contains(col)) {
				touchingCols.AddLast(col);
			}
		}
	}
	
	void OnTriggerExit2D(Collider2D col) {
		if (col.tag == "Player" || col.tag == "Pickable") {
			if (touchingCols.Contains(col)) {
				touchingCols.Remove(col);
			}
		}
	}
	
	/// <summary>
	/// Lets PlatformBeh drop a collider after killing it; a collider that is not in the list is
	/// ignored.
	/// </summary>
	public void RemoveCol(Collider2D col) {
		if (touchingCols.Contains(col)) {
			touchingCols.Remove(col);
		}
	}
}
