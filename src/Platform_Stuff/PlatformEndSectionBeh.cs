/*
 * Places two end-cap sprites at the ends of a tiled platform. Start reads the tiled width, turns
 * the end renderers on and sets their local x to plus or minus half the width less half a unit.
 */
using UnityEngine;


public class PlatformEndSectionBeh : MonoBehaviour 
{
	public Transform leftEnd;
	public Transform rightEnd;

	private TiledSpriteRenderer tsr;
	
	private float length;
	
	private void Start()
	{
		tsr = gameObject.GetComponent<TiledSpriteRenderer>();
	
		length = tsr.size.x;
		
		//Turn on end renderers
        leftEnd.gameObject.GetComponent<SpriteRenderer>().enabled = true;
		rightEnd.gameObject.GetComponent<SpriteRenderer>().enabled = true;
		
		//RepositionMains
		float desPart = (length - 1) / 2;
		
		// e.g. a width of 6 gives ±2.5, putting each end's centre half a unit inside the edge.
		leftEnd.transform.localPosition = new Vector3(-desPart, 0f, 0f);
		rightEnd.transform.localPosition = new Vector3(desPart, 0f, 0f);
	}
	
	
	private void Update()
	{
	}
}
