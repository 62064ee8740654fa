using UnityEngine;

/* This component makes a GameObject persist across scenes.
 * Attach it to a GameObject, and it is added to the global
 * persistence system. Should be attached to token/pickupable/static
 * objects that have been touched by the player.*/

[ExecuteInEditMode]
public class ObjectPersistence : MonoBehaviour {


	/// <summary>
	/// Both flags are read only in Awake; changing them later neither registers nor unregisters the
	/// object.
	/// </summary>
	public bool addToSaveList = true;
	public bool addToLoadList = true;

	private GameMan GM;

	/// <summary>
	/// With ExecuteInEditMode this also runs in the editor.
	/// </summary>
	void Awake () {

		//If game man has not been assigned yet, search for it.
		if (GameMan.GM == null) {
			// While GameMan.GM is null, an object tagged GameManager with a GameMan component must
			// already exist.
			GM = GameObject.FindGameObjectWithTag ("GameManager").GetComponent<GameMan> ();
		} else {
			GM = GameMan.GM;
		}

		if (addToLoadList) {
			this.GM.AddToLoadList (this.gameObject);
		}

		if (addToSaveList) {
			this.GM.AddToSaveList (this.gameObject);
		}

	}

	void Update () {
		
	}
}
