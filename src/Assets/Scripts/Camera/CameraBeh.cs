/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class CameraBeh : MonoBehaviour {


	void Start () {
	
	}
	
	void Update () {
	
	}
}
