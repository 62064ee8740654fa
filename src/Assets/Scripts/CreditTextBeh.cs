/*
 * Holds an inspector-set displayTime; its Start and Update do nothing.
 */
using UnityEngine;

public class CreditTextBeh : MonoBehaviour {

    public float displayTime = 3.0f;


    void Start () {
	
	}
	
	void Update () {

    }
}
