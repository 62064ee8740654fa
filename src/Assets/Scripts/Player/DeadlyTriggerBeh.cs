using UnityEngine;

/* The behaviour of a trigger attached to the player that
 * triggers the death animation when a deadly hazard
 * enters it.*/
public class DeadlyTriggerBeh : MonoBehaviour {

	void Awake () {
	
	}
	
	/// <summary>
	/// Fires on every physics step while overlapping, so one hazard can call
	/// DeadlyHazardEncountered many times.
	/// </summary>
	void OnTriggerStay2D( Collider2D col ) {
		
		if ( col.tag == "Deadly" || col.gameObject.layer == LayerMask.NameToLayer("Deadly") || col.gameObject.layer == LayerMask.NameToLayer("Explosive") ) {
			
			//Tell player animation manager to trigger deadly animation
			PlayerAnimationBeh.PAM.DeadlyHazardEncountered();		
		}
	}
}
