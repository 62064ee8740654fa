/*
 * Drives one wall-slime eye: it takes blink timing from its WallSlimeBeh, loops random blinks,
 * aims the pupil at a position and can force or reset a blink.
 */
using UnityEngine;
using System.Collections;

public class WallSlimeEyeBeh : MonoBehaviour {

	public Animation anim;
	public Transform pupil;
	public float pupilDis = 0.1f;

	public WallSlimeBeh wsb;

	float blinkTime;
	float blinkTimeVar;

	// Use this for initialization
	void Start () {
		blinkTime = wsb.blinkTime;
		blinkTimeVar = wsb.blinkTimeVar;
		StartCoroutine(Blink());
	}

	IEnumerator Blink() {
		while(true) {
			// Each wait is blinkTime plus up to blinkTimeVar either way, so 2 and 0.5 give 1.5 to
			// 2.5 seconds.
			yield return new WaitForSeconds(blinkTime + Random.Range(-blinkTimeVar, blinkTimeVar));
			anim.Play();
		}
	}

	public void BlinkImmediate() {
		StartCoroutine(BlinkImmediateCo ());
	}

	IEnumerator BlinkImmediateCo() {
		// About half the time the restart waits one frame. Stop then Play restarts the clip even
		// mid-blink.
		if(Random.value > 0.5f) yield return null;
		anim.Stop ();
		anim.Play();
	}
	
	public void UpdateEye(Vector3 pos) {
		Vector3 lookVec = (pos - transform.position).normalized;
		// The pupil sits pupilDis, scaled by EyeScale, from the eye centre towards pos.
		pupil.position = transform.position + lookVec * pupilDis * wsb.EyeScale;
	}

	public void ResetPupilPosition() {
		pupil.localPosition = Vector3.zero;
	}

	public void ResetEye() {
		StopAllCoroutines();
		ResetPupilPosition();
		anim.Play ();
		StartCoroutine(Blink());
	}

}
