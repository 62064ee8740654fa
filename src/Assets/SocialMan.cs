using UnityEngine;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;
using System;

public class SocialMan : MonoBehaviour {

	//overall
	public const string APPLICATION_ID = "YOUR_APPLICATION_ID";
	public const int NUM_ACHIEVEMENTS = 28;
	
	//achievements
	//normal achievement indices
	public const int ONE_SMALL_STEP_INDEX 				= 0;
	public const int PAY_TO_WIN_INDEX 					= 1;
	public const int FASHIONABLY_EARLY_INDEX 			= 2;
	public const int SPEED_GEEK_INDEX 					= 3;
	public const int SPEED_HACKS_INDEX 					= 4;
	public const int HARD_HEAD_INDEX 					= 5;
	public const int IMPENETRABLE_INDEX 				= 6;
	public const int TEACHERS_PET_INDEX 				= 7;
	public const int OVERACHIEVER_INDEX 				= 8;
	public const int QUICK_WITTED_INDEX 				= 9;
	public const int CEREBRAL_STUD_INDEX 				= 10;
	public const int MASTERMIND_INDEX 					= 11;
	public const int HORRIBLE_PERSON_INDEX 				= 12;
	public const int XENOCIDE_INDEX 					= 13;
	public const int I_SPY_INDEX 						= 14;
	public const int OFF_THE_GRID_INDEX 				= 15;
	public const int FLAME_GRILLED_INDEX 				= 16;
	public const int ELECTROSHOCK_THERAPY_INDEX 		= 17;
	public const int ACID_TRIP_INDEX 					= 18;
	public const int PREMATURE_DETONATION_INDEX 		= 19;
	public const int PEW_PEW_INDEX						= 20;
	public const int SUPER_MEAT_BRAIN_INDEX 			= 21;
	public const int UNREQUITED_CRUSH_INDEX 			= 22;
	public const int MIGRAINE_INDEX 					= 23;
	public const int BRAIN_DEAD_INDEX 					= 24;
	public const int COMPANION_ORB_INDEX 				= 25;
	public const int WASNT_ME_INDEX 					= 26;
	public const int THANKS_FOR_COMING_INDEX			= 27;
	
	//android achievement ids
	private const string ONE_SMALL_STEP_ID_ANDROID 				= "CgkI-_6M-8YEEAIQAA";
	private const string PAY_TO_WIN_ID_ANDROID 					= "CgkI-_6M-8YEEAIQAQ";
	private const string FASHIONABLY_EARLY_ID_ANDROID 			= "CgkI-_6M-8YEEAIQAg";
	private const string SPEED_GEEK_ID_ANDROID 					= "CgkI-_6M-8YEEAIQGg";
	private const string SPEED_HACKS_ID_ANDROID 				= "CgkI-_6M-8YEEAIQAw";
	private const string HARD_HEAD_ID_ANDROID 					= "CgkI-_6M-8YEEAIQGw";
	private const string IMPENETRABLE_ID_ANDROID 				= "CgkI-_6M-8YEEAIQBA";
	private const string TEACHERS_PET_ID_ANDROID 				= "CgkI-_6M-8YEEAIQHA";
	private const string OVERACHIEVER_ID_ANDROID 				= "CgkI-_6M-8YEEAIQBQ";
	private const string QUICK_WITTED_ID_ANDROID 				= "CgkI-_6M-8YEEAIQBg";
	private const string CEREBRAL_STUD_ID_ANDROID 				= "CgkI-_6M-8YEEAIQNg";
	private const string MASTERMIND_ID_ANDROID 					= "CgkI-_6M-8YEEAIQBw";
	private const string HORRIBLE_PERSON_ID_ANDROID 			= "CgkI-_6M-8YEEAIQCA";
	private const string XENOCIDE_ID_ANDROID 					= "CgkI-_6M-8YEEAIQCQ";
	private const string I_SPY_ID_ANDROID 						= "CgkI-_6M-8YEEAIQCg";
	private const string OFF_THE_GRID_ID_ANDROID 				= "CgkI-_6M-8YEEAIQCw";
	private const string FLAME_GRILLED_ID_ANDROID 				= "CgkI-_6M-8YEEAIQDA";
	private const string ELECTROSHOCK_THERAPY_ID_ANDROID 		= "CgkI-_6M-8YEEAIQDQ";
	private const string ACID_TRIP_ID_ANDROID 					= "CgkI-_6M-8YEEAIQDg";
	private const string PREMATURE_DETONATION_ID_ANDROID 		= "CgkI-_6M-8YEEAIQDw";
	private const string PEW_PEW_ID_ANDROID						= "CgkI-_6M-8YEEAIQEA";
	private const string SUPER_MEAT_BRAIN_ID_ANDROID 			= "CgkI-_6M-8YEEAIQEQ";
	private const string UNREQUITED_CRUSH_ID_ANDROID 			= "CgkI-_6M-8YEEAIQEg";
	private const string MIGRAINE_ID_ANDROID 					= "CgkI-_6M-8YEEAIQEw";
	private const string BRAIN_DEAD_ID_ANDROID 					= "CgkI-_6M-8YEEAIQFA";
	private const string COMPANION_ORB_ID_ANDROID 				= "CgkI-_6M-8YEEAIQFg";
	private const string WASNT_ME_ID_ANDROID 					= "CgkI-_6M-8YEEAIQFw";
	private const string THANKS_FOR_COMING_ID_ANDROID			= "CgkI-_6M-8YEEAIQGA";
	
	//ios achievement ids
	private const string ONE_SMALL_STEP_ID_IOS 					= "MindControl_IOSAchievement_OneSmallStep";
	private const string PAY_TO_WIN_ID_IOS 						= "MindControl_IOSAchievement_PayToWin";
	private const string FASHIONABLY_EARLY_ID_IOS 				= "MindControl_IOSAchievement_FashionablyEarly";
	private const string SPEED_GEEK_ID_IOS						= "MindControl_IOSAchievement_SpeedGeek";
	private const string SPEED_HACKS_ID_IOS 					= "MindControl_IOSAchievement_SpeedHacks";
	private const string HARD_HEAD_ID_IOS 						= "MindControl_IOSAchievement_HardHead";
	private const string IMPENETRABLE_ID_IOS 					= "MindControl_IOSAchievement_Impenetrable";
	private const string TEACHERS_PET_ID_IOS 					= "MindControl_IOSAchievement_TeachersPet";
	private const string OVERACHIEVER_ID_IOS 					= "MindControl_IOSAchievement_Overachiever";
	private const string QUICK_WITTED_ID_IOS 					= "MindControl_IOSAchievement_QuickWitted";
	private const string CEREBRAL_STUD_ID_IOS 					= "MindControl_IOSAchievement_CerebralStud";
	private const string MASTERMIND_ID_IOS 						= "MindControl_IOSAchievement_Mastermind";
	private const string HORRIBLE_PERSON_ID_IOS 				= "MindControl_IOSAchievement_HorriblePerson";
	private const string XENOCIDE_ID_IOS 						= "MindControl_IOSAchievement_Xenocide";
	private const string I_SPY_ID_IOS 							= "MindControl_IOSAchievement_ISpy";
	private const string OFF_THE_GRID_ID_IOS 					= "MindControl_IOSAchievement_OffTheGrid";
	private const string FLAME_GRILLED_ID_IOS 					= "MindControl_IOSAchievement_FlameGrilled";
	private const string ELECTROSHOCK_THERAPY_ID_IOS 			= "MindControl_IOSAchievement_ElectroshockTherapy";
	private const string ACID_TRIP_ID_IOS 						= "MindControl_IOSAchievement_AcidTrip";
	private const string PREMATURE_DETONATION_ID_IOS 			= "MindControl_IOSAchievement_PrematureDetonation";
	private const string PEW_PEW_ID_IOS							= "MindControl_IOSAchievement_PewPew";
	private const string SUPER_MEAT_BRAIN_ID_IOS 				= "MindControl_IOSAchievement_SuperMeatBrain";
	private const string UNREQUITED_CRUSH_ID_IOS 				= "MindControl_IOSAchievement_UnrequitedCrush";
	private const string MIGRAINE_ID_IOS 						= "MindControl_IOSAchievement_Migraine";
	private const string BRAIN_DEAD_ID_IOS 						= "MindControl_IOSAchievement_BrainDead";
	private const string COMPANION_ORB_ID_IOS 					= "MindControl_IOSAchievement_CompanionOrb";
	private const string WASNT_ME_ID_IOS 						= "MindControl_IOSAchievement_WasntMe";
	private const string THANKS_FOR_COMING_ID_IOS				= "MindControl_IOSAchievement_ThanksForComing";
	
	//achievement step variables
	public const int SPEED_GEEK_STEPS		= 10;
	public const int SPEED_HACK_STEPS		= 25;
	public const int HARD_HEAD_STEPS		= 10;
	public const int IMPENETRABLE_STEPS		= 25;
	public const int TEACHERS_PET_STEPS		= 50;
	public const int OVERACHIEVER_STEPS		= 76;
	public const int CEREBRAL_STUD_STEPS	= 10;
	public const int MASTERMIND_STEPS		= 25;
	public const int XENOCIDE_STEPS			= 105;
	public const int OFF_THE_GRID_STEPS		= 80;
	public const int MIGRAINE_STEPS			= 20;
	
	//leaderboards
	//android leaderboard ids
	public const string LEVEL1_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQHQ";
	public const string LEVEL2_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQHg";
	public const string LEVEL3_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQHw";
	public const string LEVEL4_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQIA";
	public const string LEVEL5_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQNw";
	public const string LEVEL6_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQIg";
	public const string LEVEL7_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQIw";
	public const string LEVEL8_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQJA";
	public const string LEVEL9_LB_ID_ANDROID  = "CgkI-_6M-8YEEAIQJQ";
	public const string LEVEL10_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQJg";
	public const string LEVEL11_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQJw";
	public const string LEVEL12_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQKA";
	public const string LEVEL13_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQKQ";
	public const string LEVEL14_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQKg";
	public const string LEVEL15_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQKw";
	public const string LEVEL16_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQLA";
	public const string LEVEL17_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQLQ";
	public const string LEVEL18_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQLg";
	public const string LEVEL19_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQLw";
	public const string LEVEL20_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQMA";
	public const string LEVEL21_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQMQ";
	public const string LEVEL22_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQMg";
	public const string LEVEL23_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQMw";
	public const string LEVEL24_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQNA";
	public const string LEVEL25_LB_ID_ANDROID = "CgkI-_6M-8YEEAIQNQ";
	
	//ios leaderboard ids
	public const string LEVEL1_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level1";
	public const string LEVEL2_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level2";
	public const string LEVEL3_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level3";
	public const string LEVEL4_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level4";
	public const string LEVEL5_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level5";
	public const string LEVEL6_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level6";
	public const string LEVEL7_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level7";
	public const string LEVEL8_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level8";
	public const string LEVEL9_LB_ID_IOS  = "MindControl_IOSLeaderboard_Level9";
	public const string LEVEL10_LB_ID_IOS = "MindControl_IOSLeaderboard_Level10";
	public const string LEVEL11_LB_ID_IOS = "MindControl_IOSLeaderboard_Level11";
	public const string LEVEL12_LB_ID_IOS = "MindControl_IOSLeaderboard_Level12";
	public const string LEVEL13_LB_ID_IOS = "MindControl_IOSLeaderboard_Level13";
	public const string LEVEL14_LB_ID_IOS = "MindControl_IOSLeaderboard_Level14";
	public const string LEVEL15_LB_ID_IOS = "MindControl_IOSLeaderboard_Level15";
	public const string LEVEL16_LB_ID_IOS = "MindControl_IOSLeaderboard_Level16";
	public const string LEVEL17_LB_ID_IOS = "MindControl_IOSLeaderboard_Level17";
	public const string LEVEL18_LB_ID_IOS = "MindControl_IOSLeaderboard_Level18";
	public const string LEVEL19_LB_ID_IOS = "MindControl_IOSLeaderboard_Level19";
	public const string LEVEL20_LB_ID_IOS = "MindControl_IOSLeaderboard_Level20";
	public const string LEVEL21_LB_ID_IOS = "MindControl_IOSLeaderboard_Level21";
	public const string LEVEL22_LB_ID_IOS = "MindControl_IOSLeaderboard_Level22";
	public const string LEVEL23_LB_ID_IOS = "MindControl_IOSLeaderboard_Level23";
	public const string LEVEL24_LB_ID_IOS = "MindControl_IOSLeaderboard_Level24";
	public const string LEVEL25_LB_ID_IOS = "MindControl_IOSLeaderboard_Level25";
	
	//arrays for achievements and leaderboards
	private static string[] leaderboardIdsAndroid;
	private static string[] achievementIdsAndroid;
	
	private static string[] leaderboardIdsIOS;
	private static string[] achievementIdsIOS;
	
	//vars
	private bool initialised = false;
	
	//static
	public static SocialMan SM;
	
	// Use this for initialization
	void Start() {
		Initialise();
	}

	//initialise
	private void Initialise()
	{
		//basic set up
		if (!initialised)
		{		
			if (SM == null)
			{
				DontDestroyOnLoad(gameObject);
				SM = this;
			} 
			else
			{
				Destroy(gameObject);
			}
			
			//load out id arrays
			LoadAndroidLeaderboardAndAchievementIdArrays();
			LoadIOSLeaderboardAndAchievementIdArrays();
			
			//set up games services
			PlayGamesPlatform.Activate();
			
			//authenticate
			AuthenticateUser();
			
			initialised = true;
		}
	}
	
	//user authentication
	public bool CheckUserAuthenticated()
	{
		//check the currently signed in user
		Debug.Log("Checking authentication of user");
		
		if (Social.localUser.authenticated)
		{
			Debug.Log("User already authenticated");
			return true;
		} 
		else
		{
			Debug.Log("User not currently authenticated - Attempting to authenticate user");
			return AuthenticateUser();
		}
	}
	
	private bool AuthenticateUser()
	{
		bool result = false;
		
		//authenticate the user
		Social.localUser.Authenticate((bool success) => {
			if (success == true) 
			{
				result = true;
				Debug.Log("Authentication successful");
			}
			else
			{
				result = false;
				Debug.Log("Authentication failed");
			}
			
		});
		
		return result;
	}
	
	//specific achievement progress update
	public static void ProgressAchievement(int index, double progress)
	{
		//get achievement id
		string id = String.Empty;
#if UNITY_IOS
		string[] achievementIds = achievementIdsIOS;
#else
		string[] achievementIds = achievementIdsAndroid;
#endif
		if (achievementIds != null && achievementIds[index] != null)
		{
			id = achievementIds[index];
		}
		
		//create and set up the reference to the achievement
		IAchievement achievement = Social.CreateAchievement();
		achievement.id = id;
		achievement.percentCompleted = progress;
		
		//report the progress
		achievement.ReportProgress((result) =>
		{
			if (result == true)
			{
				Debug.Log("Successfully reported achievement progress");
			}
			else
			{
				Debug.Log("Failed to report achievement progress");
			}
		});
	}
	
	// Leaderboard score update
	public static void PostToLeaderboard(int levelNum, float score)
	{
		string leaderboardID = string.Empty;
		
		//adjust score so it is better represented
		score *= 1000.0f;
		
		//convert score to a long for posting to leaderboard
		long convertedScore = Convert.ToInt64(score);
		
#if UNITY_IOS
		string[] leaderboardIds = leaderboardIdsIOS;
#else
		string[] leaderboardIds = leaderboardIdsAndroid;
#endif
		//if we have a list of leaderboard ids and the wanted leaderboard has an id selected
		if (leaderboardIds != null && leaderboardIds[levelNum-1] != null)
		{
			//get the chosen leaderboard ID
			leaderboardID = leaderboardIds[levelNum-1];
		}
		
		//add the score to the leaderboard
		Social.ReportScore(convertedScore, leaderboardID, (result) =>
		{
			if (result == true)
			{
				Debug.Log("Successfully added score to leadeboard");
			}
			else
			{
				Debug.Log("Failed to add score to leaderboard");
			}
		});
	}
	
	//load android leaderboard ids
	private void LoadAndroidLeaderboardAndAchievementIdArrays()
	{
		//leaderboard ids
		leaderboardIdsAndroid = new string[25];
		leaderboardIdsAndroid[0] = LEVEL1_LB_ID_ANDROID;
		leaderboardIdsAndroid[1] = LEVEL2_LB_ID_ANDROID;
		leaderboardIdsAndroid[2] = LEVEL3_LB_ID_ANDROID;
		leaderboardIdsAndroid[3] = LEVEL4_LB_ID_ANDROID;
		leaderboardIdsAndroid[4] = LEVEL5_LB_ID_ANDROID;
		leaderboardIdsAndroid[5] = LEVEL6_LB_ID_ANDROID;
		leaderboardIdsAndroid[6] = LEVEL7_LB_ID_ANDROID;
		leaderboardIdsAndroid[7] = LEVEL8_LB_ID_ANDROID;
		leaderboardIdsAndroid[8] = LEVEL9_LB_ID_ANDROID;
		leaderboardIdsAndroid[9] = LEVEL10_LB_ID_ANDROID;
		leaderboardIdsAndroid[10] = LEVEL11_LB_ID_ANDROID;
		leaderboardIdsAndroid[11] = LEVEL12_LB_ID_ANDROID;
		leaderboardIdsAndroid[12] = LEVEL13_LB_ID_ANDROID;
		leaderboardIdsAndroid[13] = LEVEL14_LB_ID_ANDROID;
		leaderboardIdsAndroid[14] = LEVEL15_LB_ID_ANDROID;
		leaderboardIdsAndroid[15] = LEVEL16_LB_ID_ANDROID;
		leaderboardIdsAndroid[16] = LEVEL17_LB_ID_ANDROID;
		leaderboardIdsAndroid[17] = LEVEL18_LB_ID_ANDROID;
		leaderboardIdsAndroid[18] = LEVEL19_LB_ID_ANDROID;
		leaderboardIdsAndroid[19] = LEVEL20_LB_ID_ANDROID;
		leaderboardIdsAndroid[20] = LEVEL21_LB_ID_ANDROID;
		leaderboardIdsAndroid[21] = LEVEL22_LB_ID_ANDROID;
		leaderboardIdsAndroid[22] = LEVEL23_LB_ID_ANDROID;
		leaderboardIdsAndroid[23] = LEVEL24_LB_ID_ANDROID;
		leaderboardIdsAndroid[24] = LEVEL25_LB_ID_ANDROID;
		
		//achievement ids
		achievementIdsAndroid = new string[NUM_ACHIEVEMENTS];
		achievementIdsAndroid[ONE_SMALL_STEP_INDEX] = ONE_SMALL_STEP_ID_ANDROID;
		achievementIdsAndroid[PAY_TO_WIN_INDEX] = PAY_TO_WIN_ID_ANDROID;
		achievementIdsAndroid[FASHIONABLY_EARLY_INDEX] = FASHIONABLY_EARLY_ID_ANDROID;
		achievementIdsAndroid[SPEED_GEEK_INDEX] = SPEED_GEEK_ID_ANDROID;
		achievementIdsAndroid[SPEED_HACKS_INDEX] = SPEED_HACKS_ID_ANDROID;
		achievementIdsAndroid[HARD_HEAD_INDEX] = HARD_HEAD_ID_ANDROID;
		achievementIdsAndroid[IMPENETRABLE_INDEX] = IMPENETRABLE_ID_ANDROID;
		achievementIdsAndroid[TEACHERS_PET_INDEX] = TEACHERS_PET_ID_ANDROID;
		achievementIdsAndroid[OVERACHIEVER_INDEX] = OVERACHIEVER_ID_ANDROID;
		achievementIdsAndroid[QUICK_WITTED_INDEX] = QUICK_WITTED_ID_ANDROID;
		achievementIdsAndroid[CEREBRAL_STUD_INDEX] = CEREBRAL_STUD_ID_ANDROID;
		achievementIdsAndroid[MASTERMIND_INDEX] = MASTERMIND_ID_ANDROID;
		achievementIdsAndroid[HORRIBLE_PERSON_INDEX] = HORRIBLE_PERSON_ID_ANDROID;
		achievementIdsAndroid[XENOCIDE_INDEX] = XENOCIDE_ID_ANDROID;
		achievementIdsAndroid[I_SPY_INDEX] = I_SPY_ID_ANDROID;
		achievementIdsAndroid[OFF_THE_GRID_INDEX] = OFF_THE_GRID_ID_ANDROID;
		achievementIdsAndroid[FLAME_GRILLED_INDEX] = FLAME_GRILLED_ID_ANDROID;
		achievementIdsAndroid[ELECTROSHOCK_THERAPY_INDEX] = ELECTROSHOCK_THERAPY_ID_ANDROID;
		achievementIdsAndroid[ACID_TRIP_INDEX] = ACID_TRIP_ID_ANDROID;
		achievementIdsAndroid[PREMATURE_DETONATION_INDEX] = PREMATURE_DETONATION_ID_ANDROID;
		achievementIdsAndroid[PEW_PEW_INDEX] = PEW_PEW_ID_ANDROID;
		achievementIdsAndroid[SUPER_MEAT_BRAIN_INDEX] = SUPER_MEAT_BRAIN_ID_ANDROID;
		achievementIdsAndroid[UNREQUITED_CRUSH_INDEX] = UNREQUITED_CRUSH_ID_ANDROID;
		achievementIdsAndroid[MIGRAINE_INDEX] = MIGRAINE_ID_ANDROID;
		achievementIdsAndroid[BRAIN_DEAD_INDEX] = BRAIN_DEAD_ID_ANDROID;
		achievementIdsAndroid[COMPANION_ORB_INDEX] = COMPANION_ORB_ID_ANDROID;
		achievementIdsAndroid[WASNT_ME_INDEX] = WASNT_ME_ID_ANDROID;
		achievementIdsAndroid[THANKS_FOR_COMING_INDEX] = THANKS_FOR_COMING_ID_ANDROID;
	}
	
	//load ios leaderboard ids
	private void LoadIOSLeaderboardAndAchievementIdArrays()
	{
		//add leaderboards to array
		leaderboardIdsIOS = new string[25];
		leaderboardIdsIOS[0] = LEVEL1_LB_ID_IOS;
		leaderboardIdsIOS[1] = LEVEL2_LB_ID_IOS;
		leaderboardIdsIOS[2] = LEVEL3_LB_ID_IOS;
		leaderboardIdsIOS[3] = LEVEL4_LB_ID_IOS;
		leaderboardIdsIOS[4] = LEVEL5_LB_ID_IOS;
		leaderboardIdsIOS[5] = LEVEL6_LB_ID_IOS;
		leaderboardIdsIOS[6] = LEVEL7_LB_ID_IOS;
		leaderboardIdsIOS[7] = LEVEL8_LB_ID_IOS;
		leaderboardIdsIOS[8] = LEVEL9_LB_ID_IOS;
		leaderboardIdsIOS[9] = LEVEL10_LB_ID_IOS;
		leaderboardIdsIOS[10] = LEVEL11_LB_ID_IOS;
		leaderboardIdsIOS[11] = LEVEL12_LB_ID_IOS;
		leaderboardIdsIOS[12] = LEVEL13_LB_ID_IOS;
		leaderboardIdsIOS[13] = LEVEL14_LB_ID_IOS;
		leaderboardIdsIOS[14] = LEVEL15_LB_ID_IOS;
		leaderboardIdsIOS[15] = LEVEL16_LB_ID_IOS;
		leaderboardIdsIOS[16] = LEVEL17_LB_ID_IOS;
		leaderboardIdsIOS[17] = LEVEL18_LB_ID_IOS;
		leaderboardIdsIOS[18] = LEVEL19_LB_ID_IOS;
		leaderboardIdsIOS[19] = LEVEL20_LB_ID_IOS;
		leaderboardIdsIOS[20] = LEVEL21_LB_ID_IOS;
		leaderboardIdsIOS[21] = LEVEL22_LB_ID_IOS;
		leaderboardIdsIOS[22] = LEVEL23_LB_ID_IOS;
		leaderboardIdsIOS[23] = LEVEL24_LB_ID_IOS;
		leaderboardIdsIOS[24] = LEVEL25_LB_ID_IOS;
		
		//add achievements to array
		achievementIdsIOS = new string[NUM_ACHIEVEMENTS];
		achievementIdsIOS[ONE_SMALL_STEP_INDEX] = ONE_SMALL_STEP_ID_IOS;
		achievementIdsIOS[PAY_TO_WIN_INDEX] = PAY_TO_WIN_ID_IOS;
		achievementIdsIOS[FASHIONABLY_EARLY_INDEX] = FASHIONABLY_EARLY_ID_IOS;
		achievementIdsIOS[SPEED_GEEK_INDEX] = SPEED_GEEK_ID_IOS;
		achievementIdsIOS[SPEED_HACKS_INDEX] = SPEED_HACKS_ID_IOS;
		achievementIdsIOS[HARD_HEAD_INDEX] = HARD_HEAD_ID_IOS;
		achievementIdsIOS[IMPENETRABLE_INDEX] = IMPENETRABLE_ID_IOS;
		achievementIdsIOS[TEACHERS_PET_INDEX] = TEACHERS_PET_ID_IOS;
		achievementIdsIOS[OVERACHIEVER_INDEX] = OVERACHIEVER_ID_IOS;
		achievementIdsIOS[QUICK_WITTED_INDEX] = QUICK_WITTED_ID_IOS;
		achievementIdsIOS[CEREBRAL_STUD_INDEX] = CEREBRAL_STUD_ID_IOS;
		achievementIdsIOS[MASTERMIND_INDEX] = MASTERMIND_ID_IOS;
		achievementIdsIOS[HORRIBLE_PERSON_INDEX] = HORRIBLE_PERSON_ID_IOS;
		achievementIdsIOS[XENOCIDE_INDEX] = XENOCIDE_ID_IOS;
		achievementIdsIOS[I_SPY_INDEX] = I_SPY_ID_IOS;
		achievementIdsIOS[OFF_THE_GRID_INDEX] = OFF_THE_GRID_ID_IOS;
		achievementIdsIOS[FLAME_GRILLED_INDEX] = FLAME_GRILLED_ID_IOS;
		achievementIdsIOS[ELECTROSHOCK_THERAPY_INDEX] = ELECTROSHOCK_THERAPY_ID_IOS;
		achievementIdsIOS[ACID_TRIP_INDEX] = ACID_TRIP_ID_IOS;
		achievementIdsIOS[PREMATURE_DETONATION_INDEX] = PREMATURE_DETONATION_ID_IOS;
		achievementIdsIOS[PEW_PEW_INDEX] = PEW_PEW_ID_IOS;
		achievementIdsIOS[SUPER_MEAT_BRAIN_INDEX] = SUPER_MEAT_BRAIN_ID_IOS;
		achievementIdsIOS[UNREQUITED_CRUSH_INDEX] = UNREQUITED_CRUSH_ID_IOS;
		achievementIdsIOS[MIGRAINE_INDEX] = MIGRAINE_ID_IOS;
		achievementIdsIOS[BRAIN_DEAD_INDEX] = BRAIN_DEAD_ID_IOS;
		achievementIdsIOS[COMPANION_ORB_INDEX] = COMPANION_ORB_ID_IOS;
		achievementIdsIOS[WASNT_ME_INDEX] = WASNT_ME_ID_IOS;
		achievementIdsIOS[THANKS_FOR_COMING_INDEX] = THANKS_FOR_COMING_ID_IOS;
	}
}
