/*
 * Raises a MovingObjectBeh's speed the further it is from the player and restores the normal speed
 * once it comes back within moderateDis. The script's starting moveSpeed is the floor, and
 * maxSpeed is the ceiling.
 */
using UnityEngine;

public class MovingObjSpeedModerator : MonoBehaviour 
{
	public float moderateDis = 10f;
	public float maxSpeed = 5f;
	public float moveSpeedCoef = 0.1f;

	private bool initialised;
	private bool hasMoveScript;

	private float minSpeed;
	
	private GameObject player;
	private MovingObjectBeh moveScript;

	
	private void Awake()
	{
		if (!initialised)
		{
			Initialise();
		}
	}
	
	
	private void Initialise()
	{
		if (!initialised)
		{
			player = GameObject.FindGameObjectWithTag("Player");

			if (gameObject.GetComponent<MovingObjectBeh>() != null)
			{
				moveScript = gameObject.GetComponent<MovingObjectBeh>();
				hasMoveScript = true;

				minSpeed = moveScript.moveSpeed;
			}

			// Keeps the Clamp range valid: a maxSpeed below the starting speed is raised to it.
			if (maxSpeed < minSpeed)
			{
				maxSpeed = minSpeed;
			}
			
			initialised = true;
		}
	}
	
	private void Update()
	{
		//Moderating speed what with it being off-screen to save on Update costs
		if (hasMoveScript)
		{
			float distFromPlayer = Vector3.Distance(this.transform.position, player.transform.position);
			
			if (distFromPlayer > moderateDis)
			{
				// e.g. 14 units away with the defaults: (14-10)^1.5 = 8, times 0.1 = 0.8, then
				// clamped up to minSpeed if that is larger.
				float newSpeed = Mathf.Pow((distFromPlayer - moderateDis), 1.5f) * moveSpeedCoef;
				
				newSpeed = Mathf.Clamp(newSpeed, minSpeed, maxSpeed);
				
				moveScript.SetMoveSpeed(newSpeed);
			}
			else
			{
				moveScript.ResetMoveSpeed();
			}
		}
	}
}
