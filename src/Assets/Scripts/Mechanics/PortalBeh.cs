/*
 * Runs a level portal. Entering pulls the player in, shrinks them away and completes the level.
 * Exiting places the player at the portal, grows them back and pushes them out. Two 3D audio
 * sources are added, one for one-shot effects and one for a looping hum. The open state drives
 * animator triggers and the portal's circle trigger, and once the player has entered, SetState
 * ignores all later calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PortalBeh : MonoBehaviour {
	public ParticleSystem particles;
	public bool isStartingPortal;
	
	private Animator anim;
	private bool initialised = false;
	private bool beingEntered = false;
	private AudioSource AS;	//sfx
	private AudioSource ASHum;	//hum
	
	public int exitForceDir = 1;
	public float scaleTime = 0.02f;
	public float scalethreshold = 0.05f;
	public float moveSpeed = 0.1f;
	public float velMulti = 0.85f;
	public float exitForce = 50f;
	public float exitWait = 2f;
	public float playerAppearTime = 0.25f;
	public float soundRadius = 4f;
	public float soundOuterRadiusMulti = 5f;
	
	private bool state = true;
	
	void Awake() {
		if (!initialised) {Initialise();}
	}
	
	/// <summary>
	/// The guard lets the exit coroutines and SetState call this before Awake has run. Both sources
	/// fade linearly between soundRadius and soundRadius times soundOuterRadiusMulti, which is 4 to
	/// 20 units with the defaults.
	/// </summary>
	private void Initialise() {
		if (!initialised) {
			initialised = true;
			
			anim = gameObject.GetComponent<Animator>();
			
			//SFX
			AS = gameObject.AddComponent<AudioSource>();
			AS.loop = true;
			AS.playOnAwake = false;
			AS.spatialBlend = 1; //full 3D
			AS.rolloffMode = AudioRolloffMode.Linear;
			AS.minDistance = soundRadius;
			AS.maxDistance = soundRadius * soundOuterRadiusMulti;
			
			//HUM
			ASHum = gameObject.AddComponent<AudioSource>();
			ASHum.loop = true;
			ASHum.playOnAwake = false;
			ASHum.spatialBlend = 1; //full 3D
			ASHum.clip = AudioMan.AM.portalHum;
			ASHum.volume = AudioMan.AM.portalHumVol;
			ASHum.rolloffMode = AudioRolloffMode.Linear;
			ASHum.minDistance = soundRadius;
			ASHum.maxDistance = soundRadius * soundOuterRadiusMulti;
			ASHum.Play();
		}
	}

	void OnTriggerEnter2D(Collider2D col) {
		if (col.gameObject.tag == "Player" && !PlayerBeh.PB.Dead) {
			if (HUDMan.HM != null) {
				HUDMan.HM.SetMenuButtonInteractive(false);
			}
			StartCoroutine(PortalEntered(col.gameObject));
		}
	}
	
	private IEnumerator PortalEntered(GameObject player) {
		HUDMan.HM.CancelAllThoughtBubbles(false);
	
		Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
		
		GameMan.GM.SetFinishTime(Time.time);
		
		beingEntered = true;
		AS.PlayOneShot(AudioMan.AM.portalEntry, AudioMan.AM.portalEntryVol);
		// Turning off the collider, gravity and input before the loop stops the player from
		// colliding, falling or steering while being drawn in.
		player.GetComponent<CircleCollider2D>().enabled = false;
		PlayerBeh.PB.SetGravityScale(0);
		GameMan.GM.SetPlayerInputEnabled(false);
		PlayerAnimationBeh.PAM.CheckpointEntered();
		
		float scaleStartTime = Time.time;
		Vector3 posOrig = player.transform.position;
		Vector3 scaleOrig = player.transform.localScale;
		// Takes one step per frame until the player is exactly at the portal centre and at zero
		// scale. Each frame the velocity is damped by velMulti and the position moves moveSpeed
		// units per second. Lerp clamps its factor at 1, so the scale reaches zero exactly after
		// scaleTime seconds, which is 0.02 s by default.
		while (Vector3.Distance(player.transform.position, transform.position) > 0 || player.transform.localScale != Vector3.zero) {
			rb.velocity *= velMulti;
			player.transform.position = Vector2.MoveTowards(player.transform.position, transform.position, Time.deltaTime * moveSpeed);
			float scaleProgTime = (Time.time - scaleStartTime) / scaleTime;
			player.transform.localScale = Vector3.Lerp(scaleOrig, Vector3.zero, scaleProgTime);
			yield return null;
		}
		
		GameMan.GM.LevelComplete();
	}
	
	public void ExitPortal(GameObject player) {
		StartCoroutine(PortalExited(player));
	}
	
	private IEnumerator PortalExited(GameObject player) {
		if (!initialised) {Initialise();}
		
		state = true;
		anim.SetTrigger("Open");
		
		Rigidbody2D rb = player.gameObject.GetComponent<Rigidbody2D>();
		
		GameObject playerVisuals = PlayerBeh.PB.PlayerVisuals;
		
		// The player is detached, placed at the portal and cut to scalethreshold of its current
		// scale, 5% with the default. Its visuals are hidden and its body is made static, so
		// nothing moves during the loading wait.
		player.transform.SetParent(null);
		player.transform.position = transform.position;
		player.transform.localScale *= scalethreshold;
		
		HUDMan.HM.SetRadialEnergyBarTransparent(true);
		playerVisuals.SetActive(false);
		// The portal's own trigger is turned off so the arriving player cannot set off an entry.
		GetComponent<CircleCollider2D>().enabled = false;
		InputBeh.IB.SetInputEnabled(false);
		PlayerBeh.PB.SetGravityScale(0);
		rb.bodyType = RigidbodyType2D.Static;
		
		HUDMan.HM.DisplayLevelReqStarOverlay();
		
		yield return new WaitForSeconds(GameMan.GM.loadingScreenTime);
		yield return new WaitForSeconds(playerAppearTime);
		
		AS.PlayOneShot(AudioMan.AM.portalExit, AudioMan.AM.portalExitVol);
		playerVisuals.SetActive(true);
		HUDMan.HM.SetRadialEnergyBarTransparent(false);
		
		float scaleStartTime = Time.time;
		Vector3 scaleOrig = player.transform.localScale;
		// Grows the player back to Vector3.one over scaleTime seconds; the loop ends once Lerp's
		// factor reaches 1.
		while (player.transform.localScale != Vector3.one) {
			float scaleProgTime = (Time.time - scaleStartTime) / scaleTime;
			player.transform.localScale = Vector3.Lerp(scaleOrig, Vector3.one, scaleProgTime);
			yield return null;
		}
		player.transform.localScale = Vector3.one;
		rb.bodyType = RigidbodyType2D.Dynamic;
		PlayerBeh.PB.SetGravityScale(1);
		// An exitForceDir of 1 pushes along the portal's right direction and -1 along its left,
		// with exitForce as the size of the push.
		rb.AddForce(transform.right * exitForceDir * exitForce);
		// After exitWait seconds the player's position is recorded as the start, input returns,
		// the timer starts and the portal closes.
		yield return new WaitForSeconds(exitWait);
		GameMan.GM.SetStartingPos();
		
		InputBeh.IB.SetInputEnabled(true);
		GameMan.GM.SetStartTime();
		
		SetState(false);
	}
	
	public void ExitPortalVisualOnly(GameObject player) {
		StartCoroutine(PortalExitedVisualOnly(player));
	}
	
	/// <summary>
	/// Runs the same sequence as PortalExited but leaves the HUD, input, starting position and
	/// start time untouched.
	/// </summary>
	private IEnumerator PortalExitedVisualOnly(GameObject player) {
		if (!initialised) {Initialise();}
		
		state = true;
		anim.SetTrigger("Open");
		
		Rigidbody2D rb = player.gameObject.GetComponent<Rigidbody2D>();
		
		GameObject playerVisuals = PlayerBeh.PB.PlayerVisuals;
		
		player.transform.SetParent(null);
		player.transform.position = transform.position;
		player.transform.localScale *= scalethreshold;
		
		playerVisuals.SetActive(false);
		GetComponent<CircleCollider2D>().enabled = false;
		PlayerBeh.PB.SetGravityScale(0);
		rb.bodyType = RigidbodyType2D.Static;
		
		yield return new WaitForSeconds(GameMan.GM.loadingScreenTime);
		yield return new WaitForSeconds(playerAppearTime);
		
		AS.PlayOneShot(AudioMan.AM.portalExit, AudioMan.AM.portalExitVol);
		playerVisuals.SetActive(true);
		
		float scaleStartTime = Time.time;
		Vector3 scaleOrig = player.transform.localScale;
		while (player.transform.localScale != Vector3.one) {
			float scaleProgTime = (Time.time - scaleStartTime) / scaleTime;
			player.transform.localScale = Vector3.Lerp(scaleOrig, Vector3.one, scaleProgTime);
			yield return null;
		}
		player.transform.localScale = Vector3.one;
		rb.bodyType = RigidbodyType2D.Dynamic;
		PlayerBeh.PB.SetGravityScale(1);
		rb.AddForce(transform.right * exitForceDir * exitForce);
		yield return new WaitForSeconds(exitWait);
		
		SetState(false);
	}
	
	public void CancelPortalExit() {
		// Stops whichever exit coroutine is running and restores what it changed on the player:
		// visuals on, unit scale, a dynamic body and normal gravity. It then closes the portal.
		StopAllCoroutines();
		
		PlayerBeh.PB.PlayerVisuals.SetActive(true);
		
		PlayerBeh.PB.gameObject.transform.localScale = Vector3.one;
		PlayerBeh.PB.gameObject.gameObject.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
		PlayerBeh.PB.SetGravityScale(1);

		SetState(false);
	}	
	
	/// <summary>
	/// Animator triggers fire only when the state really changes, but the collider is set on every
	/// call. After the player has entered, calls do nothing.
	/// </summary>
	public void SetState(bool newState) {
		if (!beingEntered) {
			if (!initialised) {Initialise();}
			
			if (newState != state) {
				if (newState) {
					anim.SetTrigger("Open");
				} else {
					anim.SetTrigger("Close");
				}
			}
			
			state = newState;
			GetComponent<CircleCollider2D>().enabled = state;
		}
	}
	
	public void ToggleState() {
		SetState(!state);
	}
	
	public void PlayOpen() {
		AS.PlayOneShot(AudioMan.AM.portalOpen, AudioMan.AM.portalOpenVol);
	}
	
	public void PlayClose() {
		AS.PlayOneShot(AudioMan.AM.portalClose, AudioMan.AM.portalCloseVol);
	}
}
