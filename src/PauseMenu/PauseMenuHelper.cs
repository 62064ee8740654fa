/*
 * Relays a call, e.g. from a UI button, to toggle the game's pause.
 */
using UnityEngine;

public class PauseMenuHelper : MonoBehaviour 
{
	public void TogglePaused()
	{
		GameMan.GM.TogglePaused();
	}
}
