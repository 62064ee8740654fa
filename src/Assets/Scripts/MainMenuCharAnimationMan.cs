/*
 * Plays idle animations on a menu character. A looping coroutine waits a randomised period, picks
 * a trigger name by weighted random choice and fires it on the Animator. Each pick lowers the
 * chosen name's weight, and a non-empty name is not repeated back to back while more than one name
 * exists.
 */
using UnityEngine;
using System.Collections;

public class MainMenuCharAnimationMan : MonoBehaviour {

    public string[] animNames;
    public float[] weights;


    public float eventPeriod = 5.0f;
    public float eventPeriodVar = 1.5f;
    public float minEventPeriod = 3.5f;
    public float reductionPercent = 0.05f;

    private Animator anim;
    private string lastAnimName = string.Empty; 

	void Start () {
        anim = gameObject.GetComponent <Animator>();
        StartCoroutine (EventCo ());
	}
	
    IEnumerator EventCo() {
        while (true) {
            float ranTime = eventPeriod + Random.Range (-eventPeriodVar, eventPeriodVar);
            // The clamp only raises waits that are too short. With the defaults of 5 ± 1.5
            // seconds, the wait already falls between 3.5 and 6.5 seconds.
            ranTime = Mathf.Clamp (ranTime, minEventPeriod, float.PositiveInfinity);
            yield return new WaitForSeconds (ranTime);

            string animName = string.Empty;
            do {
                animName = GetRandomEvent ();
            } while (animName == lastAnimName && animName != string.Empty && animNames.Length > 1);
            lastAnimName = animName;

            anim.SetTrigger (animName);
        }
    }

    string GetRandomEvent() {
        float weightSum = 0.0f;
        // The weights are summed only when every name has one weight; otherwise the sum stays 0.
        if (animNames.Length>0 && animNames.Length == weights.Length) {
            for (int i = 0; i < weights.Length; i++) {
                weightSum += weights [i];
            }
        }

        float ranWeight = Random.Range (0.0f, weightSum);

        for (int i = 0; i<animNames.Length; i++) {
            if (ranWeight < weights [i]) {
                // Lowering the picked weight by reductionPercent makes repeats rarer over time;
                // for example, 1.0 becomes 0.95 and then 0.9025. Nothing here restores the
                // weights.
                weights [i] -= weights[i] * reductionPercent;
                return animNames [i];
            }
            ranWeight -= weights [i];
        }

        Debug.LogError ("Get random main menu character animation failed.");
        return string.Empty;
    }
}
