/*
 * Holds the file names and tags used for saved game data, and wraps the ES2 save plugin. Save,
 * Exists and Load each build a new ES2Settings for the given file, with encryption turned on, the
 * shared password and the given tag, then pass it to ES2. Because entries are keyed by tag, one
 * file can hold many values. Delete hands its path to ES2 without any settings.
 */
using UnityEngine;

public class Files : MonoBehaviour {

	/// <summary>
	/// Save, Exists and Load all read this value. Data written under one value will not load under
	/// another, so it must stay the same for existing save files.
	/// </summary>
	public static string encryptPsw = "ENCRYPTION_PASSWORD";

	//File paths.
	public static string secureInfo = "SInfo.txt";
	public static string gameInfo = "GInfo.txt";
	public static string levelDetails = "LvlDet.txt";
	public static string devTimes = "DevT.txt";
	public static string starTimes = "StarT.txt";
	public static string persistentObjs = "PersObjs.txt";
	public static string achievementProgress = "AchProg.txt";

	//Tags for ES2 save/load
	public static string gameStartedTag = "GameStarted";
	/// <summary>
	/// Tags are keys inside a file. A value is found again only by giving Load or Exists the same
	/// file and tag that were given to Save.
	/// </summary>
	public static string tutorialCompleteTag = "TutorialComplete";
	public static string level25CompleteTag = "Level25Complete";
	public static string finaleCompleteTag = "FinaleComplete";
	public static string ratePromptDisplayedTag = "RatePromptDisplayed";
	public static string numEarntStarsTag = "NumEarntStars";
	public static string lockedTag = "Locked";
	public static string bestTimeTag = "BestTime";
	public static string completeStarTag = "CompleteStar";
	public static string deathStarTag = "DeathStar";
	public static string timeStarTag = "TimeStar";
	public static string devTimeBeatenTag = "DevTimeBeaten";
	public static string unlockAllLevelsUsedTag = "UnlockAllLevelsUsed";
	public static string playedOnceTag = "PlayedOnce";
	public static string levelNamesTag = "LevelNames";
	public static string collectCamDestroyedTag = "CollectCamDestroyed";
	public static string collectCamRotTag = "CollectCamRot";
	public static string collectCamSpriteIndexTag = "CollectCamSpriteIndex";
	public static string collectSlimeSavedTag = "CollectSlimeSaved";
	public static string collectSlimeKilledTag = "CollectSlimeKilled";
	public static string collectSlimeSizeTag = "CollectSlimeSize";
	public static string collectSlimeSplatterRotTag = "CollectSplatterRot";
	public static string collectSlimeColorTag = "CollectSlimeColor";
	public static string thoughtBubbleTriggerStateTag = "ThoughtBubbleTriggered";
	public static string timeStarsEarntTag = "TimeStarsEarnt";
	public static string deathStarsEarntTag = "DeathStarsEarnt";
	public static string devTimesBeatenTag = "DevTimesBeaten";
    public static string slimesKilledTag = "slimesKilled";
    public static string camerasDestTag = "CamsDestroyed";
    public static string timesDiedTag = "TimesDied";

	//Device ID tag
	public static string deviceIdTag = "gJ23!dsf.";

	//Tag for whether full game has been unlocked yet
	public static string fullGameUnlockedTag = "Odsp745x.";


	//Saves to encrypted file
	public static void Save<T>(T value, string file, string tag) {

		//Assign settings
		ES2Settings settings = new ES2Settings (file);
		settings.encrypt = true;
		settings.encryptionPassword = encryptPsw;
		settings.tag = tag;

		//Save
		ES2.Save<T> (value, file, settings);
	}

	//Check if tagged data exists in file
	public static bool Exists(string file, string tag) {

		//Assign settings
		ES2Settings settings = new ES2Settings(file);
		// These settings match Save's, so the encrypted file is opened with the same password.
		settings.encrypt = true;
		settings.encryptionPassword = encryptPsw;
		settings.tag = tag;

		//Check if file exists
		return ES2.Exists (file, settings);
	}

	//Loads data from encrypted file
	public static T Load<T>(string file, string tag) {

		//Assign settings
		ES2Settings settings = new ES2Settings(file);
		// These three settings mirror Save exactly, so Load decrypts with the same password and
		// reads the entry under the tag as a value of type T.
		settings.encrypt = true;
		settings.encryptionPassword = encryptPsw;
		settings.tag = tag;

		//Load data from file.
		return ES2.Load<T> (file, settings);
	}

	//Deletes specific file
	public static void Delete(string path) {

		// Unlike the other methods, this one builds no encryption settings, so the path goes to
		// ES2 as given.
		ES2.Delete (path);
	}

}
