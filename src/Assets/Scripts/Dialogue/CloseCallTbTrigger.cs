using UnityEngine;

//Behaviour of a thought bubble trigger that is triggered when the player
//narrowly avoids death.  -UNUSED-

public class CloseCallTbTrigger : MonoBehaviour {

	/// <summary>
	/// Both callbacks are empty, so this component has no effect.
	/// </summary>
	void Start () {
	
	}
	
	void Update () {
	
	}
}
