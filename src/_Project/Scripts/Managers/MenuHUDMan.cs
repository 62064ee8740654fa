/*
 * Runs the main menu's interface: the main menu, level select and loading screens, the options
 * controls and the pop-ups. Initialise does its work once, from Awake or from an earlier outside
 * call. It claims MHM if that is free, writes the non-empty level names to the level details file
 * and puts the screens back to the main menu. AddNewLevelPanel fills one tile already placed in
 * the scene from the data passed in, and reads MenuMan.MM for the free-level threshold and the
 * earnt star count. Screens are hidden through their CanvasGroups rather than deactivated, and
 * RequestLoadLevel shows the loading screen, waits loadLevelDelay and then loads the scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class MenuHUDMan : MonoBehaviour {

    /// <summary>
    /// Filled by the first instance to run Initialise. Unity's == counts a destroyed object as
    /// null, so once the old menu is unloaded a new instance takes the slot, but a second live
    /// instance does not.
    /// </summary>
    public static MenuHUDMan MHM;

    //Screens
    public CanvasGroup mainMenu;
    public CanvasGroup levelSelect;
    public CanvasGroup loadingScreen;
    public GameObject optionsPanel;

    //Pop-ups
    public GameObject betaDisclaimer;
    public GameObject IAPPanel;
    public GameObject authenticationFailureBox;
    public GameObject rateGamePrompt;

    //Level select: one tile per level, already in the scene, in level order (0 = tutorial)
    public LevelPanelBeh[] levelPanels;
    public string[] levelNames;
    public Text earntStarsText;

    //Options
    public Slider masterVolSlider;
    public Slider musicVolSlider;
    public Slider sensitivitySlider;
    public Slider thoughtBubbleSpeedSlider;
    public Toggle confirmRestartLevelToggle;
    public Toggle confirmMainMenuToggle;
    public Toggle energyBarLeftToggle;
    public Toggle energyBarRightToggle;
    public Toggle energyBarRadialToggle;

    /// <summary>
    /// Compared with &gt;=, so at the default of 10 the tenth star already brings up the prompt.
    /// </summary>
    public int ratePromptStars = 10;
    public float loadLevelDelay = 0.5f;

    private bool initialised = false;

    void Awake()
    {
        Initialise();
    }

    public void Initialise()
    {
        if (!initialised)
        {
            if (MHM == null)
            {
                MHM = this;
            }

            //The level complete screen reads the names from the level details file
            for (int i = 0; i < levelNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(levelNames[i]))
                {
                    Files.Save<string>(levelNames[i], Files.levelDetails, Files.levelNamesTag + i);
                }
            }

            SetLoadingScreenActive(false);
            SetBetaDisclaimerActive(false);
            SetDisplayRateGamePrompt(false);
            DisplayMainMenu();

            // OptionsMan.OM may not exist yet when this runs; the controls then keep their scene
            // values until SetOptionsGUI is called.
            if (OptionsMan.OM != null)
            {
                SetOptionsGUI();
            }

            initialised = true;
        }
    }

    //Set up the level's tile (the tiles are placed in the scene, not instantiated)
    public void AddNewLevelPanel(int levelIdx, string levelName, bool locked, float bestTime, bool[] stars, bool tutorial, bool finale, bool fullGamePurchased)
    {
        // Only the upper bound is checked; a level number past the last placed tile logs an error
        // and leaves every tile unchanged.
        if (levelIdx >= levelPanels.Length)
        {
            Debug.LogError("No level panel for level " + levelIdx);
            return;
        }

        LevelPanelBeh panel = levelPanels[levelIdx];
        panel.SetLevelIndex(levelIdx);
        if (tutorial)
        {
            panel.SetTutorialLevel();
        }
        else if (finale)
        {
            panel.SetFinaleLevel();
        }

        panel.SetName(levelName, levelIdx);
        panel.SetStars(stars);
        panel.SetTime(bestTime);

        //Levels past the free ones need the full game
        bool isIAPLevel = !fullGamePurchased && !tutorial && levelIdx > MenuMan.MM.FreeLevelThresholdNumber;

        // isIAPLevel holds for any non-tutorial level above the free threshold, finale included,
        // while the game isn't bought; e.g. with a threshold of 5, it holds from level 6 on. An
        // IAP tile gets the purchase trigger and never a star requirement.
        panel.SetCollectables(!tutorial && !locked && !isIAPLevel);
        panel.SetLocked(locked);

        if (isIAPLevel)
        {
            panel.SetIAPTrigger();
        }
        else if (locked)
        {
            // levelIdx + 2 turns the level number into its build index, with the tutorial at build
            // 2. E.g. level 7 gives build 9, then (6/5)*5 = 5 earlier levels, times 2 = 10 stars.
            int reqStars = Utilities.CalculateRequiredStars(levelIdx + 2);
            // If the player already has enough stars, the tile stays locked but shows no
            // requirement.
            if (MenuMan.MM.NumEarntStars < reqStars)
            {
                panel.SetRequiredStars(reqStars);
            }
        }
    }

    public void UpdateEarntStars()
    {
        earntStarsText.text = MenuMan.MM.NumEarntStars.ToString() + "/" + MenuMan.MM.NumPossibleStars.ToString();
    }

    //Ask once, after the player has earnt some stars
    public void CheckDisplayRateGamePrompt()
    {
        string key = Files.ratePromptDisplayedTag;
        // Only the tag's existence is tested, so the saved true is just a marker: once it is
        // written, the prompt is not offered again.
        if (!Files.Exists(Files.gameInfo, key) && MenuMan.MM.NumEarntStars >= ratePromptStars)
        {
            SetDisplayRateGamePrompt(true);
            Files.Save<bool>(true, Files.gameInfo, key);
        }
    }

    public void SetDisplayRateGamePrompt(bool newState)
    {
        rateGamePrompt.SetActive(newState);
        if (newState)
        {
            AudioMan.AM.PlayUISound(AudioMan.AM.confirmBoxAppear, AudioMan.AM.confirmBoxAppearVol);
        }
    }

    public void LevelSelectPressed()
    {
        AnalyticsMan.MainMenuButtonsPressed("LevelSelect");
        AudioMan.AM.PlayMainUIButton();
        SetScreenActive(mainMenu, false);
        SetScreenActive(levelSelect, true);
    }

    public void DisplayMainMenu()
    {
        SetScreenActive(levelSelect, false);
        optionsPanel.SetActive(false);
        SetDisplayIAPPanel(false);
        SetScreenActive(mainMenu, true);
    }

    //Hidden screens stay active so the tiles' coroutines keep running
    void SetScreenActive(CanvasGroup screen, bool state)
    {
        screen.alpha = state ? 1f : 0f;
        screen.interactable = state;
        screen.blocksRaycasts = state;
    }

    public void SetOptionsGUI()
    {
        // Assigning a new value to a slider's value or a toggle's isOn fires its onValueChanged,
        // so any handlers wired to these controls run as if the player had changed them.
        masterVolSlider.value = OptionsMan.OM.masterVol;
        musicVolSlider.value = OptionsMan.OM.musicVol;
        sensitivitySlider.value = OptionsMan.OM.sensitivity;
        thoughtBubbleSpeedSlider.value = OptionsMan.OM.thoughtBubbleSpeed;
        confirmRestartLevelToggle.isOn = OptionsMan.OM.confRestartLevel;
        confirmMainMenuToggle.isOn = OptionsMan.OM.confMainMenu;

        // When energyBarLeft is 1, the right toggle is left as it was; otherwise it follows
        // energyBarRight.
        if (OptionsMan.OM.energyBarLeft == 1)
        {
            energyBarLeftToggle.isOn = true;
        }
        else
        {
            energyBarLeftToggle.isOn = false;
            energyBarRightToggle.isOn = OptionsMan.OM.energyBarRight == 1;
        }

        energyBarRadialToggle.isOn = OptionsMan.OM.energyBarRadial;
    }

    public void SetBetaDisclaimerActive(bool newState)
    {
        betaDisclaimer.SetActive(newState);
    }

    public void SetDisplayIAPPanel(bool newState)
    {
        IAPPanel.SetActive(newState);
    }

    public void SetDisplayAuthenticationFailureBox(bool newState)
    {
        authenticationFailureBox.SetActive(newState);
    }

    public void SetLoadingScreenActive(bool newState)
    {
        // Unlike SetScreenActive, only alpha changes, so the loading screen's interactable and
        // raycast settings stay as set in the scene.
        loadingScreen.alpha = newState ? 1f : 0f;
    }

    public void RequestLoadLevel(int buildIndex)
    {
        StartCoroutine(LoadLevelAfterTime(buildIndex, loadLevelDelay));
    }

    IEnumerator LoadLevelAfterTime(int buildIndex, float delay)
    {
        SetLoadingScreenActive(true);
        // WaitForSeconds counts scaled time, so with Time.timeScale at 0 the load waits until time
        // runs again.
        yield return new WaitForSeconds(delay);
        SceneManager.LoadScene(buildIndex);
    }
}
