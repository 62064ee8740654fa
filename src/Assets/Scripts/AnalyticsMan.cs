/*
 * Static helpers turn UI and gameplay moments into Unity Analytics custom events. Each method
 * builds a fresh string-to-object dictionary, fills it with its arguments under fixed keys and
 * passes it with a fixed event name to Analytics.CustomEvent. No state is kept between calls, and
 * LogDictionary prints a parameter dictionary to the console.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class AnalyticsMan : MonoBehaviour
{
    //SOCIAL MEDIA
    public static void SocialMediaButtonsPressed(string platform)
    {
        // Button events carry one parameter: the caller's string, sent under the key Platform here
        // and under Function for the menu events below.
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Platform", platform);
        Analytics.CustomEvent("SocialMediaPressed", eventParams);
    }

    //RATE GAME
    public static void RateGameButtonPressed(string platform)
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Platform", platform);
        Analytics.CustomEvent("RateGameButtonPressed", eventParams);
    }

    //MAIN MENU
    public static void MainMenuButtonsPressed(string function)
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Function", function);
        Analytics.CustomEvent("MainMenuButtonPressed", eventParams);
    }

    //GAME INFO
    public static void GameInfoButtonsPressed(string function)
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Function", function);
        Analytics.CustomEvent("GameInfoButtonPressed", eventParams);
    }

    //PAUSE MENU
    public static void PauseMenuButtonsPressed(string function)
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Function", function);
        Analytics.CustomEvent("PauseMenuButtonPressed", eventParams);
    }

    //LEVEL COMPLETE
    public static void LevelComplete(int levelNumber, string levelName, float levelTime, int numDeaths, bool timeStar, bool devTime)
    {
        // Six parameters go into one LevelComplete event, so a single record holds the level's
        // number, name, time, death count and both time flags.
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("LevelNumber", levelNumber);
        eventParams.Add("LevelName", levelName);
        eventParams.Add("LevelTime", levelTime);
        // The death count is sent under the key DeathStar.
        eventParams.Add("DeathStar", numDeaths);
        eventParams.Add("TimeStar", timeStar);
        eventParams.Add("DevTime", devTime);
        Analytics.CustomEvent("LevelComplete", eventParams);
    }

    //CHECKPOINT REACHED
    public static void CheckpointReached()
    {
    }

    //FULL VERSION UNLOCKED
    public static void FullGameUnlocked(string platform)
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Platform", platform);
        Analytics.CustomEvent("FullGameUnlocked", eventParams);
    }

    public static void LogDictionary(Dictionary<string, object> dict)
    {
        // Each pair is written as key, a space, then value, one console line per entry.
        foreach(KeyValuePair<string, object> pair in dict)
        {
            Debug.Log(pair.Key.ToString() + " " + pair.Value.ToString());
        }
    }
}
