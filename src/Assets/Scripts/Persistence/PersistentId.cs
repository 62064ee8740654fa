using UnityEngine;

/* Holds a unique id for a GameObject. A new id is generated
 * and registered in the UniqueIdRegistry when UpdateID is called.*/

[ExecuteInEditMode]
public class PersistentId : MonoBehaviour {

	public string uniqueId;

	void Start () {
		
	}

	public void  UpdateID() {
		// Draws new GUIDs until one is not already registered, so IDs made here never repeat an
		// entry.
		do {
			this.uniqueId = System.Guid.NewGuid ().ToString ();
		} while( UniqueIdRegistry.CheckContains( this.uniqueId ) );

		UniqueIdRegistry.Register (uniqueId);
	}

}
