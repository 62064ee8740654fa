/*
 * Moves each background layer every LateUpdate by its offset from the player, scaled by the
 * negated z of the layer's starting position. ResetAndDisable puts every layer back at its start
 * position and stops the updates.
 */
using UnityEngine;

public class Parallaxing : MonoBehaviour 
{
	public float smoothing = 1f;
	public float yMod = 2f;

	public Transform[] backgrounds;
	private float[] parallaxScales;
	
	private Transform cam;
	private Vector3[] startPosArr;	
	private Vector3 prevPlayerPos;
	
	private GameObject player;

	
	private void Awake()
	{
		cam = Camera.main.transform;
	}

	
	private void Start()
	{
		parallaxScales = new float[backgrounds.Length];
		startPosArr = new Vector3[backgrounds.Length];
		
		for (int i = 0; i < backgrounds.Length; i++)
		{
			// A layer at z = 0.2 gets scale -0.2, so it drifts after the player by a fifth of the
			// player's offset.
			parallaxScales[i] = backgrounds[i].position.z * -1;
			startPosArr[i] = backgrounds[i].position;
		}
			
		player = GameObject.FindGameObjectWithTag("Player");
		prevPlayerPos = cam.position;
	}


	private void LateUpdate()
	{
		for (int i = 0; i < backgrounds.Length; i++)
		{
			// e.g. start x 10, player x 14, scale -0.2: (10-14)*-0.2 = 0.8, so the target x is
			// 10.8.
			float parallaxX = (startPosArr[i].x - player.transform.position.x) * parallaxScales[i];
			float backgroundTargetPosX = startPosArr[i].x + parallaxX;
			
			// yMod shifts the player height that the vertical offset is measured against.
			float parallaxY = ((startPosArr[i].y) - (player.transform.position.y + yMod)) * parallaxScales[i];
			float backgroundTargetPosY = startPosArr[i].y + parallaxY;
			
			Vector3 backgroundTargetPosition = new Vector3(backgroundTargetPosX, backgroundTargetPosY, backgrounds[i].position.z);
			
			backgrounds[i].position = backgroundTargetPosition;
		}
		
		prevPlayerPos = player.transform.position;
	}

	
	public void ResetAndDisable()
	{
		for (int i = 0; i < backgrounds.Length; i++)
		{
			backgrounds[i].position = new Vector3(startPosArr[i].x, startPosArr[i].y, startPosArr[i].z);
		}

		enabled = false;
	}
}
