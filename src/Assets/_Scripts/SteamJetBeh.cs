/*
 * While a rigidbody stays in this 2D trigger, it is pushed every physics step both away from the
 * jet's centre and along the jet's local up axis; a random crack sprite is chosen at start.
 */
using UnityEngine;

public class SteamJetBeh : MonoBehaviour {

    public Sprite[] cracks;
    public SpriteRenderer sr;

    public float directionalForce = 20;
    public float upwardForce = 10;
    public bool randomCrack = true;

	// Use this for initialization
	void Start () {

        //deal with randomised cracking textures for selfless continuity
        if (cracks.Length > 0 && randomCrack)
        {
            // The integer Random.Range excludes its maximum, so the index stays within 0 to
            // Length-1.
            sr.sprite = cracks[Random.Range(0, cracks.Length)];
        }
		
	}

    void OnTriggerStay2D(Collider2D col)
    {

        if (col.gameObject.GetComponent<Rigidbody2D>() != null)
        {
            // The direction is normalised, so the push does not depend on distance; an object
            // exactly at the centre gets a zero vector and only the upward force.
            Vector2 dir = (col.transform.position - (transform.position)).normalized;
            col.gameObject.GetComponent<Rigidbody2D>().AddForce(dir * directionalForce);
            col.gameObject.GetComponent<Rigidbody2D>().AddForce(transform.up * upwardForce);
        }

        
    }


}
