using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

/* Simple input script that takes drag input to launch the player.
 * Works with both mouse and mobile touch*/

[RequireComponent(typeof(PlayerBeh))]
public class InputBeh : MonoBehaviour {



	/// <summary>
	/// Only the first instance to initialise sets this; later instances leave it pointing at the
	/// first.
	/// </summary>
	public static InputBeh IB;

	public float maxPullDis;
	public float minPullDis;
	public float minFlingEnergy = 5f;
	/// <summary>
	/// Hold time used when a press starts on a pickable; swipeOverPickupTime applies when the press
	/// starts elsewhere and then moves onto one.
	/// </summary>
	public float touchOnPickupTime = 0.05f;
	public float swipeOverPickupTime = 0.1f;

	public bool MovingObject {
		get {
			return movingObject;
		}

		set {
			movingObject = value;
		}
	}

	public bool InputEnabled {
		get {
			return this.inputEnabled;
		}
	}


	public SpriteRenderer pickupOutline;

	private bool wasHolding;
	private Vector2 startDrag;
	private Vector2 endDrag;
	private Camera cam;
	private bool isFlinging;
	private float reqEnergy;
	private bool movingObject;
	private GameObject objectToMove;
	private PickableBeh pickableBeh;
	private float pickupTimeCounter;
	private bool inputEnabled = true;
	private bool initialised;
	private float pickupTime;



	void Awake () {
		// Initialise is public and may already have run if called before Awake; the flag stops it
		// running twice.
		if ( !this.initialised ) {
			this.Initialise();
		}
	}



	//Initialise any references
	public void Initialise() {

		if ( IB == null ) {
			IB = this;
		}

		cam = Camera.main;

		// pickupOutline must be assigned; it stays hidden until PickupPickable shows it.
		if ( this.pickupOutline.enabled == true ) {
			this.pickupOutline.enabled = false;
		}

		this.pickupTime = this.touchOnPickupTime;

		this.initialised = true;
	}


	//Check input
	void Update () {

		if (this.inputEnabled) {
		
			//Only check player input if the game is not paused otherwise allow menu input.
			if ( GameMan.GM != null && !GameMan.GM.GamePaused ) {

				// Input is processed only while GameMan.GM exists and is not paused.
				this.CheckPlatoformAndInput ();
			} 

		} else {
			// With input disabled, a held object is dropped rather than left attached.
			if (this.movingObject) {
				this.DropPickable ();
			}
		}
	}


	//Check for input.
	private void CheckPlatoformAndInput() {
		
		//Check if the user is on a desktop platoform.
		if ( SystemInfo.deviceType == DeviceType.Desktop ) {
			// Device types other than desktop or touch handhelds get no gameplay input here.
			this.ProcessDesktopInput ();
		}

		//Check if device is a mobile device and is touch device.
		else if ( SystemInfo.deviceType == DeviceType.Handheld && Input.touchSupported ) {
			
			//Get touch input (mobile)
			this.ProcessMobileInput();
		}
	}


	//Get mouse input
	private void ProcessDesktopInput () {

		// While holding, the pointer only moves the object; release below drops it.
		if ( this.movingObject ) {
			this.MovePickable( Input.mousePosition );
		}

		else if ( Input.GetMouseButtonDown ( 0 ) == true ) {

			// A press that starts over UI neither flings nor sets a drag start.
			if ( !EventSystem.current.IsPointerOverGameObject() ) {
				this.startDrag = Input.mousePosition;
				this.wasHolding = false;

				if ( !this.TouchOnPickable( Input.mousePosition ) ) {
					this.pickupTime = this.swipeOverPickupTime;
					this.isFlinging = true;
				}

				else {
					this.pickupTime = this.touchOnPickupTime;
					this.isFlinging = false;
				}

			} else {
				this.isFlinging = false;
			}			
		}

		if ( Input.GetMouseButtonUp ( 0 ) == true ) {

			this.pickupTimeCounter = 0f;

			//Drop object being held.
			if (this.movingObject) {
				this.DropPickable ();
			}

			else if (this.isFlinging) {

				// CalculateFireVec also sets reqEnergy as a side effect; Fling uses that value, so
				// this call must come first.
				Vector2 flingVec = CalculateFireVec ();

				//If there is no input, flingVec can be zero.
				if (flingVec != Vector2.zero) {

					//If not enough energy for fling, display red bar on energy bar
					if (PlayerBeh.PB.CurEnergy >= CalculateMinFlingEnergy (flingVec)) {

						//Player has enough energy so fling in direction
						PlayerBeh.PB.Fling (flingVec, reqEnergy);

					} else {
						// Reached when energy is below the direction-scaled minimum, even if
						// CalculateFireVec already shortened the fling to fit.
						PlayerBeh.PB.NotEnoughEnergy ();
					}
				}
			}

			this.isFlinging = false;
			this.wasHolding = false;
		}


		//Check to see if player is click and holding on a movable/pickable object.
		if ( Input.GetMouseButton ( 0 ) && !EventSystem.current.IsPointerOverGameObject() && !this.movingObject ) {

			if ( this.TouchOnPickable ( Input.mousePosition ) ) {
				
				// The counter grows only while the pointer stays over a pickable; leaving it
				// resets to zero.
				this.pickupTimeCounter += Time.deltaTime;

				//If the player is still touching the pickable after given time, pick it up.
				if ( this.pickupTimeCounter > (this.pickupTime + this.pickableBeh.pickupTimeAdd ) ) {
					// Threshold example: pickupTime 0.05 plus pickupTimeAdd 0.1 needs more than
					// 0.15 s of continuous hold.
					this.PickupPickable ();
				}
			}
			else {
				
				this.pickupTimeCounter = 0f;

				// After a pickup, wasHolding stops a new fling starting until release; otherwise
				// the drag starts where the pointer left the pickable.
				if (!this.isFlinging && !this.wasHolding ) {
					this.isFlinging = true;
					this.startDrag = Input.mousePosition;
				}
			}
		}
	}


	//Process mobile input.
	private void ProcessMobileInput() {

		//Check how many touches there are.
		if ( Input.touchCount > 0 ) {

			//Player is currently holding a moveable object.
			if ( this.movingObject ) {
				
				// Only the first touch is read; extra fingers are ignored.
				this.MovePickable( Input.GetTouch(0).position );
			}

			//If the screen has just been tapped get the start position of the finger in case it is a swipe (flick) input.
			else if ( Input.GetTouch(0).phase == TouchPhase.Began ) {

				//Check that player is not over a UI object otherwise regard input as a flick.
				if (!EventSystem.current.IsPointerOverGameObject (0)) {

					this.wasHolding = false;

					//Remember the point that the finger touched down to work out direction and power later.
					this.startDrag = Input.GetTouch (0).position;

					if (!this.TouchOnPickable (Input.GetTouch (0).position)) {
						this.pickupTime = this.swipeOverPickupTime;
						this.isFlinging = true;
					}
					else {
							
						this.pickupTime = this.touchOnPickupTime;
						this.isFlinging = false;
					}
						
				} else {
					this.isFlinging = false;
				}
			}

			//Check to see if the touch has ended.
			if ( Input.GetTouch(0).phase == TouchPhase.Ended ) {

				// Same release handling as the desktop path, keyed on touch 0 ending.
				this.pickupTimeCounter = 0f;

				//Drop pickable object if there is one.
				if ( this.movingObject ) {
					this.DropPickable ();
				}

				//Else, calculate the direction and power of the fling and fire player.
				else if (this.isFlinging) {

					Vector2 flingVec = CalculateFireVec ();

					//If there is no input (tap only) flingVec can be zero.
					if ( flingVec != Vector2.zero ) {

						//If not enough energy for fling, display red bar on energy bar
						if ( PlayerBeh.PB.CurEnergy >= CalculateMinFlingEnergy ( flingVec ) ) {

							//Player has enough energy so fling in direction
							PlayerBeh.PB.Fling (flingVec, this.reqEnergy);

						} else {

							PlayerBeh.PB.NotEnoughEnergy ();
						}
					}
				}

				this.isFlinging = false;
				this.wasHolding = false;

			}
				

			//Check to see if input on a pickable object.
			if ( Input.touchCount >= 1 &&  !this.movingObject && !EventSystem.current.IsPointerOverGameObject (0) ) {

				if ( this.TouchOnPickable ( Input.GetTouch(0).position ) ) {
					
					this.pickupTimeCounter += Time.deltaTime;

					//If the player is still touching the pickable after given time, pick it up.
					if ( this.pickupTimeCounter > (this.pickupTime + this.pickableBeh.pickupTimeAdd ) ) {
						this.PickupPickable ();
					}

				}
				else {

					this.pickupTimeCounter = 0f;

					// Mirrors the desktop path: sliding off a pickable starts a fling from this
					// point unless one was already held.
					if (!this.isFlinging && !this.wasHolding ) {
						this.startDrag = Input.GetTouch(0).position;
						this.isFlinging = true;
					}
				}

			}
		}


	}




	//Clculate if there is enough energy to fire based upon the direction provided.
	//Decide if fling should be for the minimum info or reduced to conform to the energy.
	private float CalculateMinFlingEnergy( Vector2 flingVec ) {

		//If player is under normal gravity, scale the minimum fling energy by direction
		if (PlayerBeh.PB.GetGravityScale() == 1) {

			//Dot product used to calculate direction of fling. Dot product is 1 when moving in the up dir
			//and -1 when moving downwards.
			float dot = Vector2.Dot (Vector2.up, flingVec.normalized);

			//Add 0.5 to the dot product so that it is a value between -0.5 and 1.5
			//and clamp it to a value between 0 and 1.
			dot = Mathf.Clamp (dot + 0.5f, 0f, 1f);

			//Multiply min fling energy by the dot product to increase fling energy on the way down.
			//The return value is thus scaled accordingly to need, rather than up and down being the same.
			return minFlingEnergy * dot;
		}

		//Return normal min fling energy.
		return minFlingEnergy;
	}

	/// <summary>
	/// Returns zero when the sensitivity-scaled drag is not above minPullDis; otherwise direction
	/// times length, capped at maxPullDis and shortened to what current energy allows.
	/// </summary>
	private Vector2 CalculateFireVec () {

		//Store end drag for future calculations.
		Vector2 endDrag = GetEndDragPos();
		Vector2 start = cam.ScreenToWorldPoint (this.startDrag);
		Vector2 end = cam.ScreenToWorldPoint (endDrag);

		//Get the direction to fire player in.
		Vector2 fireVec = (end - start).normalized;

		//Get the strength/distance of the drag operation.
		float dis = Vector2.Distance (start, end);
		// Scaling happens before the minPullDis test, so with sensitivity 2 a world drag of 1.5
		// counts as 3.
		dis *= OptionsMan.OM.sensitivity;

		//Check to see if the fling is a valid amount and calculate it if it is.
		if ( dis > this.minPullDis ) {

			//Clamp distance between max given value.
			dis = Mathf.Clamp( dis, 0f, this.maxPullDis );

			//If the player has enough energy for this action, return it as fully used
			if ( CalculateReqEnergy ( dis ) <= PlayerBeh.PB.CurEnergy ) {
				dis = Mathf.Clamp( dis, 0f, this.maxPullDis );
				fireVec *= dis;
			}

			//Otherwise, recalculate the power of the fling so that is only uses what is available
			else {
				// Energy is short, so the length becomes the longest one CurEnergy can pay for.
				float maxPossDis = CalculateMaxPossibleDis ();

				//Just to show the energy usage if it is being shown.
				CalculateReqEnergy ( maxPossDis );

				maxPossDis = Mathf.Clamp( maxPossDis, 0f, this.maxPullDis );

				//Mulitple vector by specified distance.
				fireVec *= maxPossDis;
			}
				
			return fireVec;
		}
		else {
			return Vector2.zero;
		}


	}


	//Work out the number required to fully fire at maximum strength.
	private float CalculateReqEnergy (float dis) {
		// Also stores the result in reqEnergy for Fling. Example: maxEnergy 100, maxPullDis 5, dis
		// 2.5, energyScaler 1, height mod 1 gives 50.
		reqEnergy = (PlayerBeh.PB.maxEnergy / this.maxPullDis) * dis * PlayerBeh.PB.energyScaler * CalculateHeightMod ();
		return  reqEnergy;
	}


	//Calculate fully powered fire power with current available energy.
	private float CalculateMaxPossibleDis() {

		// Inverse of CalculateReqEnergy. With the numbers above and CurEnergy 30: (5 / 100) * 30 /
		// 1 = 1.5.
		float maxPossDis = (this.maxPullDis / PlayerBeh.PB.maxEnergy) * PlayerBeh.PB.CurEnergy * (1 / (PlayerBeh.PB.energyScaler * CalculateHeightMod()));

		maxPossDis = Mathf.Clamp (maxPossDis, 0f, this.maxPullDis );
		return maxPossDis;
	}


	//Calculate a modifier used to increase energy for fire when in air.
	//The modifier increases the higher the player is.
	private float CalculateHeightMod() {

		// Height above the last landing, never negative; the modifier is at least 1, so low
		// heights add no cost. Example: heightEnergyModifier 0.2 at height 10 gives 2, doubling
		// the cost.
		float height = Mathf.Clamp (transform.position.y - PlayerBeh.PB.LastLandedY, 0f, float.PositiveInfinity);
		float heightMod = Mathf.Clamp (height * PlayerBeh.PB.heightEnergyModifier, 1.0f, float.PositiveInfinity);

		return heightMod;
	}


	//We expect an up to date end drag position accroding to this frame. Mouse and touch input
	//needs to be handled differently.
	private Vector2 GetEndDragPos() {

		//Get end position of the drag operation and just return it.
		if ( SystemInfo.deviceType == DeviceType.Handheld && Input.touchSupported ) {
			// Callers reach this on touch devices only while touchCount is above zero.
			return Input.GetTouch (0).position;
		}
		else if ( SystemInfo.deviceType == DeviceType.Desktop ) {
			return Input.mousePosition;
		}
		else {

			Debug.LogError ("Not a desktop or touch screen device");
			return Vector2.zero;
		}

	}
		
	//Check to see if the players input is on a pickable object
	//If it is, initialise some variables that effect the on touch pickup time
	private bool TouchOnPickable( Vector2 touchSP ) {

		Vector3 worldV3 = Camera.main.ScreenToWorldPoint ( touchSP );
		Vector2 worldPos = new Vector2 ( worldV3.x, worldV3.y );

		Collider2D[] cols = Physics2D.OverlapPointAll ( worldPos );

		for (int i = 0; i < cols.Length; i++) {

			GameObject col = cols [i].gameObject;

			// Both the Pickable tag and a PickableBeh are required.
			if (col.tag == "Pickable" && col.GetComponent<PickableBeh>() != null ) {

				PickableBeh pBeh = col.GetComponent<PickableBeh>();

				if ( !pBeh.Dead ) {

					// Objects moving too fast relative to the player, at pickupVel or more, cannot
					// be grabbed.
					if ( ( pBeh.LastVel - PlayerBeh.PB.LastVel ).magnitude < pBeh.pickupVel ) {

						// The first qualifying collider wins; these fields are what PickupPickable
						// and MovePickable act on.
						objectToMove = col;
						pickableBeh = col.GetComponent<PickableBeh>();
						return true;
					}
				}
			}
		}

		return false;
	}


	//Enable or disable input
	public void SetInputEnabled( bool state ) {

		// Stopping coroutines cancels a pending DisableInputCoroutine so it cannot re-enable input
		// later.
		this.StopAllCoroutines ();
		this.inputEnabled = state;
		this.isFlinging = false;
	}


	//Disable input for a certain amount of seconds
	public void DisableInputForTime( float time ) {
		// A new call restarts the timer; the remaining time of an earlier call is discarded, not
		// added.
		this.StopAllCoroutines ();
		this.StartCoroutine ( this.DisableInputCoroutine( time ) );
	}


	//Functionality that disables input from player for given time
	private IEnumerator DisableInputCoroutine( float time ) {
		this.inputEnabled = false;
		yield return new WaitForSeconds ( time );
		this.inputEnabled = true;
	}

	//Move the player pickup object to the touch/cursor
	private void MovePickable( Vector2 screenPos ) {

		//Get the touch position.
		Vector3 touchPos = Camera.main.ScreenToWorldPoint (screenPos);

		//Move objec to touch position keeping it at it's same Z value.
		Vector3 movePos = new Vector3 (touchPos.x, touchPos.y, objectToMove.transform.position.z);
		// Z is kept so the object stays on its own depth layer.
		pickableBeh.MoveToTouch (movePos);
	}


	//Drop pickup object
	public void DropPickable() {

		// Does nothing when nothing is held, so it can be called unconditionally.
		if ( this.movingObject && this.pickableBeh != null ) {
			this.pickableBeh.Drop ();
			PlayerBeh.PB.SetHoldingPickable( false );
			this.pickupOutline.enabled = false;
			this.movingObject = false;
			this.isFlinging = false;
		}
	}


	//Pickup a movable object if it is valid.
	public void PickupPickable() {

		// If refused, the counter is not reset, so the caller retries every frame while still held
		// over it.
		if (this.pickableBeh.CanBePickedUp) {

			this.isFlinging = false;
			this.wasHolding = true;
			this.pickupTimeCounter = 0f;
			this.pickupOutline.enabled = true;
		
			this.pickableBeh.Pickup ();
			PlayerBeh.PB.SetHoldingPickable( true );
			this.movingObject = true;
		}
		
	}
}
