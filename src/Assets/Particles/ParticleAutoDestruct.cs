using UnityEngine;

public class ParticleAutoDestruct : MonoBehaviour 
{
	private ParticleSystem ps;
	
	private void Start()
	{
		ps = gameObject.GetComponent<ParticleSystem>();
	}
	
	private void Update()
	{
		//See if it's still playing
		//Checking implicitly for ps
		if (ps && !ps.IsAlive(true))
		{
			Destroy(gameObject);
		}
	}
}
