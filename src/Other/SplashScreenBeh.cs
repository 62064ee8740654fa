/*
 * Records in the game info file that the game has been started.
 */
using UnityEngine;

public class SplashScreenBeh : MonoBehaviour 
{
	private void Start()
    {
        Files.Save(true, Files.gameInfo, Files.gameStartedTag);
    }
    
    private void Update()
    {
    }
}
