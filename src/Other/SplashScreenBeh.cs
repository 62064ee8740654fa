using UnityEngine;

public class SplashScreenBeh : MonoBehaviour 
{
	private void Start()
    {
        string tag = Files.gameStartedTag;

        Files.Save(true, Files.gameInfo, tag);
    }
    
    private void Update()
    {
    }
}
