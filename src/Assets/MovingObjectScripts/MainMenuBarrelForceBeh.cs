/*
 * Lets a tap knock a main-menu physics object. On a click or a new first touch it converts the
 * screen point to world space and collects the colliders there; if one is this object's, it pushes
 * the Rigidbody2D along forceDir and adds a random spin. Pushes are rate-limited by
 * minTimeInterval seconds.
 */
using UnityEngine;

public class MainMenuBarrelForceBeh : MonoBehaviour 
{
	//Should only be on the MainMenu scene objects
	public float force = 20f;
	public float rotForce = 10f;
	public float minTimeInterval = 1f;

	public Vector2 forceDir = new Vector2(0f,-1f);

	private float lastForce;

	private Rigidbody2D rb;

	private void Start()
	{
		rb = gameObject.GetComponent<Rigidbody2D>();
	}

	private void Update()
	{
		// lastForce starts at 0, so input is ignored until game time passes minTimeInterval; with
		// 1f, a tap at 0.5 s is dropped.
		if ((Time.time - lastForce) > minTimeInterval)
		{
			if (Input.GetMouseButtonDown(0))
			{
				CheckIfTouchedOn(Input.mousePosition);
			}
			else if (Input.touchCount > 0)
			{
				if (Input.GetTouch(0).phase == TouchPhase.Began)
				{
					CheckIfTouchedOn(Input.GetTouch(0).position);
				}
			}
		}
	}


	private void CheckIfTouchedOn(Vector2 touchSP)
	{
		Vector3 touchWP = Camera.main.ScreenToWorldPoint(touchSP);
		Vector2 checkVector = new Vector2(touchWP.x, touchWP.y);

		Collider2D[] hitColliders = Physics2D.OverlapPointAll(checkVector);

		for (int i = 0; i < hitColliders.Length; i++)
		{
			GameObject hitObj = hitColliders[i].gameObject;

			if (hitObj == gameObject)
			{
				ApplyForce();
			}
		}
	}

	private void ApplyForce()
	{
		rb.AddForce(forceDir * force);
		// Torque is drawn from -rotForce to rotForce, so the spin can go either way.
		rb.AddTorque(Random.Range(-rotForce, rotForce));

		lastForce = Time.time;
	}
}
