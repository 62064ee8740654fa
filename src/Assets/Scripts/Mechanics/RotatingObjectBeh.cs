/*
 * Turns an object about z in steps of rotIncrement degrees. It moves toward each target at
 * rotDegreesPerSec and picks the next target once it is within newRotVar degrees. If a
 * MovingObjectBeh is on the same object, its waiting state and current waypoint decide whether the
 * next step starts. Save records the rotation and target, and Load restores them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ObjectPersistence))]
[RequireComponent(typeof(Rigidbody2D))]
public class RotatingObjectBeh : MonoBehaviour {
	public float rotDegreesPerSec = 90;
	public int rotIncrement = 15;
	public float newRotVar = 1;
	public bool clockwise = true;
	public bool changeDirWithMO;
	public bool stopRotIfMoving;
	public bool stopRotIfWaiting;
	public bool rotAtEndWaypoints;
	
	private int rotDir = 1;
	private int targetRot;
	private float curRotSpeed;
	
	private bool hasMovingObj;
	private MovingObjectBeh movingObj;
	
	private Rigidbody2D rb;
	
	private bool initialised;
	private bool rotating;
	
	private bool state = true;

	private bool saved;
	private float savedZRot;
	private Quaternion savedRot;
	private int savedTargetRot;
	
	public bool Rotating {
		get {return rotating;}
	}
	
	void Awake() {
		Initialise();
	}
	
	private void Initialise() {
		if (!initialised) {
			rb = gameObject.GetComponent<Rigidbody2D>();
			curRotSpeed = rotDegreesPerSec;
			
			if (gameObject.GetComponent<MovingObjectBeh>()) {
				hasMovingObj = true;
				movingObj = gameObject.GetComponent<MovingObjectBeh>();
			} else {
				hasMovingObj = false;
			}
			
			targetRot = (int)transform.rotation.eulerAngles.z;
			
			// Positive z turns anticlockwise in Unity 2D, so clockwise travel needs a negative
			// direction.
			if (clockwise) {
				rotDir = -1;
			}

			initialised = true;
		}
	}
	
	void Update() {
		Rotate();
	}
	
	public void ChangeRotDir() {
		// Flips clockwise only when a mover is present and changeDirWithMO is set; otherwise the
		// call just reapplies the current direction.
		if (hasMovingObj && changeDirWithMO) {
			clockwise = !clockwise;
		}
		
		if (clockwise) {
			rotDir = -1;
		} else {
			rotDir = 1;
		}
	}
	
	private void Rotate() {
		Quaternion curRot = transform.rotation;
		float curRotZ = transform.rotation.eulerAngles.z;
		Quaternion targetRotQ = Quaternion.Euler(new Vector3(curRot.eulerAngles.x, curRot.eulerAngles.y, targetRot));
		// RotateTowards caps each frame's turn at curRotSpeed times the frame time. At 90 degrees
		// per second and 60 frames per second that is 1.5 degrees, so a 15-degree step takes 10
		// frames.
		transform.rotation = Quaternion.RotateTowards(curRot, targetRotQ, curRotSpeed * Time.deltaTime);
		
		float difBetweenCurRotAndTargetRot = Quaternion.Angle(transform.rotation, targetRotQ);
		
		if (difBetweenCurRotAndTargetRot <= newRotVar) {
			if (ShouldRotate()) {
				FindNewTargetRot();
				rotating = true;
			} else {
				rotating = false;
			}
		} else {
			rotating = true;
		}
	}
	
	private bool ShouldRotate() {
		if (state) {
			if (hasMovingObj) {
				// While the mover waits, rotation continues at inner waypoints and on circuits,
				// but at the first or last waypoint only if rotAtEndWaypoints is set.
				// stopRotIfWaiting blocks all of these, and stopRotIfMoving decides while the
				// mover is moving. A false state stops every new step.
				if (movingObj.IsWaiting() && !stopRotIfWaiting) {
					if (!movingObj.circuit) {
						if (movingObj.CurWaypointIndex != 0 && movingObj.CurWaypointIndex != movingObj.Waypoints.Length - 1) {
							return true;
						} else {
							if (rotAtEndWaypoints) {
								return true;
							}
						}
					} else {
						return true;
					}
				} else if (!movingObj.IsWaiting() && !stopRotIfMoving) {
					return true;
				}
			} else {
				return true;
			}
		}
		
		return false;
	}
	
	private void FindNewTargetRot() {
		//find new rot
		targetRot += rotIncrement * rotDir;
		
		// Wraps the target into the 0 to 359 range. From 0, a clockwise step of 15 gives -15,
		// which becomes 360 + (-15 % 360) = 345; going the other way, 350 + 15 = 365 becomes 5.
		if (targetRot < 0) {
			targetRot = 360 + targetRot % 360;
		} else if (targetRot >= 360) {
			targetRot = targetRot % 360;
		}
	}
	
	public void SetState(bool newState) {
		state = newState;
	}
	
	public void ToggleState() {
		SetState(!state);
	}

	public void Save() {
		if (!initialised) {Initialise();}
		savedZRot = transform.rotation.eulerAngles.z;
		savedRot = transform.rotation;
		savedTargetRot = targetRot;
		saved = true;
	}
	
	public void Load() {
		if (!initialised) {Initialise();}
		if (saved) {
			rb.rotation = savedZRot;
			transform.rotation = savedRot;
			targetRot = savedTargetRot;
			StartCoroutine(LoadAfterUpdate());
		}
	}
	
	private IEnumerator LoadAfterUpdate() {
		// Sets the body's angle again after the next physics step, so the restored rotation is
		// applied once physics has run.
		yield return new WaitForFixedUpdate();
		rb.rotation = savedZRot;
	}
}
