/*
 * Runs a collectable star that spins and bobs in place until the player touches it, then flies to
 * the player and hides on arrival. Initialise records the start position and height and adds a
 * random offset to the spin and bob speeds, so stars drift out of step. Save records whether the
 * star is showing, and Load restores that and cancels any flight in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StarBeh : MonoBehaviour {
	public GameObject particles;
	public float collectDis = 1;
	public float particleDis = 1;
	public float moveTowardDelta = 20;
	public float rotSpeed = 10;
	public float rotSpeedRanVar = 2;
	public float floatSpeed = 5;
	public float floatSpeedRanVar = 1;
	public float floatAmp = 2;

	private bool moving;
	
	private bool state = true;
	private SpriteRenderer sr;
	private CircleCollider2D colTrigger;
	private GameObject player;
	private float startingY;
	
	private Vector2 startPos;
	
	private bool initialised = false;

	private bool saved;
	private bool savedState;
	
	public bool State {
		get {return state;}
	}
	
	void Awake() {
		Initialise();
	}
	
	private void Initialise() {
		if (!initialised) {
			startingY = transform.position.y;
			sr = gameObject.GetComponent<SpriteRenderer>();
			colTrigger = gameObject.GetComponent<CircleCollider2D>();
			
			rotSpeed += Random.Range(-rotSpeedRanVar, rotSpeedRanVar);
			floatSpeed += Random.Range(-floatSpeedRanVar, floatSpeedRanVar);
			
			startPos = transform.position;
			
			initialised = true;
		}
	}
	
	void OnEnable() {
		Initialise();
		transform.position = startPos;
		// Putting the star on its bob curve for the current time stops it from jumping when Update
		// takes over. With floatAmp 2, the star ranges 2 units above and below startingY.
		float yPos = startingY + floatAmp * Mathf.Sin(floatSpeed * Time.time);
		transform.position = new Vector3(transform.position.x, yPos, transform.position.z);
	}
	
	void Update() {
		transform.Rotate(transform.forward * Time.deltaTime * rotSpeed);
		if (moving) {
			transform.position = Vector2.MoveTowards(transform.position, player.transform.position, moveTowardDelta * Time.deltaTime);
			if (Vector2.Distance(transform.position, player.transform.position) <= collectDis) {
				Collect(player);
			}
		} else {
			float yPos = startingY + floatAmp * Mathf.Sin(floatSpeed * Time.time);
			transform.position = new Vector3(transform.position.x, yPos, transform.position.z);
		}
	}
	
	void OnTriggerEnter2D(Collider2D col) {
		if (col.gameObject.tag == "Player" && !PlayerBeh.PB.Dead) {
			player = col.gameObject;
			// The trigger is turned off so the star can be picked up only once while it flies.
			colTrigger.enabled = false;
			StartCoroutine(SpawnParticle());
			moving = true;
		}
	}
	
	private IEnumerator SpawnParticle() {
		// Waits until the star is within particleDis of the player or has been hidden, then spawns
		// the pickup effect as a child of the player so it follows them.
		while (state && Vector2.Distance(transform.position, player.transform.position) > particleDis) {
			yield return 0;
		}
		
		GameObject pickupEffect = Instantiate(ParticleMan.PM.energyPickup, player.transform.position, ParticleMan.PM.energyPickup.transform.rotation);
		pickupEffect.transform.SetParent(player.transform);
	}

	private void Collect(GameObject player) {
		moving = false;
		SetState(false);
	}
	
	private void SetState(bool newState) {
		state = newState;
		particles.SetActive(state);
		sr.enabled = state;
		colTrigger.enabled = state;
		
		// Every state change snaps the star back to its start position.
		transform.position = startPos;
	}

	public void Save() {
		if (!initialised) {Initialise();}
		savedState = state;
		saved = true;
	}

	public void Load() {
		if (!initialised) {Initialise();}
		if (saved) {
			moving = false;
			transform.position = startPos;
			StopAllCoroutines();
			SetState(savedState);
		}
	}
}
