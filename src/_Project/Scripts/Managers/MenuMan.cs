using UnityEngine;
using UnityEngine.SceneManagement;
using SIS;

/// <summary>
/// Main menu singleton. On first Awake it initialises the other managers, writes dev and star times
/// to storage and builds one level panel for each playable scene.
/// </summary>
public class MenuMan : MonoBehaviour {

    /// <summary>
    /// Build indices: the tutorial is at 2 and the finale at 28. Every index between them maps to
    /// "Level (index - 2)", so build index 3 is "Level 1".
    /// </summary>
    private const int FINALE_INDEX = 28;
    private const int TUTORIAL_INDEX = 2;
    public static MenuMan MM;

    public float[] devTimes;
    public float[] starTimes;

    //Options
    public bool displayBetaDisclaimer = true;
    /// <summary>
    /// Guards Initialise so saved state is read and numPossibleStars is counted only once per
    /// instance.
    /// </summary>
    private bool initialised = false;
    private bool[] levelLocked;

    private int numEarntStars = 0;
    private int numPossibleStars = 0;

    private int freeLevelThresholdNumber = 0;

    public int NumEarntStars
    {
        get{ return numEarntStars; }
        set{ numEarntStars = value; }
    }

    public int NumPossibleStars
    {
        get{ return numPossibleStars; }
    }

    public int FreeLevelThresholdNumber
    {
        get { return freeLevelThresholdNumber; }
    }


    void Awake()
    {
        if(!initialised)
        {
            Initialise();
        }
    }

    // Use this for initialization
    void Initialise()
    {
        if (!initialised)
        {
            //Initialise Singleton Manager
            if (MM == null)
            {
                MM = this;
            }
            else
            {
                Destroy(gameObject);
            }

            Debug.ClearDeveloperConsole();

            // You can customize the freemium parameters here
            // The amount of levels you ask the player to unlock before providing a free unlock 
            freeLevelThresholdNumber = 3;

            //Initialise Other Managers
            InitialiseOtherManagers();

            //For release builds:
            MenuHUDMan.MHM.SetBetaDisclaimerActive(false);
            // A stored true shows the disclaimer. The flag is then written back as false, so a
            // true value is seen on one start only.
            string key = Files.gameStartedTag;
            if (displayBetaDisclaimer && Files.Exists(Files.gameInfo, key) &&  Files.Load<bool>(Files.gameInfo, key))
            {
                MenuHUDMan.MHM.SetBetaDisclaimerActive(true);
            }
            Files.Save<bool>(false, Files.gameInfo, key);

            key = Files.numEarntStarsTag;
            if (Files.Exists(Files.gameInfo, key))
            {
                numEarntStars = Files.Load<int>(Files.gameInfo, key);
            }

            //initialise the static and dynamic dev and star times arrays
            for (int i = 1; i < devTimes.Length; i++)
            {
                string levelName = "Level " + i;
                key = levelName;

                Files.Save<float>(devTimes[i], Files.devTimes, key);

                float starTime = Utilities.CalculateStarTime(i, devTimes[i]);
                // Example: a computed star time of 47.6 is stored as 48.
                starTime = Mathf.Round(starTime); //round to the seccond so the player doesn't get confused by an uneven number when the unity timer specifically displays only the second
                Files.Save<float>(starTime, Files.starTimes, key);

                // starTimes may be shorter than devTimes; any extra star times are only saved to
                // storage.
                if (starTimes.Length > i)
                    starTimes[i] = starTime;
            }

            //Add but don't Instantiate each level's detail panel
            if (MenuHUDMan.MHM != null)
            {

                // Build indices below 2 are not levels. The panel index is i - 2, so the tutorial
                // is panel 0.
                for (int i = 2/*tutorial*/; i < SceneManager.sceneCountInBuildSettings; i++)
                {

                    //get the name of the level
                    string levelName;
                    if (i == TUTORIAL_INDEX)
                        levelName = "Tutorial";
                    else if (i == FINALE_INDEX)
                        levelName = "Finale";
                    else
                        levelName = "Level " + (i - 2);

                    bool isLevelLocked = true;
                    bool fullGameUnlocked = false;

                    //verify whether the full game is unlocked so we don't bother getting the level locked state
                    key = Files.unlockAllLevelsUsedTag;
                    // Only the key's existence counts; its stored value is never read.
                    if (Files.Exists(Files.gameInfo, key))
                        fullGameUnlocked = true;

                    //unlock the tutorial level permanently (after reading whether or not the game is unlocked)
                    if (i == TUTORIAL_INDEX)
                    {

                        isLevelLocked = false;

                    }
                    else if (i == FINALE_INDEX)
                    {
                        // The finale unlocks once the level 25 completion key exists, whatever its
                        // value, or when the full game is unlocked.
                        key = Files.level25CompleteTag;
                        if (Files.Exists(Files.gameInfo, key))
                            isLevelLocked = false;

                        //unlock the finale if the full game has been unlocked
                        if (fullGameUnlocked)
                            isLevelLocked = false;
                    }
                    else
                    {

                        //locked state
                        key = levelName + Files.lockedTag;
                        // With no saved locked flag the level stays locked.
                        if (Files.Exists(Files.levelDetails, key))
                            isLevelLocked = Files.Load<bool>(Files.levelDetails, key);
                        if (fullGameUnlocked)
                            isLevelLocked = false;

                        //Check to see if the player has at least X number of stars. If so, unlock the next batch of levels
                        if (i != FINALE_INDEX && i != TUTORIAL_INDEX && (!isLevelLocked && !fullGameUnlocked && numEarntStars < Utilities.CalculateRequiredStars(i)) )
                        {
                            // A level that is unlocked, but not by the full-game unlock, is locked
                            // again while earnt stars are below the requirement for its build
                            // index.
                            isLevelLocked = true;
                        }
                    }

                    //completion time
                    float bestTime = 0;
                    key = levelName + Files.bestTimeTag;
                    if (Files.Exists(Files.levelDetails, key))
                        bestTime = Files.Load<float>(Files.levelDetails, key);


                    //stars earnt
                    bool[] starsCollected = new bool[3];

                    // Star slots are 0 completion, 1 death and 2 time. A missing key means the
                    // star was not collected.
                    key = levelName + Files.completeStarTag;
                    if (Files.Exists(Files.levelDetails, key))
                    {
                        starsCollected[0] = Files.Load<bool>(Files.levelDetails, key);
                    }
                    else
                    {
                        starsCollected[0] = false;
                    }

                    key = levelName + Files.deathStarTag;
                    if (Files.Exists(Files.levelDetails, key))
                    {
                        starsCollected[1] = Files.Load<bool>(Files.levelDetails, key);
                    }
                    else
                    {
                        starsCollected[1] = false;
                    }

                    key = levelName + Files.timeStarTag;
                    if (Files.Exists(Files.levelDetails, key))
                    {
                        starsCollected[2] = Files.Load<bool>(Files.levelDetails, key);
                    }
                    else
                    {
                        starsCollected[2] = false;
                    }

                    bool tutorial = false;
                    bool finale = false;
                    if (i == TUTORIAL_INDEX)
                        tutorial = true;
                    else if (i == FINALE_INDEX)
                        finale = true;

                    // Possible stars count unlocked levels only: 1 for the tutorial, 3 for each
                    // level and 0 for the finale. Example: the tutorial plus four unlocked levels
                    // gives 13.
                    if (!isLevelLocked)
                    {
                        if (i == TUTORIAL_INDEX)
                            numPossibleStars++;
                        else if (i != FINALE_INDEX)
                            numPossibleStars += 3;
                    }

                    // The panel receives i - 2 as its index. The purchase check is repeated for
                    // every panel.
                    MenuHUDMan.MHM.AddNewLevelPanel(i - 2, levelName, isLevelLocked, bestTime, starsCollected, tutorial, finale, DBManager.isPurchased("mindcontrol_unlockfullgame"));
                }
            }
            else
            {
                Debug.LogError("Main Menu Hud Manager could not be found");
            }

            //Update the Earnt Stars HUD
            MenuHUDMan.MHM.UpdateEarntStars();

            //Check to see if we need to display a pop-up to ask the player to rate the game on the app store
            MenuHUDMan.MHM.CheckDisplayRateGamePrompt();

            // Set last, so a call after this point does nothing.
            initialised = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        CheckInput();
    }

    //Check whether the full game is unlocked (including checking whether a purchase has been made)
    public bool CheckFullGameUnlocked()
    {
        //variable which is true if the game is unlocked
        bool fullGameUnlocked = false;
        //check if the temporary unlock all levels file exists
        string key = Files.unlockAllLevelsUsedTag;
        // The key's existence alone counts as unlocked, as in Initialise.
        if (Files.Exists(Files.gameInfo, key))
            fullGameUnlocked = true;

        if (fullGameUnlocked || DBManager.isPurchased("mindcontrol_unlockfullgame"))
            return true;

        return false;
    }


    void CheckInput()
    {
        // GetButtonUp is true only on the frame the button is released, so the main menu opens
        // once per press.
        if(Input.GetButtonUp("Back"))
        {
            MenuHUDMan.MHM.DisplayMainMenu();
        }
    }

    void InitialiseOtherManagers()
    {
        //Initialise HUD Manager
        GameObject[] searchManagers;
        searchManagers = GameObject.FindGameObjectsWithTag("MainMenuHudManager");
        // Exactly one tagged object is required. With none or several, that manager is not
        // initialised here and an error is logged.
        if (searchManagers != null && searchManagers.Length == 1)
        {
            searchManagers[0].GetComponent<MenuHUDMan>().Initialise();
        }
        else
        {
            Debug.LogError("More or less than one HUD Manager was found. Fix this please.");
        }
        //Initialise Options Manager
        searchManagers = GameObject.FindGameObjectsWithTag("OptionsManager");
        if (searchManagers != null && searchManagers.Length == 1)
        {
            searchManagers[0].GetComponent<OptionsMan>().Initialise();
        }
        else
        {
            Debug.LogError("More or less than one OPTIONS Manager was found. Fix this please.");
        }

        //Initialise Audio Manager
        searchManagers = GameObject.FindGameObjectsWithTag("AudioManager");
        if (searchManagers != null && searchManagers.Length == 1)
        {
            searchManagers[0].GetComponent<AudioMan>().Initialise();
        }
        else
        {
            Debug.LogError("More or less than one AUDIO Manager was found. Fix this please.");
        }

        //Initialise Particle Manager
        searchManagers = GameObject.FindGameObjectsWithTag("ParticleManager");
        if (searchManagers != null && searchManagers.Length == 1)
        {
            searchManagers[0].GetComponent<ParticleMan>().Initialise();
        }
        else
        {
            Debug.LogError("More or less than one PARTICLE Manager was found. Fix this please.");
        }
    }

     // Secure IAP data is IAP data that we use to verify whether the user has purchased something or not.
     //Deleting this data will wipe out any purchase restorations data - meaning once you delete
     //the data there isn't a way to restore past IAPs, but a regular purchase will still work fine.
    public void ClearSecureIAPData()
    {
        string tag = Files.secureInfo;
        Files.Delete(tag);

        //Reload Level
        if (Application.isPlaying)
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void ClearPlayerProgress()
    {
        string tag = Files.levelDetails;
        Files.Delete(tag);

        tag = Files.gameInfo;
        Files.Delete(tag);

        tag = Files.achievementProgress;
        Files.Delete(tag);

        // This also wipes secure IAP data, so past purchases can no longer be restored afterwards.
        ClearSecureIAPData();

        //Reload Level
        if (Application.isPlaying)
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    // Restore player options back to the default values. Note: This does not delete player IAP data or
    // which levels they have unlocked etc.
    public void DefaultOptions()
    {
        // Removes every PlayerPrefs key, not only those OptionsMan reads.
        PlayerPrefs.DeleteAll();
        //Reload Level
        if (Application.isPlaying)
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    // Delete the saved persistent object data.
    public void ClearUserData()
    {
        string tag = Files.persistentObjs;
        Files.Delete(tag);

        //Reload Level
        if (Application.isPlaying)
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    //Temporary Levels Unlock - Does not remove IAP; remember to reset IAP settings if testing those - see the script above
    public void UnlockAllLevels()
    {
        string key;
        // Keys for build index 2 and FINALE_INDEX come out as "Level 0" and "Level 26", which
        // Initialise never reads. The tutorial is always unlocked and the finale follows the flag
        // saved below.
        for (int i = 2/*tutorial*/; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string levelName = "Level " + (i - 2);
            key = levelName + Files.lockedTag;
            Files.Save<bool>(false, Files.levelDetails, key);
        }

        //fill in a note saying the player has unlocked all the levels without paying
        key = Files.unlockAllLevelsUsedTag;
        // Initialise and CheckFullGameUnlocked test only that this key exists.
        Files.Save<bool>(true, Files.gameInfo, key);

        //Reload Level
        if (Application.isPlaying)
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    //The public functions return a string of the formatted dev time for display

    public string getDevTime(int index)
    {
        // An index past the end of the array or a zero time both give "00:00.00".
        if (devTimes.Length > index)
            if (devTimes[index] == 0)
                return "00:00.00";
            else
                return Utilities.FormatTime(devTimes[index]);
        return "00:00.00";
    }

}
