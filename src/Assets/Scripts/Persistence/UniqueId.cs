/*
 * Holds a string id marked with a custom attribute; its enable, disable and UpdateID methods do
 * nothing.
 */
using UnityEngine;

public class UniqueIdentifierAttribute : PropertyAttribute{}

[ExecuteInEditMode, System.Serializable]
public class UniqueId : MonoBehaviour {

	[UniqueIdentifierAttribute]
	public string uniqueId;

	void OnEnable() {

	}
	
	void OnDisable () {

	}

	public void UpdateID() {

	}
}
