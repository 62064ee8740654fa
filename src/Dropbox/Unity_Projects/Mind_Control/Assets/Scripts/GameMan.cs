/*
 * Runs one level of the game from scene load to completion. On Awake it names the level from its
 * build index, loads saved per-level counts and target times from Files, initialises the player
 * and the HUD, options, audio and particle managers, and shows a timed loading screen with sound
 * muted. After the loading screen, LoadingScreenFinished and StartGame either play an intro
 * animation or place the player and turn input on. During play it owns the pause state through
 * Time.timeScale and AudioListener.pause, the level timer, and checkpoints: SetCheckpoint sends
 * Save to objects in saveList, and a checkpoint restart sends Load to objects in loadList.
 * LevelComplete saves level lock flags, stars and collectable counts through Files, and reports
 * progress to SocialMan and AnalyticsMan.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class GameMan : MonoBehaviour {
    /// <summary>
    /// Set by the first GameMan to initialise, and later instances leave it alone while it is
    /// non-null. Unity's == treats a destroyed object as null, so a GameMan in a newly loaded scene
    /// takes over once the previous one is gone.
    /// </summary>
    public static GameMan GM = null;

    /// <summary>
    /// Build indices that get special names. Every other level is named "Level " + (buildIndex -
    /// 2), so build index 5 is "Level 3".
    /// </summary>
    private const int FINALE_INDEX = 28;
    private const int TUTORIAL_INDEX = 2;

    public bool checkpointsEnabled = true;
    public bool checkpointTimeReset;
    public bool isTutorial;
    public PortalBeh startingPortal;
    public bool fadeOutLoadingScreen;
    public bool hasIntroAnimation;
    /// <summary>
    /// The normal Time.timeScale during play. SetPaused restores it on unpause, and GetLevelTime
    /// divides by it.
    /// </summary>
    public float gameTimeScale = 1.2f;
    public int mainMenuLevelIndex;
    public float loadingScreenTime = 0.5f;
    public float loadingScreenFadeTime = 0.5f;
    public GameObject[] objsToDisableOnStart;
    public string introAnimationName = string.Empty;
    /// <summary>
    /// saveList objects receive a Save message at each checkpoint, and loadList objects receive a
    /// Load message on a checkpoint restart. Both lists are emptied in Initialise, so entries
    /// assigned in the Inspector do not survive.
    /// </summary>
    public List<GameObject> saveList = new List<GameObject>();
    public List<GameObject> loadList = new List<GameObject>();
    /// <summary>
    /// Seconds waited after SetStartTime before the level timer starts.
    /// </summary>
    public float startTimeDelay = 0.75f;

    private string levelName;
    [HideInInspector] public static bool listsInitialised;
    private bool initialised;

    public GameObject player;
    private InputBeh inputBeh;
    private PlayerBeh playerBeh;
    private PlayerDeathMan playerDeathMan;
    private PlayerAnimationBeh playerAnimMan;
    
    /// <summary>
    /// Per-level collectable totals loaded from saved progress in Initialise. ProcessCollectables
    /// adds this run's counts to them.
    /// </summary>
    private int numSlimesCollectedInThisLevel;
    private int numCamerasCollectedInThisLevel;
    
    private bool gamePaused;

    /// <summary>
    /// Target times in seconds, loaded in Initialise. When no saved value exists they default to
    /// 1000 and 0.
    /// </summary>
    public float starTimeSec;
    public float devTimeSec;
    private int numDeaths;

    /// <summary>
    /// Both hold Time.time values. GetLevelTime measures from levelStartTime, and a checkpoint
    /// restart with checkpointTimeReset moves levelStartTime forward.
    /// </summary>
    private float levelStartTime;
    private float lastCheckpointTime;
    private bool startTimeSet = false;
    private float levelFinishTime;
    private bool finishTimeSet = false;

    private bool playerDead;
    /// <summary>
    /// These count collectables for the current scene only. Nothing in this class resets them, so a
    /// checkpoint restart keeps them and only a scene load clears them.
    /// </summary>
    private int numCamerasCollected;
    private int numSlimesCollected;

    private Scene curScene;
    /// <summary>
    /// The position recorded by SetStartingPos. When it is set, RestartFromCheckpoint teleports the
    /// player here first.
    /// </summary>
    private Vector2 startPos;
    private bool startPosSet;

    private CheckpointBeh lastCheckpoint;
    private bool checkpointSet;
    private bool died;

    private GameObject[] persistentObjects;

    /// <summary>
    /// Indices 0, 1 and 2 hold the completion, no-death and time stars earned in this run, as set
    /// by EvaluatePerformance.
    /// </summary>
    private bool[] earntStars;
    private int numStars;

    private CheckpointBeh[] checkpoints;

    public bool Initialised { get { return initialised; } }

    public bool GamePaused { get { return gamePaused; } }

    public int NumDeaths { get { return numDeaths; } set { numDeaths = value; } }

    public bool[] EarntStars { get { return earntStars; } }

    public float StarTimeSec { get { return starTimeSec; } }

    public bool Died { get { return died; } set { died = value; } }

    public bool PlayerDead { get { return playerDead; } set { playerDead = value; } }

    public int NumStars { get { return numStars; } }
    

    void Awake()
    {
		// Skips setup when Initialise was already called directly before Awake ran.
		if (!initialised)
		{
			Initialise();
		}
    }

	/// <summary>
	/// Runs in a fixed order. The player's components are initialised before the other managers and
	/// the checkpoints, and the HUD calls below come after the HUD manager's Initialise call inside
	/// InitialiseOtherManagers. Example: build index 28 gives "Finale", 2 gives "Tutorial", and 7
	/// gives "Level 5".
	/// </summary>
	public void Initialise()
	{
		if (GM == null)
		{
			GM = this;
		}

		if (SceneManager.GetActiveScene().buildIndex == FINALE_INDEX)
		{
			levelName = "Finale";
		}
		else if (SceneManager.GetActiveScene().buildIndex == TUTORIAL_INDEX)
		{
			levelName = "Tutorial";
		}
		else
		{
			levelName = "Level " + (SceneManager.GetActiveScene().buildIndex - 2).ToString();
		}

		// Per-level counts are stored under the level name plus a suffix tag. A missing entry
		// leaves the count at 0.
		string tag = levelName + Files.slimesKilledTag;
		if (Files.Exists(Files.achievementProgress, tag))
		{
			numSlimesCollectedInThisLevel = Files.Load<int>(Files.achievementProgress, tag);
		}
		tag = levelName + Files.camerasDestTag;
		if (Files.Exists(Files.achievementProgress, tag))
		{
			numCamerasCollectedInThisLevel = Files.Load<int>(Files.achievementProgress, tag);
		}

		Time.timeScale = gameTimeScale;
		// Drops any Inspector-assigned entries, so only objects that register during this scene
		// are saved or loaded.
		ClearPersistenceLists();
		
		player = GameObject.FindGameObjectWithTag("Player");
		InitialisePlayerComponents();
		InitialiseOtherManagers();
		InitialiseCheckpoints();
		
		// Captured once here. SavePersistentObjects messages only these objects at level
		// completion, so objects tagged later are not included.
		persistentObjects = GameObject.FindGameObjectsWithTag("PersistentObj");

		earntStars = new bool[3];
		for (int i = 0; i < earntStars.Length; i++)
		{
			earntStars[i] = false;
		}

		// Time.timeScale and AudioListener.pause are global and persist across scene loads, so
		// this clears any pause left from the previous scene.
		SetPaused(false);
		AudioListener.pause = false;
		Resources.UnloadUnusedAssets();

		// Input stays off during the loading screen. In this class it is turned back on by
		// StartGame, by SetPlayerPosition's StartMarker branch, or at the end of a checkpoint
		// restart.
		InputBeh.IB.SetInputEnabled(false);
		HUDMan.HM.DisplayLoadingScreenForTime(loadingScreenTime, true, fadeOutLoadingScreen, loadingScreenFadeTime);
		HUDMan.HM.SetDisplayHud(false, false);

		if (startingPortal != null)
		{
			HUDMan.HM.SetRadialEnergyBarTransparent(true);
		}
		
		// Mutes for as long as the loading screen is shown, then restores the options volume.
		StartCoroutine(MuteSoundForTime(loadingScreenTime));
		
		// Time tags always use "Level " + (buildIndex - 2), even for the tutorial and finale, so
		// the tutorial reads "Level 0" and the finale reads "Level 26".
		string newTimeTag = "Level " + (SceneManager.GetActiveScene().buildIndex - 2).ToString();
		tag = newTimeTag;
		if (Files.Exists(Files.starTimes, tag))
		{
			starTimeSec = Files.Load<float>(Files.starTimes, tag);
		}
		else
		{
			// With no saved star time, any run of 1000 seconds or less earns the time star.
			starTimeSec = 1000;
		}

		tag = newTimeTag;
		if (Files.Exists(Files.devTimes, tag))
		{
			devTimeSec = Files.Load<float>(Files.devTimes, tag);
		}
		else
		{
			// With no saved dev time, CheckDevTime passes only for times below 0, because it needs
			// a time strictly below devTimeSec.
			devTimeSec = 0;
		}

		initialised = true;
	}
    
    void Update()
    {
        // Advances the HUD clock every frame, then checks for the Back button.
        HUDMan.HM.UpdateGameTime();

        CheckInput();
    }

    void LateUpdate()
    {
        // Feeds the player's world-space x scale to the HUD each frame, after all Update calls
        // have run.
        HUDMan.HM.UpdateRadialEnergyBarTrans(player.transform.lossyScale.x);
    }

    /// <summary>
    /// Returns true when the unlock-all flag exists in gameInfo or the full-game purchase is
    /// recorded. For the flag, only its presence is checked and its stored value is not read.
    /// </summary>
    public bool CheckFullGameUnlocked()
    {
        bool unlockAllTagExists = false;
        string unlockAllTag = Files.unlockAllLevelsUsedTag;
        if (Files.Exists(Files.gameInfo, unlockAllTag))
        {
            unlockAllTagExists = true;
        }

        if (unlockAllTagExists || SIS.DBManager.isPurchased("mindcontrol_unlockfullgame"))
        {
            return true;
        }

        return false;
    }

    void CheckInput()
    {
        // Acts only when Back is released, input is on and the HUD menu button accepts presses.
        // Pausing goes through the HUD's pause and continue handlers rather than calling SetPaused
        // directly.
        if (Input.GetButtonUp("Back") && InputBeh.IB.InputEnabled && HUDMan.HM.GetMenuButtonInteractive())
        {
            if (!GamePaused)
            {
                HUDMan.HM.PauseMenuPressed();
            }
            else
            {
                HUDMan.HM.ContinuePressed();
            }
        }
    }

    /// <summary>
    /// Called when the loading screen ends, and takes one of three paths. With a portal and no
    /// intro animation, it shows the HUD and places the player via SetPlayerPosition. With an intro
    /// animation, the portal exit is visual only and the animation plays. Otherwise the HUD is
    /// shown and the player is not moved.
    /// </summary>
    public void LoadingScreenFinished()
    {
        if (startingPortal != null && !hasIntroAnimation)
        {
            PlayerAnimationBeh.PAM.FinishedIntroAnimation();
            HUDMan.HM.SetDisplayHud(true, true);
            SetPlayerPosition();
        }
        else if (hasIntroAnimation)
        {
            if (startingPortal != null)
            {
                startingPortal.ExitPortalVisualOnly(player);
            }
            PlayerAnimationBeh.PAM.PlayIntroAnimation(introAnimationName);
        }
        else
        {
            PlayerAnimationBeh.PAM.FinishedIntroAnimation();
            HUDMan.HM.SetDisplayHud(true, true);
        }
    }

    /// <summary>
    /// Starts play after the intro: hides the listed objects, makes the energy bar opaque, hides
    /// the skip button and re-enables input.
    /// </summary>
    public void StartGame()
    {
        foreach (GameObject go in objsToDisableOnStart)
        {
            go.SetActive(false);
        }

        HUDMan.HM.SetRadialEnergyBarTransparent(false);
        HUDMan.HM.SetDisplayHud(true, false);
        HUDMan.HM.SetSkipButtonEnabled(false);
        HUDMan.HM.CheckTutorial();
        InputBeh.IB.SetInputEnabled(true);

        // start time here if you have an intro animation
        if (hasIntroAnimation)
        {
            SetStartTime();
        }
    }

    /// <summary>
    /// Each manager must be found exactly once by tag. With zero or several matches, that manager's
    /// Initialise is skipped and an error is logged, but the remaining managers are still
    /// initialised.
    /// </summary>
    void InitialiseOtherManagers()
    {
        GameObject[] hudManager = GameObject.FindGameObjectsWithTag("HudManager");
        if (hudManager != null && hudManager.Length == 1)
        {
            hudManager[0].GetComponent<HUDMan>().Initialise();
        }
        else
        {
            Debug.LogError("More or less than one HUD Manager was found. Fix this please.");
        }

        GameObject[] optionsManager = GameObject.FindGameObjectsWithTag("OptionsManager");
        if (optionsManager != null && optionsManager.Length == 1)
        {
            optionsManager[0].GetComponent<OptionsMan>().Initialise();
        }
        else
        {
            Debug.LogError("More or less than one OPTIONS Manager was found. Fix this please.");
        }

        GameObject[] audioManager = GameObject.FindGameObjectsWithTag("AudioManager");
        if (audioManager != null && audioManager.Length == 1)
        {
            audioManager[0].GetComponent<AudioMan>().Initialise();
        }
        else
        {
            Debug.LogError("More or less than one AUDIO Manager was found. Fix this please.");
        }

        GameObject[] particleMan = GameObject.FindGameObjectsWithTag("ParticleManager");
        if (particleMan != null && particleMan.Length == 1)
        {
            particleMan[0].GetComponent<ParticleMan>().Initialise();
        }
        else
        {
            Debug.LogError("More or less than one PARTICLE Manager was found. Fix this please.");
        }
    }

    /// <summary>
    /// Expects the player object to carry all four components. Each one is initialised right after
    /// it is fetched, starting with input.
    /// </summary>
    public void InitialisePlayerComponents()
    {
        inputBeh = player.GetComponent<InputBeh>();
        inputBeh.Initialise();
        playerBeh = player.GetComponent<PlayerBeh>();
        playerBeh.Initialise();
        playerDeathMan = player.GetComponent<PlayerDeathMan>();
        playerDeathMan.Initialise();
        playerAnimMan = player.GetComponent<PlayerAnimationBeh>();
        playerAnimMan.Initialise();
    }

    /// <summary>
    /// Every object tagged Checkpoint must carry a CheckpointBeh. Each one gets the current
    /// checkpointsEnabled flag and SetState(true).
    /// </summary>
    public void InitialiseCheckpoints()
    {
        GameObject[] checkpointObjs = GameObject.FindGameObjectsWithTag("Checkpoint");

        checkpoints = new CheckpointBeh[checkpointObjs.Length];
        for (int i = 0; i < checkpointObjs.Length; i++)
        {
            checkpoints[i] = checkpointObjs[i].GetComponent<CheckpointBeh>();
            checkpoints[i].SetCheckpointEnabled(checkpointsEnabled);
            checkpoints[i].SetState(true);
        }
    }

    /// <summary>
    /// Updates only the checkpoints collected by InitialiseCheckpoints.
    /// </summary>
    public void SetCheckpointsEnabled(bool newEnabled)
    {
        checkpointsEnabled = newEnabled;

        for (int i = 0; i < checkpoints.Length; i++)
        {
            checkpoints[i].SetCheckpointEnabled(checkpointsEnabled);
            checkpoints[i].SetState(true);
        }
    }

    /// <summary>
    /// Both lists ignore duplicates, so an object that registers twice still receives a single
    /// message.
    /// </summary>
    public void AddToSaveList(GameObject go)
    {
        if (!saveList.Contains(go))
        {
            saveList.Add(go);
        }
    }

    public void AddToLoadList(GameObject go)
    {
        if (!loadList.Contains(go))
        {
            loadList.Add(go);
        }
    }

    public void ClearPersistenceLists()
    {
        saveList.Clear();
        loadList.Clear();
    }

    /// <summary>
    /// DontRequireReceiver lets objects without a Save method stay in the list without raising an
    /// error.
    /// </summary>
    void SaveSceneState()
    {
        foreach (GameObject go in saveList)
        {
            go.SendMessage("Save", SendMessageOptions.DontRequireReceiver);
        }
    }

    void LoadSceneState()
    {
        foreach (GameObject go in loadList)
        {
            go.SendMessage("Load", SendMessageOptions.DontRequireReceiver);
        }
        // Particles under the particle manager are cleared after every object has restored its
        // state.
        ParticleMan.PM.DestroyChildren();
    }

    public void TogglePaused()
    {
        SetPaused(!gamePaused);
    }

    /// <summary>
    /// Pausing stops scaled time and all audio. Unpausing returns to gameTimeScale, not to 1.
    /// </summary>
    public void SetPaused(bool newPaused)
    {
        gamePaused = newPaused;

        if (gamePaused)
        {
            Time.timeScale = 0;
            AudioListener.pause = true;
        }
        else
        {
            Time.timeScale = gameTimeScale;
            AudioListener.pause = false;
        }
    }

    public void SetStartingPos()
    {
        startPosSet = true;
        startPos = player.transform.position;
    }

    /// <summary>
    /// Chooses the spawn point in priority order: the last checkpoint, then the starting portal,
    /// then the object tagged StartMarker. Only the StartMarker branch enables input here.
    /// </summary>
    void SetPlayerPosition()
    {
        if (checkpointSet)
        {            
            lastCheckpoint.ReturnToCheckpoint(player);
        }
        else if (startingPortal != null)
        {                        
            startingPortal.ExitPortal(player);
        }
        else
        {
            player.transform.position = GameObject.FindGameObjectWithTag("StartMarker").transform.position;
            InputBeh.IB.SetInputEnabled(true);
        }
    }

    /// <summary>
    /// Records the checkpoint and its Time.time, then sends Save to saveList so a later restart can
    /// send Load.
    /// </summary>
    public void SetCheckpoint(CheckpointBeh checkpoint)
    {
        checkpointSet = true;
        lastCheckpoint = checkpoint;
        lastCheckpointTime = Time.time;

        SaveSceneState();
    }

    public void ReloadLevel()
    {
        // Reloading by name starts the scene fresh, so the per-level fields of this component
        // begin again from Initialise.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Without a checkpoint, the whole scene reloads behind the loading screen. With one, the
    /// coroutine respawns the player in place.
    /// </summary>
    public void RestartFromCheckpoint()
    {
        SIS.IAPManager.GetInstance().CheckShowDeathAd();
        if (startPosSet)
        {
            player.transform.position = startPos;
        }

        if (checkpointSet)
        {
            StartCoroutine(RestartFromCheckpointCo());
        }
        else
        {
            HUDMan.HM.SetLoadingScreenActive(true);
            ReloadLevel();
        }
    }

    /// <summary>
    /// Resets the player before moving them: it takes them out of any tractor beam, unparents them
    /// so they stop following a parent, stops their motion and refills their energy. Audio is
    /// silenced and the loading screen is shown while SetPlayerPosition and LoadSceneState run.
    /// After loadingScreenTime, input, HUD and audio are restored.
    /// </summary>
    IEnumerator RestartFromCheckpointCo()
    {
        // de-parent from tractor beam, etc
        if (PlayerBeh.PB.InTractorBeam)
        {
            PlayerBeh.PB.CurBeam.GetComponent<TractorBeamBeh>().RemovePlayerFromBeam(PlayerBeh.PB.gameObject);
        }

        // turn off blood animation, stop being dead
        PlayerBeh.PB.Dead = false;
        PlayerBeh.PB.IsRespawning = true;
        HUDMan.HM.SetRadialEnergyBarTransparent(false);
        PlayerBeh.PB.SetCollisionEnabled(true);
        playerDead = false;

        player.transform.SetParent(null);
        PlayerBeh.PB.StopPlayer();
        PlayerBeh.PB.ResetSlimeBlood();
        PlayerBeh.PB.SetEnergy(PlayerBeh.PB.maxEnergy);
        HUDMan.HM.SetLoadingScreenActive(true);
        HUDMan.HM.SetDisplayHud(false, false);

        InputBeh.IB.SetInputEnabled(false);

        AudioListener.volume = 0.0f;
        SetPlayerPosition();
        PlayerBeh.PB.ResetGravity();
        LoadSceneState();

        // WaitForSeconds uses scaled time, so at gameTimeScale 1.2 a 0.5 second wait ends after
        // about 0.42 real seconds.
        yield return new WaitForSeconds(loadingScreenTime);

        HUDMan.HM.PauseButtonLocked = false;
        PlayerBeh.PB.IsRespawning = false;
        HUDMan.HM.SetLoadingScreenActive(false);
        HUDMan.HM.SetDisplayHud(true, false);
        InputBeh.IB.SetInputEnabled(true);

        // Moves the start forward by the time spent since the checkpoint, so that stretch is not
        // counted. Example: with start 10, checkpoint at 40 and respawn done at 55, the start
        // becomes 25, and the timer then reads 55 - 25 = 30, the time up to the checkpoint.
        if (checkpointTimeReset)
        {
            levelStartTime += Time.time - lastCheckpointTime;
            lastCheckpointTime = Time.time;
        }

        // The respawn event is sent only when Died was set, and the flag is cleared first.
        if (died)
        {
            died = false;
            TBEventController.TBEC.PlayerRespawn();
        }

        AudioListener.volume = OptionsMan.OM.masterVol;
        AudioMan.AM.RestartThemeTrack();
    }

    /// <summary>
    /// Applies the same timer adjustment as RestartFromCheckpointCo, but after a delay.
    /// </summary>
    IEnumerator ResetCheckpointTimeAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        levelStartTime += Time.time - lastCheckpointTime;
        lastCheckpointTime = Time.time;
    }

    IEnumerator DeathTBMessageAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        TBEventController.TBEC.PlayerRespawn();
    }

    IEnumerator MuteSoundForTime(float time)
    {
        AudioListener.volume = 0.0f;
        yield return new WaitForSeconds(time);
        AudioListener.volume = OptionsMan.OM.masterVol;
    }

    /// <summary>
    /// Pauses audio and sends LevelComplete to the persistent objects, then branches. The finale
    /// saves only its completion flag and collectables. Other levels save flags, evaluate stars,
    /// play audio and open the tutorial or level complete screen. Dev time, leaderboard and
    /// analytics reporting follow for every level.
    /// </summary>
    public void LevelComplete()
    {
        AudioListener.pause = true;
        SavePersistentObjects();

        string completedLevelName;
        string nextTag;
        // Check if finale has been completed
        if (SceneManager.GetActiveScene().buildIndex == FINALE_INDEX)
        {
            completedLevelName = "Finale";
            nextTag = Files.finaleCompleteTag;
            Files.Save(true, Files.gameInfo, nextTag);

            ProcessCollectables();
        }
        else
        {
            string tag = string.Empty;

            // buildIndex - 1 is one more than this level's number under Initialise's naming. So
            // build index 5 ("Level 3") saves the lock flag of "Level 4" as false.
            completedLevelName = "Level " + (SceneManager.GetActiveScene().buildIndex - 1);

            // Build index 27 is the level just before the finale, and it also saves its own
            // completion flag.
            if (SceneManager.GetActiveScene().buildIndex == FINALE_INDEX - 1)
            {
                tag = Files.level25CompleteTag;
                Files.Save(true, Files.gameInfo, tag);
            }

            tag = completedLevelName + Files.lockedTag;
            Files.Save(false, Files.levelDetails, tag);

            EvaluatePerformance();

            AudioMan.AM.PlayLevelCompleteAudio();
            
            // Resets the name to this level's own number for the complete screens and analytics.
            completedLevelName = "Level " + (SceneManager.GetActiveScene().buildIndex - 2);

            // Check if Tutorial has been completed
            if (SceneManager.GetActiveScene().buildIndex == TUTORIAL_INDEX)
            {
                tag = Files.tutorialCompleteTag;
                Files.Save(true, Files.gameInfo, tag);
                completedLevelName = "Tutorial";
                HUDMan.HM.SetTutorialCompleteActive(true);
                HUDMan.HM.SetTutorialCompleteAttributes();
            }
            else
            {               
                HUDMan.HM.SetLevelCompleteActive(true);
                HUDMan.HM.SetLevelCompleteAttributes();
            }
        }

        // for specific dev time achievement stuff, dev has to have timed their own level so this works...
        if (CheckDevTime(GetLevelTime()))
        {
            SocialMan.ProgressAchievement(SocialMan.QUICK_WITTED_INDEX, 100);
        }

        // Here the tutorial gives 0 and the finale gives 26. Only build indices 3 to 27 post to
        // the leaderboard.
        int level = SceneManager.GetActiveScene().buildIndex - 2;
        float newTime = GetLevelTime();

        if (SceneManager.GetActiveScene().buildIndex > TUTORIAL_INDEX)
        {
            // Dont post tutorial completion times to social, or finale
            if (SceneManager.GetActiveScene().buildIndex < FINALE_INDEX)
            {
                SocialMan.PostToLeaderboard(level, newTime);
            }
        }


        // Passes whether the time star was earned in this run. For the finale EvaluatePerformance
        // is skipped, so that value stays false.
        AnalyticsMan.LevelComplete(level, completedLevelName, newTime, numDeaths, earntStars[2], GM.CheckDevTime(newTime));
    }

    /// <summary>
    /// Uses the array captured in Initialise. Objects without a LevelComplete method are skipped
    /// silently.
    /// </summary>
    void SavePersistentObjects()
    {
        foreach (GameObject go in persistentObjects)
        {
            go.SendMessage("LevelComplete", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Builds a new array from saved flags, separate from the earntStars field, so it reflects
    /// stars from any earlier run of this level. Missing or false flags leave their entry false.
    /// </summary>
    public bool[] GetCurrentEarntStars()
    {
        bool[] earntStars = new bool[3];
        for (int i = 0; i < earntStars.Length; i++)
        {
            earntStars[i] = false;
        }

        string tag;
        string name = "Level " + (SceneManager.GetActiveScene().buildIndex - 2).ToString();
        tag = name + Files.completeStarTag;
        if (Files.Exists(Files.levelDetails, tag))
        {
            if (Files.Load<bool>(Files.levelDetails, tag))
            {
                earntStars[0] = true;
            }
        }

        tag = name + Files.deathStarTag;
        if (Files.Exists(Files.levelDetails, tag))
        {
            if (Files.Load<bool>(Files.levelDetails, tag))
            {
                earntStars[1] = true;
            }
        }

        tag = name + Files.timeStarTag;
        if (Files.Exists(Files.levelDetails, tag))
        {
            if (Files.Load<bool>(Files.levelDetails, tag))
            {
                earntStars[2] = true;
            }
        }

        return earntStars;
    }

    /// <summary>
    /// Counts each star only the first time its saved flag becomes true, so replaying a level never
    /// raises numStars twice for the same star. The running total lives under numEarntStarsTag and
    /// is written by SaveNumStars.
    /// </summary>
    public void EvaluatePerformance()
    {
        double perc = 0;

        string tag = Files.numEarntStarsTag;
        if (Files.Exists(Files.gameInfo, tag))
        {
            numStars = Files.Load<int>(Files.gameInfo, tag);
        }
        else
        {
            numStars = 0;
        }

        // The tutorial has a single star, stored under tutorialCompleteTag in levelDetails.
        if (SceneManager.GetActiveScene().buildIndex == TUTORIAL_INDEX)
        {
            tag = Files.tutorialCompleteTag;

            SocialMan.ProgressAchievement(SocialMan.ONE_SMALL_STEP_INDEX, 100);

            // gain first star if it hasn't been gained already
            if (Files.Exists(Files.levelDetails, tag))
            {
                bool earnt = Files.Load<bool>(Files.levelDetails, tag);
                if (!earnt)
                {
                    numStars++;
                    Files.Save(true, Files.levelDetails, tag);
                }
                else
                {
                    HUDMan.HM.SetTutorialStarPrevEarned();
                }
            }
            else
            {
                Files.Save(true, Files.levelDetails, tag);
                numStars++;
            }
            // Only give stars once, then dont change it

            SaveNumStars();
            // Example: 38 stars gives 38 / 76 * 100 = 50 percent for this achievement and 38 / 50
            // * 100 = 76 percent for the next one.
            perc = numStars / 76.0 * 100;
            SocialMan.ProgressAchievement(SocialMan.OVERACHIEVER_INDEX, perc);
            perc = numStars / 50.0 * 100;
            SocialMan.ProgressAchievement(SocialMan.TEACHERS_PET_INDEX, perc);

            ProcessCollectables();
        }
        else
        {
            // Tell the hud manager that the stars are prev earnt already, should be done before they are overwritten
            HUDMan.HM.SetLevelCompleteStarsPrevEarned();

            string levelTag = "Level " + (SceneManager.GetActiveScene().buildIndex - 2).ToString();
            // The completion star flag is saved as true on every completion, whether or not the
            // star is new.
            tag = levelTag + Files.completeStarTag;
            // gain first star if it hasn't been gained already
            if (Files.Exists(Files.levelDetails, tag))
            {
                bool earnt = Files.Load<bool>(Files.levelDetails, tag);
                if (!earnt)
                {
                    numStars++;
                }
            }
            else
            {
                numStars++;
            }
            Files.Save(true, Files.levelDetails, tag);
            earntStars[0] = true;

            // get the achievement progress for Hard head, impenetrable
            int hardHeadNumEarnt = 0;
            // Counts levels whose no-death star has been earned. It only rises when a star is
            // newly earned.
            tag = Files.deathStarsEarntTag;
            if (Files.Exists(Files.achievementProgress, tag))
            {
                hardHeadNumEarnt = Files.Load<int>(Files.achievementProgress, tag);
            }

            // gain second star if player has taken no damage
            if (numDeaths == 0)
            {
                tag = levelTag + Files.deathStarTag;
                if (Files.Exists(Files.levelDetails, tag))
                {
                    bool earnt = Files.Load<bool>(Files.levelDetails, tag);
                    if (!earnt)
                    {
                        numStars++;
                        hardHeadNumEarnt++;
                    }
                }
                else
                {
                    numStars++;
                    hardHeadNumEarnt++;
                }
                Files.Save(true, Files.levelDetails, tag);
                Files.Save(hardHeadNumEarnt, Files.achievementProgress, Files.deathStarsEarntTag);

                // Example: with 5 no-death stars, progress is 5 / 10 * 100 = 50 for this
                // achievement and 5 / 25 * 100 = 20 for the next.
                perc = hardHeadNumEarnt / 10.0 * 100.0;
                Debug.Log("hard head Progress " + perc);
                SocialMan.ProgressAchievement(SocialMan.HARD_HEAD_INDEX, perc);

                perc = hardHeadNumEarnt / 25.0 * 100.0;
                Debug.Log("Impenetrable Progress " + perc);
                SocialMan.ProgressAchievement(SocialMan.IMPENETRABLE_INDEX, perc);

                earntStars[1] = true;
            }

            // get the achievement progress for Speed geek, speed hack
            int speedStarsNumEarnt = 0;
            tag = Files.timeStarsEarntTag;
            if (Files.Exists(Files.achievementProgress, tag))
            {
                speedStarsNumEarnt = Files.Load<int>(Files.achievementProgress, tag);
            }

            // gain third star if player had beaten default star time
            if (GetLevelTime() <= starTimeSec)
            {
                // The time star test is inclusive, so a run of exactly starTimeSec earns it. This
                // achievement is progressed on every qualifying run, whether or not the star is
                // new.
                SocialMan.ProgressAchievement(SocialMan.FASHIONABLY_EARLY_INDEX, 100);

                tag = levelTag + Files.timeStarTag;
                if (Files.Exists(Files.levelDetails, tag))
                {
                    bool earnt = Files.Load<bool>(Files.levelDetails, tag);
                    if (!earnt)
                    {
                        numStars++;
                        speedStarsNumEarnt++;
                    }
                }
                else
                {
                    numStars++;
                    speedStarsNumEarnt++;
                }
                Files.Save(true, Files.levelDetails, tag);
                Files.Save(speedStarsNumEarnt, Files.achievementProgress, Files.timeStarsEarntTag);

                perc = speedStarsNumEarnt / 10.0 * 100.0;
                Debug.Log("Speed Geek Progress " + perc);
                SocialMan.ProgressAchievement(SocialMan.SPEED_GEEK_INDEX, perc);

                perc = speedStarsNumEarnt / 25.0 * 100.0;
                Debug.Log("Speed Hack Progress " + perc);
                SocialMan.ProgressAchievement(SocialMan.SPEED_HACKS_INDEX, perc);

                earntStars[2] = true;
            }

            // get progress for cerebral stud and mastermind
            int devTimesBeatenNum = 0;
            tag = Files.devTimesBeatenTag;
            if (Files.Exists(Files.achievementProgress, tag))
            {
                devTimesBeatenNum = Files.Load<int>(Files.achievementProgress, tag);
            }

            // The dev time must be beaten strictly, as tested in CheckDevTime.
            if (CheckDevTime(GetLevelTime()))
            {
                tag = levelTag + Files.devTimeBeatenTag;
                if (Files.Exists(Files.levelDetails, tag))
                {
                    bool needToIncrement = !Files.Load<bool>(Files.levelDetails, tag);
                    if (needToIncrement)
                    {
                        devTimesBeatenNum++;
                    }
                }
                else
                {
                    devTimesBeatenNum++;
                }
                Files.Save(true, Files.levelDetails, tag);
                Files.Save(devTimesBeatenNum, Files.achievementProgress, Files.devTimesBeatenTag);
                perc = devTimesBeatenNum / 10.0 * 100.0;
                Debug.Log("Cerebral Stud Progress " + perc);
                SocialMan.ProgressAchievement(SocialMan.CEREBRAL_STUD_INDEX, perc);

                perc = devTimesBeatenNum / 25.0 * 100.0;
                Debug.Log("Mastermind Progress " + perc);
                SocialMan.ProgressAchievement(SocialMan.MASTERMIND_INDEX, perc);
            }

            // increment this for all achievements that depend on stars
            perc = (double)numStars / 50 * 100.0;
            Debug.Log("Teachers Pet Progress " + perc);
            SocialMan.ProgressAchievement(SocialMan.TEACHERS_PET_INDEX, perc);

            perc = (double)numStars / 76 * 100.0;
            Debug.Log("Overachiever Progress " + perc);
            SocialMan.ProgressAchievement(SocialMan.OVERACHIEVER_INDEX, perc);

            // Saves the total after all star checks, so later levels read the updated count.
            SaveNumStars();

            ProcessCollectables();
        }
    }

    /// <summary>
    /// Adds this run's slime and camera counts to both the game-wide totals and this level's
    /// totals, then reports progress. For example, 21 slimes give 21 / 105 * 100 = 20 percent.
    /// Called once per completion, from EvaluatePerformance or, for the finale, from LevelComplete.
    /// </summary>
    void ProcessCollectables()
    {
        int numSlimes = 0;
        string tag = Files.slimesKilledTag;
        if (Files.Exists(Files.achievementProgress, tag))
        {
            numSlimes = Files.Load<int>(Files.achievementProgress, tag);
        }
        numSlimes += numSlimesCollected;
        Files.Save(numSlimes, Files.achievementProgress, tag);

        tag = levelName + Files.slimesKilledTag;
        numSlimesCollectedInThisLevel += numSlimesCollected;
        Files.Save(numSlimesCollectedInThisLevel, Files.achievementProgress, tag);

        double perc = (numSlimes / 105.0) * 100.0;
        Debug.Log("Xenocide Progress " + perc);
        SocialMan.ProgressAchievement(SocialMan.XENOCIDE_INDEX, perc);

        int numCameras = 0;
        tag = Files.camerasDestTag;
        if (Files.Exists(Files.achievementProgress, tag))
        {
            numCameras = Files.Load<int>(Files.achievementProgress, tag);
        }
        numCameras += numCamerasCollected;
        Files.Save(numCameras, Files.achievementProgress, tag);

        tag = levelName + Files.camerasDestTag;
        numCamerasCollectedInThisLevel += numCamerasCollected;
        Files.Save(numCamerasCollectedInThisLevel, Files.achievementProgress, tag);

        perc = (numCameras / 80.0) * 100.0;
        Debug.Log("Off the grid Progress " + perc);
        SocialMan.ProgressAchievement(SocialMan.OFF_THE_GRID_INDEX, perc);
    }

    void SaveNumStars()
    {
        string tag = Files.numEarntStarsTag;
        Files.Save(numStars, Files.gameInfo, tag);
    }

    /// <summary>
    /// Called once per collected camera. The counts are folded into saved totals only in
    /// ProcessCollectables.
    /// </summary>
    public void AddCameraCollected()
    {
        numCamerasCollected++;
    }

    public void AddSlimeCollected()
    {
        numSlimesCollected++;
    }

    /// <summary>
    /// The timer starts startTimeDelay seconds later, and until then GetLevelTime returns 0.
    /// </summary>
    public void SetStartTime()
    {
        StartCoroutine(SetStartTimeCoroutine());
    }

    IEnumerator SetStartTimeCoroutine()
    {
        yield return new WaitForSeconds(startTimeDelay);

        levelStartTime = Time.time;
        startTimeSet = true;
    }

    /// <summary>
    /// Freezes the time that GetLevelTime reports. The argument is compared against levelStartTime,
    /// so it must be a Time.time value.
    /// </summary>
    public void SetFinishTime(float time)
    {
        levelFinishTime = time;
        finishTimeSet = true;
    }

    /// <summary>
    /// Divides by gameTimeScale because Time.time runs faster than real time at scales above 1. For
    /// example, 12 seconds of Time.time at scale 1.2 report as 10.
    /// </summary>
    public float GetLevelTime()
    {
        if (startTimeSet == false)
        {
            return 0;
        }
        else
        {
            if (finishTimeSet == false)
            {
                return (Time.time - levelStartTime) * (1.0f / gameTimeScale);
            }
            else
            {
                return (levelFinishTime - levelStartTime) * (1.0f / gameTimeScale);
            }
        }
    }

    /// <summary>
    /// Lower times are better. Saves and returns true when no best time exists or the new time is
    /// strictly lower. A tie returns false and keeps the old time.
    /// </summary>
    public bool CheckBestTime(float time)
    {
        string tag;
        string name = "Level " + (SceneManager.GetActiveScene().buildIndex - 2).ToString();
        tag = name + Files.bestTimeTag;
        if (Files.Exists(Files.levelDetails, tag))
        {
            float bestTime = Files.Load<float>(Files.levelDetails, tag);
            if (time < bestTime)
            {
                Files.Save(time, Files.levelDetails, tag);
                return true;
            }
            else
            {
                return false;
            }
        }
        else 
        {
            Files.Save(time, Files.levelDetails, tag);
            return true;
        }
    }

    public bool CheckDevTime(float time)
    {
        if (time < devTimeSec)
        {
            return true;
        }
        else 
        {
            return false;
        }
    }

    /// <summary>
    /// Moves to the next build index, or to the main menu from the last scene. For example, with 30
    /// scenes, index 29 goes to mainMenuLevelIndex.
    /// </summary>
    public void LoadNextLevel()
    {
        SIS.IAPManager.GetInstance().CheckShowInterstitialAd();
        int nextLevel = 0;
        if (SceneManager.GetActiveScene().buildIndex < SceneManager.sceneCountInBuildSettings - 1)
        {
            nextLevel = SceneManager.GetActiveScene().buildIndex + 1;
        }
        else
        {
            nextLevel = mainMenuLevelIndex;
        }
        HUDMan.HM.SetLoadingScreenActive(true);
        SceneManager.LoadScene(nextLevel);
    }

    /// <summary>
    /// Uses the same test as LoadNextLevel, so it is false only for the last scene in build
    /// settings.
    /// </summary>
    public bool NextLevelAvailable()
    {
        if (SceneManager.GetActiveScene().buildIndex < SceneManager.sceneCountInBuildSettings - 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void ReturnToMainMenu()
    {
        // Sets the scale to 1 rather than gameTimeScale before leaving, which also undoes any time
        // pause.
        Time.timeScale = 1;
        SIS.IAPManager.GetInstance().CheckShowInterstitialAd();
        SceneManager.LoadScene(mainMenuLevelIndex);
    }

    public void SetPlayerInputEnabled(bool newState)
    {
        InputBeh.IB.SetInputEnabled(newState);
    }

    public void DisablePlayerInputForTime(float time)
    {
        InputBeh.IB.DisableInputForTime(time);
    }

    /// <summary>
    /// Shows the loading screen for the whole delay, which is measured in scaled seconds.
    /// </summary>
    IEnumerator LoadLevelAfterTime(int levelIndex, float delay)
    {
        HUDMan.HM.SetLoadingScreenActive(true);
        yield return new WaitForSeconds(delay);
        SceneManager.LoadScene(levelIndex);
    }

    /// <summary>
    /// Does nothing for levels without an intro animation.
    /// </summary>
    public void SkipIntroAnimation()
    {
        if (hasIntroAnimation)
        {
            PlayerAnimationBeh.PAM.SkipIntroAnimation();
        }
    }
}
