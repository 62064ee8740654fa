/*
 * Powers a set of target objects from a battery. A trigger circle accepts a battery whose pickable
 * is not dead, once the cooldown since the last dock or undock has passed. It docks the battery at
 * the marker position and turns on if the battery is charged. Update undocks the battery when it
 * drifts past turnOffDistance or its pickable dies, which turns the generator off. Each state
 * change broadcasts SetState to every target and the power lines, swaps sprites and plays a sound.
 * Initialise is guarded so SetState works before Awake.
 */
using UnityEngine;

public class GeneratorBeh : MonoBehaviour {
	public Sprite onGeneratorSprite, offGeneratorSprite, onGeneratorTopSprite, offGeneratorTopSprite;
	public float switchCooldown = 1.5f, triggerRadius = 2, triggerYOffset = .2f, turnOffDistance = .01f, soundRadius = 5, soundOuterRadiusMulti = 5;
	public SpriteRenderer topSr;
	public GameObject[] targets;
	public GameObject powerLines;
	public bool startDocked;
	public BatteryBeh batteryBeh;
	public Transform batteryPosMarker;
	/// <summary>
	/// Starts false, so the SetState(false) calls in Initialise only rebroadcast false to the
	/// targets and play no deactivation sound.
	/// </summary>
	bool state;
	/// <summary>
	/// Stamped on every dock and undock. For example, with a cooldown of 1.5, a battery pulled out
	/// at t=10 cannot redock before t=11.5.
	/// </summary>
	float lastSwitch;
	bool batteryRemoved = true;
	GameObject battery;
	CircleCollider2D trigger;
	SpriteRenderer sr;
	AudioSource AS;
	/// <summary>
	/// Captured once in Initialise, so moving the marker afterwards does not move the dock point.
	/// </summary>
	Vector3 placedPos;
	bool initialised;
	void Awake() {
		if (!initialised) {
			Initialise();
		}
	}
	void Initialise() {
		if (!initialised) {
			initialised = true;
			// Sound
			AS = gameObject.AddComponent<AudioSource>();
			AS.loop = false;
			AS.playOnAwake = false;
			AS.spatialBlend = 1;
			AS.rolloffMode = AudioRolloffMode.Linear;
			AS.minDistance = soundRadius;
			AS.maxDistance = soundRadius * soundOuterRadiusMulti;
			// Other
			sr = gameObject.GetComponent<SpriteRenderer>();
			trigger = gameObject.AddComponent<CircleCollider2D>();
			trigger.isTrigger = true;
			trigger.radius = triggerRadius;
			trigger.offset = new Vector2(0, triggerYOffset);
			trigger.enabled = true;
			if (batteryPosMarker != null) {
				placedPos = batteryPosMarker.position;
			} else {
				placedPos = transform.position;
			}
			if (startDocked) {
				if (batteryBeh != null) {
					batteryBeh.Initialise();
					battery = batteryBeh.gameObject;
					// Turns on before docking without checking Charged, so a battery that starts
					// docked always powers the targets.
					SetState(true);
					PlaceBattery(battery);
				} else {
					SetState(false);
				}
			} else {
				SetState(false);
			}
		}
	}
	void OnTriggerStay2D(Collider2D col) {
		if (col.tag == "Pickable") {
			if (batteryRemoved && (Time.time - lastSwitch > switchCooldown)) {
				if (col.gameObject.GetComponent<BatteryBeh>() != null && !col.gameObject.GetComponent<PickableBeh>().Dead) {
					PlaceBattery(col.gameObject);
					// PlaceBattery has just reassigned batteryBeh, so this reads the battery that
					// was just docked.
					if (batteryBeh.Charged && !state) {
						SetState(true);
					}
				}
			}
		}
	}
	void Update() {
		if (battery != null && !batteryRemoved) { // Check if battery within distance
			// Compares the rigidbody position with placedPos. With turnOffDistance .01, a push of
			// more than a hundredth of a unit undocks the battery.
			if (Vector3.Distance(battery.GetComponent<Rigidbody2D>().position, placedPos) > turnOffDistance) {
				RemoveBattery();
			} else if (battery.GetComponent<PickableBeh>().Dead) {
				RemoveBattery();
			}
		}
	}
	void SwitchState() {
		SetState(!state);
	}
	void SetState(bool newState) {
		if (!initialised) {
			Initialise();
		}
		// When the state is unchanged, the targets are resynced without any sound or sprite
		// change.
		if (newState != state) {
			state = newState;
			SetTargetStates(state);
			if (state) { // TURNED ON
				AS.PlayOneShot(AudioMan.AM.generatorActivated, AudioMan.AM.generatorActivatedVol);
				sr.sprite = onGeneratorSprite;
				topSr.sprite = onGeneratorTopSprite;
			} else { // TURNED OFF
				AS.PlayOneShot(AudioMan.AM.generatorDeactivated, AudioMan.AM.generatorDeactivatedVol);
				sr.sprite = offGeneratorSprite;
				topSr.sprite = offGeneratorTopSprite;
			}
		} else {
			SetTargetStates(state);
		}
	}
	void PlaceBattery(GameObject newBattery) {
		batteryRemoved = false;
		battery = newBattery;
		batteryBeh = newBattery.GetComponent<BatteryBeh>();
		battery.GetComponent<PickableBeh>().CheckIfDroppedImmediately();
		lastSwitch = Time.time;
		batteryBeh.PlaceBattery(placedPos, batteryPosMarker != null ? batteryPosMarker.rotation : transform.rotation);
	}
	void RemoveBattery() {
		batteryRemoved = true;
		battery = null;
		lastSwitch = Time.time;
		batteryBeh.RemoveBattery();

		if (state) { // FAILSAFE - If settings battery jumps/unplugged incorrectly, still turns off
			SetState(false);
		}
	}
	void SetTargetStates(bool newState) {
		for (int i = 0; i < targets.Length; i++) {
			// Targets with no SetState receiver are skipped silently.
			targets[i].BroadcastMessage("SetState", newState, SendMessageOptions.DontRequireReceiver);
		}
		powerLines.BroadcastMessage("SetState", newState, SendMessageOptions.DontRequireReceiver);
	}
}
