using System.Collections;
using UnityEngine;

public static class CoroutineUtilities
{
    //Waits in real time so it still runs out while the game is paused (Time.timeScale == 0)
    public static IEnumerator WaitForRealSeconds(float time)
    {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }
}
