/*
 * Loops an orb through a pipe. When no run is active, Update starts a coroutine that moves and
 * spins the orb to the destination, teleports it back to the origin, waits a randomised time, then
 * rolls its next sprite. The moving flag keeps runs from overlapping.
 */
using UnityEngine;

public class GlassPipeSectionBeh : MonoBehaviour {
	public float speed, speedRanVar, rotSpeed, waitRanVar;
	public Transform originWaypoint, destWaypoint;
	public GameObject orb;
	public Sprite normalSprite, brainSprite;
	public float waitTime = 2;
	public float brainChance = 0.05f, brainChanceIncr = 0.02f;
	bool moving;
	SpriteRenderer sr;
	float chance;
	void Awake() {
		sr = orb.GetComponent<SpriteRenderer>();
		sr.sprite = normalSprite;
		Vector3 orbPos = orb.transform.position;
		orb.transform.position = new Vector3(orbPos.x, orbPos.y, 0); // To ensure it is on right sorting layer
	}
	void Update() {
		if (!moving) {
			StartCoroutine(MoveOrb());
		}
	}
	System.Collections.IEnumerator MoveOrb() {
		moving = true;
		float moveSpeed = speed + Random.Range(-speedRanVar, speedRanVar);
		while (orb.transform.position != destWaypoint.position) { // Move orb into pipe
			orb.transform.position = Vector2.MoveTowards(orb.transform.position, destWaypoint.position, moveSpeed * Time.deltaTime);
			orb.transform.Rotate(-transform.forward * Time.deltaTime * rotSpeed);
			yield return null;
		}
		// Teleport
		orb.transform.position = originWaypoint.position;
		yield return new WaitForSeconds(waitTime + Random.Range(-waitRanVar, waitRanVar));

		RandomiseSprite();
		moving = false;
	}
	void RandomiseSprite() {
		float runChance = Random.value;
		// The chance starts at zero and rises by brainChanceIncr after each normal run (0, 0.02,
		// 0.04…). Showing the brain sprite resets it to brainChance.
		if (runChance <= chance) {
			sr.sprite = brainSprite;
			chance = brainChance;
		} else {
			chance += brainChanceIncr;
			sr.sprite = normalSprite;
		}
	}
}
