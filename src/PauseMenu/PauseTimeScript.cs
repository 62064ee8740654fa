/*
 * Toggles the game's pause each time the T key is released.
 */
using UnityEngine;

public class PauseTimeScript : MonoBehaviour 
{
	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.T))
		{
			GameMan.GM.TogglePaused();
		}	
	}
}
