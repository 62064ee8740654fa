/*
 * Shows selectedSprite on the renderer of backingSpriteObj while selected, and clears that
 * renderer's sprite otherwise.
 */
using UnityEngine;

public class PickableSpriteSwitchBeh : MonoBehaviour {
	public GameObject backingSpriteObj;
	public Sprite selectedSprite;
	
	private SpriteRenderer sr;
	
	void Start() {
		sr = backingSpriteObj.GetComponent<SpriteRenderer>();
	}
	
	public void SetSelected(bool sel) {
		if (sel) {
			sr.sprite = selectedSprite;
		} else {
			sr.sprite = null;
		}
	}
}
