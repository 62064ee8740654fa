/*
 * Relays a call, possibly from an animation, to the finale's final text display.
 */
using UnityEngine;

public class OutroAnimationHelper : MonoBehaviour 
{
	public FinaleBeh finaleBeh;

	public void OutroTB()
	{
		finaleBeh.DisplayFinalTB();
	}
}
