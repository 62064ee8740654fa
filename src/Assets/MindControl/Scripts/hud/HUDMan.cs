/*
 * Runs the in-game HUD and its menus from one MonoBehaviour, and the first instance to initialise
 * registers itself in the static HM field. Initialise puts every panel into its starting state
 * once. Most public methods are small setters or button handlers that pass work on to the game,
 * audio, options and input singletons. Timed visuals run as coroutines that step CanvasGroup alpha
 * each frame with Mathf.Lerp; Lerp clamps its factor, so those loops can end on an exact 0 or 1.
 * Thought bubbles run as one stored coroutine chain that shares curTb, tbCo and displayingMessage,
 * so starting or cancelling a bubble first stops the old chain.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class HUDMan : MonoBehaviour
{
  /// <summary>
  /// Set by Initialise only while empty, so the first HUDMan to initialise remains the shared
  /// instance; later instances keep their own state without replacing it.
  /// </summary>
  public static HUDMan HM;

  public Canvas canvas;
  public CanvasGroup gameHudCanvasGroup;
  public RectTransform canvasRect;
  public TutorialController tuteCon;

  public GameObject MenuButton;
  public GameObject gameHUD;
  public GameObject pauseMenu;
  public GameObject optionsMenu;
  public CanvasGroup loadingScreen;
  public GameObject restartLevelConfBox;
  public GameObject mainMenuConfBox;
  public GameObject levelCompleteScreen;
  public GameObject tutorialCompleteScreen;
  public GameObject notEnoughtStarsScreen;
  public GameObject authenticationFailureBox;
  public GameObject IAPNotInitialisedBox;
  public GameObject ThanksForBuyingBox;
  public GameObject cinematicBarPanel;
  public GameObject IAPPanel;
  public Animator cinematicBarAnim;

  public Text levelCompleteHeading;
  public Text levelCompleteName;
  public Text levelTimeText;
  public Text devBeatenText;
  public Text levelTimeHeadingText;
  public GameObject nextLevelButton;
  public GameObject nextLevelNotEnoughStarsButton;
  public Text numStarsNeededText;
  public Animator starAnim;
  public Animator tutorialStarAnim;
  public ParticleSystem completeParticles;
  public ParticleSystem deathParticles;
  public ParticleSystem timeParticles;
  public ParticleSystem tutorialParticles;
  public Image tutorialCompleteStar;
  public Image[] levelCompleteStars;
  public Sprite starSprite;
  public Sprite dullStarSprite;
  public Sprite noStarSprite;
  public Text starTimeText;

  public Slider masterVolSlider;
  public Slider musicVolSlider;
  public Slider sensitivitySlider;
  public Slider thoughtBubbleSpeedSlider;
  public Toggle confirmRestartLevelToggle;
  public Toggle confirmMainMenuToggle;
  public Dropdown energyBarOrientDropdown;
  public ToggleGroup energyBarToggleGroup;
  public Toggle energyBarLeftToggle;
  public Toggle energyBarRightToggle;
  public Toggle energyBarRadialToggle;

  public CanvasGroup timeOverlayGroup;
  public CanvasGroup starOverlayGroup;
  public Text starOverlayTimeText;
  public Image[] levelReqOverlayStars;

  public Image energyBarRight;
  public Image energyBarLeft;
  public GameObject lifeIconPrefab;
  public Text time;
  public RectTransform livesPanel;

  public float HudFadeTime = 0.5f;
  public float cinematicBarOutY = 80f; 
  public float energyUpdateIncr = 2f;
  public float energyBarMaxCap = 0.9f;
  public float energyBarMinCap = 0.05f;
  public float delayBetweenStarAnims = 0.75f;
  public float delayBeforeStarAnims = 1f;
  public float starOverlayDisplayTime = 4f;
  /// <summary>
  /// Overlay fades move in fixed steps. With these values alpha changes by 0.01 every 0.1 seconds,
  /// so a full fade takes about 100 steps, roughly ten seconds.
  /// </summary>
  public float starOverlayFadeTick = 0.1f;
  public float starOverlayFadeIncr = 0.01f;
  public float pauseBetweenStarsAndTimeFade = 0.3f;
  public float menuButtonInset = -40f;
  private GameObject[] lives;
  private bool pauseButtonLocked = false;
  private float curColLerpVal;

  public Material energyBarMat;
  public Color energyNormalCol;
  public Color energyLowCol;
  public float energyRedValue = 15f;
  public float energyGreenValue = 40f;
  public GameObject RadialEnergyBarGO;
  public Image radialEnergyBarImg;
  public CanvasGroup radialEnergyBarGroup;
  public float radialEnergyBarAlpha = 0.5f;
  public RectTransform radialEnergyBarTrans;
  public Color energyNormalColRadial;
  public Color energyLowColRadial;
  public Image leftEnergyBarFlash;
  public Image rightEnergyBarFlash;
  public CanvasGroup leftEnergyBarFlashGroup;
  public CanvasGroup rightEnergyBarFlashGroup;
  public float flashVerticalOffset;
  public float flashOnTime = 0.1f;
  public float flashTransitionTime = 0.1f;
  /// <summary>
  /// Last target energy passed to UpdateEnergyBar, on a 0 to 100 scale that is multiplied by 0.01
  /// for the bars.
  /// </summary>
  private float currentEnergyValue = 100f;
  private bool leftEnergyBarActive = true;
  /// <summary>
  /// Input state captured when the pause menu opens, so ContinuePressed can restore it. It stays
  /// true if continue runs without a prior pause.
  /// </summary>
  private bool inputEnabledBeforePause = true;

  public ThoughtBubbleTrigger curTb;
  public CanvasGroup tbLeftCanvasGroup;
  public CanvasGroup tbRightCanvasGroup;
  public CanvasGroup tbLeftBubbleCanvasGroup;
  public CanvasGroup tbRightBubbleCanvasGroup;
  public TextMeshProUGUI[] tbTexts;
  public CanvasGroup[] tbBubbleCanvasGroups;
  public RectTransform[] tbTextRects;
  public RectTransform[] tbBubbleRects;
  /// <summary>
  /// Thought bubble layout in canvas units. Messages longer than tbLargeChars get the large text
  /// width, and each bubble is its text size plus the buffers, shifted by tbXOffset and tbYOffset.
  /// </summary>
  public float tbSmallWidth = 100f; 
  public float tbLargeWidth = 140f;
  public float tbLargeChars = 20f; 
  public float tbMinHeight = 30f; 
  public float tbWidthBuffer = 40f; 
  public float tbHeightBuffer = 40f; 
  public float tbYOffset = 10f; 
  public float tbXOffset = 10f; 
  public float tbFadeTime = 0.3f; 
  public float tbDefaultDisplayTime = 5f; 

  /// <summary>
  /// Handle of the running message sequence. A new InitThoughtBubble or CancelAllThoughtBubbles can
  /// stop it only through this same enumerator instance.
  /// </summary>
  private IEnumerator tbCo;
  /// <summary>
  /// Handle of the latest fade-in started by DisplayThoughtBubble. It is stopped on cancel so a
  /// cancelled bubble does not keep fading in.
  /// </summary>
  private IEnumerator tbVisibleChangeCo;
  /// <summary>
  /// True while a bubble should be on screen. Any hide clears it, and clearing it also ends the
  /// display wait inside StartThoughtBubbleCo early.
  /// </summary>
  private bool displayingMessage;

  public Animator pauseAnim;
  public Animator optionsAnim;
  public GameObject skipButton;
  public Button continueButton;
  /// <summary>
  /// Tracked open state of the options panel. SetOptionsActive compares against it so animator
  /// triggers fire only on a real change.
  /// </summary>
  private bool optionsActive;
  public Button optionsButton;
  public float showGUIdelay = 0.5f;
  public float optionsCooldown = 0.3f;

  public GameObject creditPanel;
  public RectTransform creditsParent;
  public float preCreditDelay = 2f;
  public float postCreditDelay = 2f;
  public float creditFadeInTime = 0.5f;
  public float creditFadeOutTime = 0.5f;
  public float delayBetweenCredits = 0.5f;

  public bool PauseButtonLocked 
  { 
    get { return pauseButtonLocked; } 
    set { pauseButtonLocked = value; } 
  }

  public bool DisplayingMessage { get { return displayingMessage; } }

  /// <summary>
  /// Guards Initialise so it runs once, whether Awake or one of the loading screen methods calls it
  /// first.
  /// </summary>
  bool initialised = false;
  RectTransform energyBarFlashRectLeft;
  RectTransform energyBarFlashRectRight;
  GameObject player;
  /// <summary>
  /// Reused ES2 settings object. SetLevelCompleteAttributes replaces it with one that points at the
  /// level details file.
  /// </summary>
  ES2Settings settings;

  void Awake()
  {
    Initialise();
  }

  /// <summary>
  /// Puts every panel into its default hidden or closed state. The loading screen methods also call
  /// this, so they work when used before this object's Awake has run. The Player-tagged object is
  /// looked up once here.
  /// </summary>
  public void Initialise()
  {
    if (!initialised)
    {
      if (HM == null)
      {
        HM = this;
      }
      
      settings = new ES2Settings (Files.gameInfo);
      settings.encrypt = true;
      settings.encryptionPassword = Files.encryptPsw;

      SetEnergyBarColor(energyNormalCol);
      SetOptionsActive(false);
      SetRestartLevelConfBoxActive(false);
      SetMainMenuConfBoxActive (false);

      SetLevelCompleteActive(false);
      SetTutorialCompleteActive(false);
      tuteCon.gameObject.SetActive(true);

      SetDisplayNotEnoughStars(false);

      starOverlayGroup.alpha = 0.0f;
      timeOverlayGroup.alpha = 0.0f;

      leftEnergyBarFlashGroup.alpha = 0f;
      rightEnergyBarFlashGroup.alpha = 0f;
      energyBarFlashRectLeft = leftEnergyBarFlash.GetComponent<RectTransform>();
      energyBarFlashRectRight = rightEnergyBarFlash.GetComponent<RectTransform>();

      SetStarOverlaySprites();

      // While curTb is still null, this immediate hide skips the trigger callback and only zeroes
      // all four bubble alphas and displayingMessage.
      HideThoughtBubble(true);
      SetThoughtBubbleInteractable(false);

      SetSkipButtonEnabled(false);

      player = GameObject.FindGameObjectWithTag("Player");
      // Playing the out animation at its final frame puts the bars straight into their out
      // position instead of animating them there.
      SetCinematicBarsOut();

      creditPanel.SetActive(false);
      SetDisplayIAPPanel(false);
      initialised = true;
    }
  }

  /// <summary>
  /// Without fade, alpha and the menu button's interactivity change at once. With fade, FadeHud
  /// handles both: it disables the button before a fade out and enables it only after a fade in
  /// completes.
  /// </summary>
  public void SetDisplayHud(bool state, bool fade)
  {
    if (fade)
    {
      StartCoroutine(FadeHud(state));
    }
    else
    {
      if (state)
      {
        gameHudCanvasGroup.alpha = 1f;
      }
      else
      {
        gameHudCanvasGroup.alpha = 0f;
      }
      SetMenuButtonInteractive(state); 
    }
  }

  /// <summary>
  /// Alpha is lerped from elapsed time, so the fade lasts HudFadeTime seconds at any frame rate.
  /// Lerp clamps at the end value, so the loop ends exactly on 0 or 1. Example: with HudFadeTime
  /// 0.5, after 0.25 s the alpha is 0.5.
  /// </summary>
  private IEnumerator FadeHud(bool state)
  {
    float startTime = Time.time;
    float frac = 0f;

    if (!state)
    {
      SetMenuButtonInteractive(false);
    }

    if (state)
    {
      gameHudCanvasGroup.alpha = 0f;
      while (gameHudCanvasGroup.alpha < 1f)
      {
        frac = (Time.time - startTime) / HudFadeTime;
        gameHudCanvasGroup.alpha = Mathf.Lerp(0f, 1f, frac);
        yield return 0;
      }
    }
    else
    {
      gameHudCanvasGroup.alpha = 1f;
      while (gameHudCanvasGroup.alpha > 0f)
      {
        frac = (Time.time - startTime) / HudFadeTime;
        gameHudCanvasGroup.alpha = Mathf.Lerp(1f, 0f, frac);
        yield return 0;
      }
    }

    if (state)
    {
      SetMenuButtonInteractive(true);
    }
  }

  /// <summary>
  /// Hides the HUD and locks the menu button for the given seconds. Afterwards it sets both back to
  /// fully on, whatever they were before.
  /// </summary>
  public void DisableHudForTime(float time)
  {
    StartCoroutine(DisableHudForTimeCo(time));
  }

  private IEnumerator DisableHudForTimeCo(float time)
  {
    gameHudCanvasGroup.alpha = 0f;
    SetMenuButtonInteractive(false);
    yield return new WaitForSeconds(time);
    gameHudCanvasGroup.alpha = 1f;
    SetMenuButtonInteractive(true);
  }

  public void CheckTutorial()
  {
    tuteCon.CheckTutorial();
  }

  public void CloseActiveTutorial()
  {
    tuteCon.CloseActiveTutorial();
  }

  void SetEnergyBarColor(Color newCol)
  {
    energyBarMat.color = newCol;
  }

  public void SetRadialEnergyBarTransparent(bool transparent)
  {
    if (transparent)
    {
      radialEnergyBarGroup.alpha = 0;
    }
    else
    {
      radialEnergyBarGroup.alpha = radialEnergyBarAlpha;
    }
  }

  /// <summary>
  /// Only an exact match with radialEnergyBarAlpha switches to 0. Any other alpha, including 0 or a
  /// value set elsewhere, switches to radialEnergyBarAlpha.
  /// </summary>
  public void ToggleRadialEnergyBarAlpha()
  {
    if (radialEnergyBarGroup.alpha == radialEnergyBarAlpha)
    {
      radialEnergyBarGroup.alpha = 0;
    }
    else
    {
      radialEnergyBarGroup.alpha = radialEnergyBarAlpha;
    }
  }

  /// <summary>
  /// Shows the star overlay at full alpha with the star target time. FadeStarOverlay then fades it
  /// out and fades the time overlay in.
  /// </summary>
  public void DisplayLevelReqStarOverlay()
  {
    starOverlayGroup.alpha = 1f;
    starOverlayTimeText.text = "Time\n" + Utilities.FormatTime(GameMan.GM.starTimeSec);
    StartCoroutine(FadeStarOverlay());
  }

  /// <summary>
  /// Waits starOverlayDisplayTime, steps the star overlay down to 0, pauses, then steps the time
  /// overlay up to 1 the same way. All waits use WaitForSeconds, so they follow scaled game time.
  /// </summary>
  private IEnumerator FadeStarOverlay()
  {
    yield return new WaitForSeconds(starOverlayDisplayTime);
    while (starOverlayGroup.alpha > 0)
    {
      starOverlayGroup.alpha -= starOverlayFadeIncr;
      yield return new WaitForSeconds(starOverlayFadeTick);
    }

    yield return new WaitForSeconds(pauseBetweenStarsAndTimeFade);

    while (timeOverlayGroup.alpha < 1)
    {
      timeOverlayGroup.alpha += starOverlayFadeIncr;
      yield return new WaitForSeconds(starOverlayFadeTick);
    }
  }

  /// <summary>
  /// The earned-star array needs at least as many entries as levelReqOverlayStars, since each image
  /// reads the same index. Earned stars get starSprite and the rest get noStarSprite.
  /// </summary>
  private void SetStarOverlaySprites()
  {
    bool[] stars = GameMan.GM.GetCurrentEarntStars();

    for (int i = 0; i < levelReqOverlayStars.Length; i++)
    {
      if (stars[i]) { levelReqOverlayStars[i].sprite = starSprite; }
      else { levelReqOverlayStars[i].sprite = noStarSprite; }
    }
  }

  public void PlayButtonPressSound()
  {
    AudioMan.AM.PlayMainUIButton();
  }

  /// <summary>
  /// Meant to run every frame. The side bars and the radial bar each move toward the target by at
  /// most energyUpdateIncr percent per second, so the display eases instead of jumping.
  /// </summary>
  public void UpdateEnergyBar(float curEnergy)
  {
    currentEnergyValue = curEnergy;
    // The left bar's shader value is taken as the current value, and both side bars are then given
    // the same result. Example: a target of 50 maps to 0.5; with energyUpdateIncr 2 and a 0.02 s
    // frame, the step is 2 * 0.02 * 0.01 = 0.0004.
    float oldVal = energyBarLeft.material.GetFloat("_Progress");
    float newVal = Mathf.MoveTowards(oldVal, currentEnergyValue * 0.01f, energyUpdateIncr * Time.deltaTime * 0.01f);
    // With the default caps, the side bars stay between 0.05 and 0.9, so even 0 or 100 energy
    // shows inside that band. The radial fill below is not clamped.
    newVal = Mathf.Clamp (newVal, energyBarMinCap, energyBarMaxCap);

    energyBarLeft.material.SetFloat("_Progress", newVal);
    energyBarRight.material.SetFloat("_Progress", newVal);

    oldVal = radialEnergyBarImg.fillAmount;
    newVal = Mathf.MoveTowards(oldVal, currentEnergyValue * 0.01f, energyUpdateIncr * Time.deltaTime * 0.01f);
    radialEnergyBarImg.fillAmount = newVal;

    // Colour follows the player's live energy rather than curEnergy. Below energyRedValue it uses
    // the low colour, above energyGreenValue the normal colour, and in between a blend of the two.
    if (PlayerBeh.PB.CurEnergy < energyRedValue)
    {
      energyBarMat.color = energyLowCol;
      radialEnergyBarImg.color = energyLowColRadial;
    }
    else if (PlayerBeh.PB.CurEnergy > energyGreenValue)
    {
      energyBarMat.color = energyNormalCol;
      radialEnergyBarImg.color = energyNormalColRadial;
    }
    else
    {
      // Example: with thresholds 15 and 40, energy 27.5 gives (27.5 - 15) / 25 = 0.5, halfway
      // between the colours.
      curColLerpVal = (PlayerBeh.PB.CurEnergy - energyRedValue) / (energyGreenValue - energyRedValue);
      energyBarMat.color = Color.Lerp(energyLowCol, energyNormalCol, curColLerpVal);
      radialEnergyBarImg.color = Color.Lerp(energyLowColRadial, energyNormalColRadial, curColLerpVal);
    }

    // The flash markers follow the target energy, not the eased bar value. They sit at that
    // fraction of canvas height plus flashVerticalOffset, and both take the left marker's x.
    // Example: energy 50 on a 1080-unit canvas gives y = 540 plus the offset.
    Vector3 originalAnchPos = energyBarFlashRectLeft.anchoredPosition;
    float newY = curEnergy * 0.01f * canvasRect.sizeDelta.y + flashVerticalOffset;
    energyBarFlashRectLeft.anchoredPosition = new Vector3(originalAnchPos.x, newY, originalAnchPos.z);
    energyBarFlashRectRight.anchoredPosition = new Vector3(originalAnchPos.x, newY, originalAnchPos.z);
  }
 
  public void NotEnoughEnergy()
  {
  }

  /// <summary>
  /// Pulses both flash markers together. Alpha rises over flashTransitionTime, holds for
  /// flashOnTime, then falls over the same transition time. Only the left group's alpha decides
  /// when each loop ends.
  /// </summary>
  private IEnumerator Flash()
  {
    float startTime = Time.time;
    leftEnergyBarFlashGroup.alpha = 0f;
    rightEnergyBarFlashGroup.alpha = 0f;

    while (leftEnergyBarFlashGroup.alpha < 1f)
    {
      float frac = (Time.time - startTime) / flashTransitionTime;
      float curAlpha = Mathf.Lerp(0f, 1f, frac);
      leftEnergyBarFlashGroup.alpha = curAlpha;
      rightEnergyBarFlashGroup.alpha = curAlpha;
      yield return null;
    }

    yield return new WaitForSeconds(flashOnTime);
    startTime = Time.time;

    while (leftEnergyBarFlashGroup.alpha > 0f)
    {
      float frac = (Time.time - startTime) / flashTransitionTime;
      float curAlpha = Mathf.Lerp(1f, 0f, frac);
      leftEnergyBarFlashGroup.alpha = curAlpha;
      rightEnergyBarFlashGroup.alpha = curAlpha;
      yield return null;
    }
  }

  public void UpdateRadialEnergyBarTrans(float scale)
  {
    radialEnergyBarTrans.localScale = new Vector2(scale, scale);
  }

  public void SetRadialEnergyBarActive(bool newState)
  {
    RadialEnergyBarGO.SetActive(newState);
  }
  
  public void UpdateGameTime()
  {
    time.text = Utilities.FormatTime(GameMan.GM.GetLevelTime());
  }

  public void SetDisplayGameTime(bool state)
  {
    time.enabled = state;
  }

  /// <summary>
  /// Does nothing when GameMan.GM is missing. Otherwise it hides the menu button, records whether
  /// input was enabled, then disables input.
  /// </summary>
  public void PauseMenuPressed()
  {
    if (GameMan.GM != null)
    {
      MenuButton.SetActive(false);
      AudioMan.AM.PlayUISound(AudioMan.AM.pauseMenuOpen, AudioMan.AM.pauseMenuOpenVol);
      pauseAnim.SetTrigger("Pause");
      // This read must come before SetInputEnabled(false); otherwise the saved state would always
      // be false.
      inputEnabledBeforePause = InputBeh.IB.InputEnabled;
      InputBeh.IB.SetInputEnabled(false);
      continueButton.interactable = true;
    }
  }

  /// <summary>
  /// Restores the saved input state rather than always enabling input. It also closes options if
  /// they were open and makes continue non-interactive until the next pause.
  /// </summary>
  public void ContinuePressed()
  {
    if (GameMan.GM != null)
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.pauseMenuClose, AudioMan.AM.pauseMenuCloseVol);
      pauseAnim.SetTrigger("Unpause");
      InputBeh.IB.SetInputEnabled(inputEnabledBeforePause);
      SetOptionsActive(false);
      continueButton.interactable = false;
    }
  }

  /// <summary>
  /// Sets pauseButtonLocked before restarting. In this file only the public PauseButtonLocked
  /// setter can change it again.
  /// </summary>
  public void RestartCheckpointPressed()
  {
    if (GameMan.GM != null)
    {
      AnalyticsMan.PauseMenuButtonsPressed("RestartCheckpoint");
      pauseButtonLocked = true;
      pauseAnim.SetTrigger("Unpause");
      GameMan.GM.RestartFromCheckpoint();
      SetOptionsActive(false);
    }
    
  }

  /// <summary>
  /// Shows the confirmation box only when that option is on. Without OptionsMan.OM, nothing
  /// happens.
  /// </summary>
  public void RestartLevelPressed()
  {
    if (OptionsMan.OM != null)
    {
      if (OptionsMan.OM.confRestartLevel)
      {
        SetRestartLevelConfBoxActive(true);
      }
      else
      {
        RestartLevel();
      }
    }
  }

  /// <summary>
  /// Closes the confirm box and shows the loading screen at full alpha before the reload starts.
  /// </summary>
  public void RestartLevel()
  {
    if (GameMan.GM != null)
    {
      AnalyticsMan.PauseMenuButtonsPressed("RestartLevel");
      SetRestartLevelConfBoxActive(false);
      SetLoadingScreenActive(true);
      GameMan.GM.ReloadLevel();
    }
  }

  public void MainMenuPressed()
  {
    if (OptionsMan.OM != null)
    {
      if (OptionsMan.OM.confMainMenu)
      {
        SetMainMenuConfBoxActive(true);
      }
      else
      {
        GoToMainMenu();
      }
    }
  }
  
  public void GoToMainMenu()
  {
    AnalyticsMan.PauseMenuButtonsPressed("ReturnToMainMenu");
    SetMainMenuConfBoxActive(false);
    SetLoadingScreenActive(true);
    GameMan.GM.ReturnToMainMenu();
    
  }
  
  /// <summary>
  /// The cooldown starts before the toggle, so the options button stays non-interactive for
  /// optionsCooldown seconds and rapid taps cannot stack open and close triggers.
  /// </summary>
  public void OptionsPressed()
  {
    StartCoroutine(ButtonCooldown());
    ToggleOptionsActive();
  }

  private IEnumerator ButtonCooldown()
  {
    optionsButton.interactable = false;
    yield return CoroutineUtilities.WaitForRealSeconds(optionsCooldown);
    optionsButton.interactable = true;
  }

  /// <summary>
  /// Chooses the close or open sound from the state before the toggle. Only opening is reported to
  /// analytics.
  /// </summary>
  private void ToggleOptionsActive()
  {
    if (optionsActive)
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.pauseMenuClose, AudioMan.AM.pauseMenuCloseVol);
    }
    else
    {
      AnalyticsMan.PauseMenuButtonsPressed("Options");
      AudioMan.AM.PlayUISound(AudioMan.AM.pauseMenuOpen, AudioMan.AM.pauseMenuOpenVol);
    }
    SetOptionsActive(!optionsActive);
  }

  /// <summary>
  /// The trigger fires only when the state actually changes. Calls like ContinuePressed closing
  /// options that are already closed leave the animator alone.
  /// </summary>
  public void SetOptionsActive(bool state)
  {
    bool oldState = optionsActive;
    optionsActive = state;

    if (oldState != state)
    {
      if (optionsActive) { optionsAnim.SetTrigger("Open"); }
      else { optionsAnim.SetTrigger("Close"); }
    }
  }

  public void NextLevelPressed()
  {
    GameMan.GM.LoadNextLevel();
  }

  public void SetDisplayNotEnoughStars(bool state)
  {
    notEnoughtStarsScreen.SetActive(state);
    if (state)
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.confirmBoxAppear, AudioMan.AM.confirmBoxAppearVol);
    }
  }

  public void SetLevelCompleteActive(bool newState)
  {
    levelCompleteScreen.SetActive(newState);
  }

  public void SetTutorialCompleteActive(bool newState)
  {
    tutorialCompleteScreen.SetActive(newState);
  }

  public void SetTutorialStarPrevEarned()
  {
    tutorialCompleteStar.sprite = dullStarSprite;
  }

  /// <summary>
  /// Stars earned on earlier runs get the dull sprite and unearned ones the empty sprite.
  /// PlayStarAnimation later plays clips for the stars in GameMan.GM.EarntStars. The earned array
  /// must cover every image index.
  /// </summary>
  public void SetLevelCompleteStarsPrevEarned()
  {
    bool[] stars = GameMan.GM.GetCurrentEarntStars();
    for (int i = 0; i < levelCompleteStars.Length; i++)
    {
      if (stars[i]) { levelCompleteStars[i].sprite = dullStarSprite; }
      else { levelCompleteStars[i].sprite = noStarSprite; }
    }

  }

  public void SetTutorialCompleteAttributes()
  {
    StartCoroutine(PlayStarAnimation(true));
  }

  /// <summary>
  /// Fills the level complete screen in this order: heading and saved name, next-level buttons,
  /// time texts, then the star animation.
  /// </summary>
  public void SetLevelCompleteAttributes()
  {
    // The level number is the build index minus 2, so build index 3 shows Level 1. The same number
    // forms the tag used to load the saved level name.
    string curLevelNum = (SceneManager.GetActiveScene().buildIndex - 2).ToString();
    levelCompleteHeading.text = "Level " + curLevelNum + " Complete";

    settings = new ES2Settings (Files.levelDetails);
    settings.encrypt = true;
    settings.encryptionPassword = Files.encryptPsw;
    settings.tag = Files.levelNamesTag + curLevelNum;

    // If no name is saved under this level's tag, the name text is set empty.
    if (ES2.Exists(Files.levelDetails, settings))
    {
      levelCompleteName.text = ES2.Load<string>(Files.levelDetails, settings);
    }
    else
    {
      levelCompleteName.text = string.Empty;
    }

    string allLevelsTag = Files.unlockAllLevelsUsedTag;
    // The next level is open when the stars meet the requirement for the next build index, or when
    // the unlock-all tag exists in the game info file. Even then, the button shows only if another
    // level is available.
    if (GameMan.GM.NumStars >= Utilities.CalculateRequiredStars(SceneManager.GetActiveScene().buildIndex + 1) || 
      Files.Exists(Files.gameInfo, allLevelsTag))
    {
      if (GameMan.GM.NextLevelAvailable())
      {
        nextLevelButton.SetActive(true);
      }
      else
      {
        nextLevelButton.SetActive(false);
      }
      nextLevelNotEnoughStarsButton.SetActive(false);
    }
    else
    {
      nextLevelButton.SetActive(false);
      nextLevelNotEnoughStarsButton.SetActive(true);
      // Example: if the next level needs 9 stars and the player has 6, the text reads You need 3
      // more.
      string starsLeftOver = (Utilities.CalculateRequiredStars(SceneManager.GetActiveScene().buildIndex + 1) - GameMan.GM.NumStars).ToString();
      numStarsNeededText.text = "You need " + starsLeftOver + " more";
    }

    float time = GameMan.GM.GetLevelTime();
    // The same level time decides both the best-time heading and whether the dev-beaten text is
    // shown.
    if (GameMan.GM.CheckBestTime(time))
    {
      levelTimeHeadingText.text = "New Best Time";
    }
    else
    {
      levelTimeHeadingText.text = "Level Time";
    }

    if (GameMan.GM.CheckDevTime(time))
    {
      devBeatenText.enabled = true;
    }
    else
    {
      devBeatenText.enabled = false;
    }

    levelTimeText.text = Utilities.FormatTime(time);
    starTimeText.text = "Time\n" + Utilities.FormatTime(GameMan.GM.StarTimeSec);
    StartCoroutine(PlayStarAnimation(false));
  }

  /// <summary>
  /// Waits delayBeforeStarAnims first. The tutorial path plays one particle burst and clip.
  /// Otherwise each of the first three EarntStars entries that is true plays its particles and clip
  /// from the start, then waits delayBetweenStarAnims, so unearned stars add no delay. Example:
  /// true, false, true with delays 1 and 0.75 plays StarComplete at 1 s and StarTime at 1.75 s.
  /// </summary>
  private IEnumerator PlayStarAnimation(bool isTutorial)
  {
    yield return new WaitForSeconds(delayBeforeStarAnims);
    if (isTutorial)
    {
      tutorialParticles.Play(true);
      tutorialStarAnim.Play("StarTutorial", -1, 0);
    }
    else
    {
      bool[] stars = GameMan.GM.EarntStars;
      if (stars[0])
      {
        completeParticles.Play(true);
        starAnim.Play("StarComplete", -1, 0);
        yield return new WaitForSeconds(delayBetweenStarAnims);
      }
      
      if (stars[1])
      {
        deathParticles.Play(true);
        starAnim.Play("StarDeaths", -1, 0);
        yield return new WaitForSeconds(delayBetweenStarAnims);
      }
      
      if (stars[2])
      {
        timeParticles.Play(true);
        starAnim.Play("StarTime", -1, 0);
        yield return new WaitForSeconds(delayBetweenStarAnims);
      }
    }
    yield return 0;
  }

  public void PlayStarAwardedEffect()
  {
    AudioMan.AM.PlayOneShotEffect(AudioMan.AM.starAwarded, AudioMan.AM.starAwardedVol);
  }

  /// <summary>
  /// Each call looks up the Button with GetComponent, so MenuButton must carry a Button component.
  /// </summary>
  public void SetMenuButtonInteractive(bool state)
  {
    MenuButton.GetComponent<Button>().interactable = state;
  }

  public bool GetMenuButtonInteractive()
  {
    return MenuButton.GetComponent<Button>().interactable;
  }

  public void ToggleMenuButtonInteractive()
  {
    MenuButton.GetComponent<Button>().interactable = !MenuButton.GetComponent<Button>().interactable;
  }

  public void ToggleMenuButtonInteractiveAfterTime(float delay)
  {
    StartCoroutine(ToggleMenuButtonInteractiveAfterTimeCo(delay));
  } 

  /// <summary>
  /// Flips whatever interactivity the button has when the delay ends, not the value it had when the
  /// call was made.
  /// </summary>
  private IEnumerator ToggleMenuButtonInteractiveAfterTimeCo(float delay)
  {
    yield return new WaitForSeconds(delay);
    MenuButton.GetComponent<Button>().interactable = !MenuButton.GetComponent<Button>().interactable;
  }

  public void SetRestartLevelConfBoxActive(bool state)
  {
    restartLevelConfBox.SetActive(state);
    if (state)
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.confirmBoxAppear, AudioMan.AM.confirmBoxAppearVol);
    }
  }

  public void SetMainMenuConfBoxActive(bool state)
  {
    mainMenuConfBox.SetActive(state);
    if (state)
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.confirmBoxAppear, AudioMan.AM.confirmBoxAppearVol);
    }
  }

  /// <summary>
  /// Copies the stored options into the controls, then applies the energy bar layout directly. The
  /// right toggle is updated only when the left option is not 1. The radial bar is also set to its
  /// visible alpha.
  /// </summary>
  public void SetOptionsGUI()
  {
    masterVolSlider.value = OptionsMan.OM.masterVol;
    musicVolSlider.value = OptionsMan.OM.musicVol;
    sensitivitySlider.value = OptionsMan.OM.sensitivity;
    thoughtBubbleSpeedSlider.value = OptionsMan.OM.thoughtBubbleSpeed;
    confirmRestartLevelToggle.isOn = OptionsMan.OM.confRestartLevel;
    confirmMainMenuToggle.isOn = OptionsMan.OM.confMainMenu;

    if (OptionsMan.OM.energyBarLeft == 1)
    {
      energyBarLeftToggle.isOn = true; 
    }
    else
    {
      energyBarLeftToggle.isOn = false;
      if (OptionsMan.OM.energyBarRight == 1)
      {
        energyBarRightToggle.isOn = true;
      }
      else
      {
        energyBarRightToggle.isOn = false;
      }
    }

    SetEnergyBarOrientation(OptionsMan.OM.energyBarLeft, OptionsMan.OM.energyBarRight);

    energyBarRadialToggle.isOn = OptionsMan.OM.energyBarRadial;
    SetRadialEnergyBarActive(OptionsMan.OM.energyBarRadial);
    SetRadialEnergyBarTransparent(false);
  }

  /// <summary>
  /// Hides both side bars, then shows at most one; right wins when both states are 1. The menu
  /// button moves to the opposite top corner. Example: an inset of -40 gives anchored (-40, 40) at
  /// top-left when the right bar shows, and (40, 40) at top-right otherwise.
  /// </summary>
  void SetEnergyBarOrientation(int leftState, int rightState)
  {
    RectTransform rt = MenuButton.GetComponent<RectTransform>();
    energyBarRight.gameObject.SetActive(false);
    energyBarLeft.gameObject.SetActive(false);

    if (rightState == 1)
    {
      energyBarRight.gameObject.SetActive(true);
      Vector2 anchPoint = new Vector2(0f, 1f);
      rt.anchorMin = anchPoint;
      rt.anchorMax = anchPoint;
      rt.anchoredPosition = new Vector3(menuButtonInset, -menuButtonInset, 0f);
    }
    else
    {
      if (leftState == 1)
      {
        energyBarLeft.gameObject.SetActive(true);
      }
      Vector2 anchPoint = new Vector2(1f, 1f);
      rt.anchorMin = anchPoint;
      rt.anchorMax = anchPoint;
      rt.anchoredPosition = new Vector3(-menuButtonInset, -menuButtonInset, 0f);
    }
  }

  public void MasterVolChange()
  {
    OptionsMan.OM.UpdateMasterVol(masterVolSlider.value);
  }

  public void MusicVolChange()
  {
    OptionsMan.OM.UpdateMusicVol(musicVolSlider.value);
  }

  public void SensitivityChange()
  {
    OptionsMan.OM.UpdateSensitivity(sensitivitySlider.value);
  }

  public void ThoughtBubbleSpeedChange()
  {
    OptionsMan.OM.UpdateThoughtBubbleSpeed(thoughtBubbleSpeedSlider.value);
  }

  public void RestartLevelConfChange()
  {
    OptionsMan.OM.UpdateRestartLvlConf(confirmRestartLevelToggle.isOn);
    if (confirmRestartLevelToggle.isOn)
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.toggleOnUI, AudioMan.AM.toggleOnUIVol);
    }
    else
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.toggleOffUI, AudioMan.AM.toggleOffUIVol);
    }

  }

  public void MainMenuConfChange()
  {
    OptionsMan.OM.UpdateMainMenuConf(confirmMainMenuToggle.isOn);
    if (confirmMainMenuToggle.isOn)
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.toggleOnUI, AudioMan.AM.toggleOnUIVol);
    }
    else
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.toggleOffUI, AudioMan.AM.toggleOffUIVol);
    }
  }

  /// <summary>
  /// Turning left on also clears right, so at most one side is stored. Turning it off clears only
  /// left, so both can be off, which shows no side bar and puts the menu button at top-right.
  /// </summary>
  public void EnergyBarLeftChange()
  {
    if (energyBarLeftToggle.isOn)
    {
      OptionsMan.OM.UpdateEnergyBarLeft(1);
      OptionsMan.OM.UpdateEnergyBarRight(0);
    }
    else
    {
      OptionsMan.OM.UpdateEnergyBarLeft(0);
    }

    SetEnergyBarOrientation(OptionsMan.OM.energyBarLeft, OptionsMan.OM.energyBarRight);
  }

  /// <summary>
  /// Mirrors EnergyBarLeftChange with the sides swapped.
  /// </summary>
  public void EnergyBarRightChange()
  {
    if (energyBarRightToggle.isOn)
    {
      OptionsMan.OM.UpdateEnergyBarRight(1);
      OptionsMan.OM.UpdateEnergyBarLeft(0);
    }
    else
    {
      OptionsMan.OM.UpdateEnergyBarRight(0);
    }

    SetEnergyBarOrientation(OptionsMan.OM.energyBarLeft, OptionsMan.OM.energyBarRight);
  }

  public void EnergyBarRadialChange()
  {
    OptionsMan.OM.UpdateEnergyBarRadial(energyBarRadialToggle.isOn);
    if (energyBarRadialToggle.isOn)
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.toggleOnUI, AudioMan.AM.toggleOnUIVol);
    }
    else
    {
      AudioMan.AM.PlayUISound(AudioMan.AM.toggleOffUI, AudioMan.AM.toggleOffUIVol);
    }
    SetRadialEnergyBarActive(OptionsMan.OM.energyBarRadial);
  }

  /// <summary>
  /// The local noInternet is true exactly when the reachability status is NetVerified, and that is
  /// the case that starts the purchase. Any other status shows the not-initialised box.
  /// </summary>
  public void UnlockFullGamePressed()
  {
    bool noInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;

    if (noInternet)
    {
      SIS.IAPManager.PurchaseProduct("mindcontrol_unlockfullgame");
    }
    else
    {
      SetDisplayIAPNotInitialisedBox(true);
    }
  }

  /// <summary>
  /// Uses the same reachability test as UnlockFullGamePressed, but restores earlier transactions
  /// instead of buying.
  /// </summary>
  public void RestorePurchasesPressed()
  {
    bool noInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;

    if (noInternet)
    {
      SIS.IAPManager.RestoreTransactions();
    }
    else
    {
      SetDisplayIAPNotInitialisedBox(true);
    }
  }

  public void SetDisplayThanksForBuyingBox(bool newState)
  {
    ThanksForBuyingBox.SetActive(newState);
  }

  /// <summary>
  /// Hides the purchase panel and shows the loading screen before returning to the main menu.
  /// </summary>
  public void ReloadMainMenuAfterPurchase()
  {
    SetDisplayIAPPanel(false);
    SetLoadingScreenActive(true);
    GameMan.GM.ReturnToMainMenu();
  }

  public void SetDisplayIAPPanel(bool newState)
  {
    IAPPanel.SetActive(newState);
  }

  public void SetDisplayAuthenticationFailureBox(bool newState)
  {
    authenticationFailureBox.SetActive(newState);
  }

  public void SetDisplayIAPNotInitialisedBox(bool newState)
  {
    IAPNotInitialisedBox.SetActive(newState);
  }

  /// <summary>
  /// Can be called before Awake has run, because it initialises first.
  /// </summary>
  public void DisplayLoadingScreenForTime(float time, bool startOfGame, bool fade, float fadeTime)
  {
    if (!initialised) { Initialise(); }
    StartCoroutine(ShowLoadingScreenForTime(time, startOfGame, fade, fadeTime));
  }

  /// <summary>
  /// Shows the loading screen, waits time seconds, and tells GameMan.GM that loading ended when
  /// startOfGame is set. With fade, that call happens before alpha fades out over fadeTime. Without
  /// fade, another 0.1 s passes before the screen is hidden at once.
  /// </summary>
  private IEnumerator ShowLoadingScreenForTime(float time, bool startOfGame, bool fade, float fadeTime)
  {
    SetLoadingScreenActive(true);

    yield return new WaitForSeconds(time);
    
    if (fade)
    {
      if (startOfGame)
      {
        GameMan.GM.LoadingScreenFinished();
      }

      float startTime = Time.time;
      while (loadingScreen.alpha > 0)
      {
        float frac = (Time.time - startTime) / fadeTime;
        loadingScreen.alpha = Mathf.Lerp(1f, 0f, frac);
        yield return 0;
      }
    }
    else
    {
      if (startOfGame)
      {
        GameMan.GM.LoadingScreenFinished();
        yield return new WaitForSeconds(0.1f);
      }
      SetLoadingScreenActive(false);
    }
  }

  public void FadeInLoadScreen(float fadeTime)
  {
    if (!initialised) { Initialise(); }
    StartCoroutine(FadeInLoadScreenCo(fadeTime));
  }

  /// <summary>
  /// Starts from alpha 0 whatever the current alpha is. The loop ends when Lerp's clamped factor
  /// gives exactly 1, after fadeTime seconds.
  /// </summary>
  private IEnumerator FadeInLoadScreenCo(float fadeTime)
  {
    loadingScreen.alpha = 0f;
    float startTime = Time.time;
    while (loadingScreen.alpha != 1f)
    {
      float frac = (Time.time - startTime) / fadeTime;
      loadingScreen.alpha = Mathf.Lerp(0f, 1f, frac);
      yield return null;
    }
  }

  /// <summary>
  /// Only alpha changes here; the loading screen object stays active.
  /// </summary>
  public void SetLoadingScreenActive(bool newState)
  {
    if (newState)
    {
      loadingScreen.alpha = 1;
    }
    else
    {
      loadingScreen.alpha = 0;
    }
  }

  public void TutorialTriggerEntered(int index)
  {
    tuteCon.DisplayTutorial(index);
  }

  public void TutorialTriggerExit()
  {
    tuteCon.CloseActiveTutorial();
  }

  public void SkipIntro()
  {
    GameMan.GM.SkipIntroAnimation();
  }

  public void SetSkipButtonEnabled(bool state)
  {
    skipButton.SetActive(state);
  }

  /// <summary>
  /// Enables the skip button with no condition.
  /// </summary>
  public void CheckDisplaySkipIntroButton()
  {
    SetSkipButtonEnabled(true);
  }

  public void SetCinematicBarsActive(bool state)
  {
    cinematicBarPanel.SetActive(state);
  }

  /// <summary>
  /// Playing at normalised time 1 jumps straight to the last frame of the in animation.
  /// CinematicBarsAnimateIn instead sets a trigger so the animator transitions.
  /// </summary>
  public void SetCinematicBarsIn()
  {
    SetCinematicBarsActive(true);
    cinematicBarAnim.Play("CinematicBarsAnimateIn", 0, 1f);
  }

  public void SetCinematicBarsOut()
  {
    SetCinematicBarsActive(true);
    cinematicBarAnim.Play("CinematicBarsAnimateOut", 0, 1f);
  }

  public void CinematicBarsAnimateOut()
  {
    cinematicBarAnim.SetTrigger("AnimateOut");
  }

  public void CinematicBarsAnimateIn()
  {
    cinematicBarAnim.SetTrigger("AnimateIn");
  }

  #region thought bubbles
  /// <summary>
  /// Stops any running sequence and hides the old bubble at once before starting the new one. curTb
  /// is replaced first, so the immediate hide calls CheckCancelInputDisabled on the new trigger.
  /// The side is randomised once here, and per-message settings may change it again.
  /// </summary>
  public void InitThoughtBubble(ThoughtBubbleTrigger tb)
  {
    curTb = tb;

    if (tbCo != null)
    {
      StopCoroutine(tbCo);
    }
    
    HideThoughtBubble(true);
    tbCo = StartThoughtBubbleCo();
    if (curTb.randomiseSide)
    {
      curTb.displayOnLeft = Utilities.RandomBool();
    }
    StartCoroutine(tbCo);
  }

  /// <summary>
  /// The optional delay and each display time are divided by the thoughtBubbleSpeed option, so
  /// speed 2 halves them: a 5 s display becomes 2.5 s. Trigger-held bubbles show only the first
  /// message and stay up; timed bubbles step through every message.
  /// </summary>
  private IEnumerator StartThoughtBubbleCo()
  {     
    if (curTb.displayAfterTime)
    {
      yield return new WaitForSeconds(curTb.displayDelay * (1f / OptionsMan.OM.thoughtBubbleSpeed));
    }
    
    if (curTb.displayWhileInTrigger)
    {
      if (curTb.displayForTime && curTb.hideConditionalMessageAfterTime)
      {
        // Schedules the trigger to drop its message after the first display time.
        curTb.DisableMessageAfterTime(curTb.displayTimes[0]);
      }
      displayingMessage = true;
      StartCoroutine(DisplayThoughtBubble(curTb.messages[0], curTb.displayOnLeft, curTb.closeable));
    }
    else
    {
      if (curTb.displayForTime)
      {

        for (int i = 0; i < curTb.messages.Length; i++)
        {
          displayingMessage = true;
          float startTime = Time.time;
          // Input is disabled for every message, or only for the first when
          // disableInputOnlyOnFirstMessage is set. The display-time length here is not scaled by
          // speed: 5 s plus four 0.3 s fades gives 6.2 s.
          if (i == 0 || !curTb.disableInputOnlyOnFirstMessage)
          { 
            if (curTb.disableInputForDisplayTime)
            {
              curTb.CheckDisableInput(curTb.displayTimes[i] + tbFadeTime * 4);
            }
            else
            {
              curTb.CheckDisableInput(curTb.inputDisableTime);
            } 
          }
          

          // A random side per message takes precedence over alternating.
          if (curTb.randomiseEachMessage)
          {
            curTb.displayOnLeft = Utilities.RandomBool();
          }
          else if (curTb.alternateEachMessage)
          {
            curTb.displayOnLeft = !curTb.displayOnLeft;
          }

          // An empty message shows no bubble but still waits its display time, so a sequence can
          // hold a pause or play an animation without text.
          if (curTb.messages[i] != string.Empty)
          { 
            StartCoroutine(DisplayThoughtBubble(curTb.messages[i], curTb.displayOnLeft, curTb.closeable));
          }
          
          // An animation plays only when syncing is on and this index has a non-empty name.
          if (curTb.syncToAnims && curTb.animNames.Length > i && curTb.animNames[i] != null && curTb.animNames[i] != string.Empty)
          {
            PlayerAnimationBeh.PAM.PlayAnimation(curTb.animNames[i], curTb.animLayer);
          }
        
          float disTime = 0f;
          disTime = curTb.displayTimes[i] * (1f / OptionsMan.OM.thoughtBubbleSpeed);

          if (curTb.messages[i] != string.Empty)
          { 
            // The wait ends early when displayingMessage is cleared, for example by tapping the
            // bubble closed. The bubble then fades out, and the fade is waited out before the next
            // message.
            while (displayingMessage && Time.time - startTime < disTime)
            {
              yield return 0;
            }

            HideThoughtBubble(false);
            yield return new WaitForSeconds(tbFadeTime);
            if (curTb.delayAfterTb)
            {
              // With delayAfterTb set, delayTimes is indexed like messages and is not scaled by
              // speed.
              yield return new WaitForSeconds(curTb.delayTimes[i]);
            }
          }
          else
          {
            yield return new WaitForSeconds(disTime);
          }
          if (i == curTb.messages.Length - 1 && curTb.syncToAnims && curTb.resetAnimAfterLastMessage)
          {
            PlayerAnimationBeh.PAM.PlayAnimation("StartState", curTb.animLayer);
          }

        }
        // Runs once after the whole sequence, not once per message.
        if (curTb.triggerFinIntroAfterDisplay)
        {
          PlayerAnimationBeh.PAM.FinishedIntroAnimation();
        }

      }
    }

  }

  /// <summary>
  /// Sets the text, waits until the end of the frame, then sizes the bubble from the text rects, so
  /// the sizes read include changes made to those rects during the frame. The fade-in handle is
  /// stored so it can be cancelled.
  /// </summary>
  private IEnumerator DisplayThoughtBubble(string message, bool left, bool closeable)
  {
    SetThoughtBubbleText(message);
    yield return new WaitForEndOfFrame();
    SetThoughtBubbleTrans();
    tbVisibleChangeCo = SetThoughBubbleVisible(left, closeable);
    StartCoroutine(tbVisibleChangeCo);
  }

  /// <summary>
  /// Each NEWLINE in a message becomes a line break, and every text gets the same message. The
  /// width depends on the length after those breaks are inserted. Example: with tbLargeChars 20, a
  /// 25-character message gets width 140 and a 12-character one gets 100. Height is left unchanged.
  /// </summary>
  private void SetThoughtBubbleText(string message)
  {
    message = message.Replace("NEWLINE", "\n");
    foreach (TextMeshProUGUI text in tbTexts)
    {
      text.text = message;
    }
    foreach (RectTransform rt in tbTextRects)
    {
      rt.anchoredPosition = Vector3.zero;
      float newWidth;
      if (message.Length > tbLargeChars)
      {
        newWidth = tbLargeWidth;
      }
      else
      {
        newWidth = tbSmallWidth;
      }
      rt.sizeDelta = new Vector2(newWidth, rt.sizeDelta.y);
    }
  }

  /// <summary>
  /// Each bubble is paired with the text rect at the same index, so tbTextRects needs at least as
  /// many entries. Example: a text of 140 by 20 is raised to the 30 minimum, buffered to 180 by 70,
  /// and placed at (-90 + 10, 35 + 10) = (-80, 45).
  /// </summary>
  private void SetThoughtBubbleTrans()
  {

    for (int i = 0; i < tbBubbleRects.Length; i++)
    {
      Vector2 textRect = tbTextRects[i].sizeDelta;
      
      if (textRect.y < tbMinHeight)
      {
        textRect = new Vector2(textRect.x, tbMinHeight);
      }
      
      textRect = new Vector2(textRect.x + tbWidthBuffer, textRect.y + tbHeightBuffer);
      
      tbBubbleRects[i].sizeDelta = textRect;
      
      float newX = (textRect.x * -0.5f) + tbXOffset;
      float newY = (textRect.y * 0.5f) + tbYOffset;
      float newZ = 0f;
      
      tbBubbleRects[i].anchoredPosition = new Vector3(newX, newY, newZ);
    }

  }

  /// <summary>
  /// Fades only the chosen side's two groups from 0 to 1 over tbFadeTime, starting from 0 whatever
  /// the current alpha is. Afterwards the bubble becomes clickable if it is closeable.
  /// </summary>
  private IEnumerator SetThoughBubbleVisible(bool left, bool closeable)
  {
    float frac = 0f;
    float startTime = Time.time;

    if (left)
    {
      while (tbLeftCanvasGroup.alpha != 1f)
      {
        frac = (Time.time - startTime) / tbFadeTime;
        tbLeftCanvasGroup.alpha = Mathf.Lerp(0f, 1f, frac);
        tbLeftBubbleCanvasGroup.alpha = Mathf.Lerp(0f, 1f, frac);
        yield return null;
      }
    }
    else
    {
      while (tbRightCanvasGroup.alpha != 1f)
      {
        frac = (Time.time - startTime) / tbFadeTime;
        tbRightCanvasGroup.alpha = Mathf.Lerp(0f, 1f, frac);
        tbRightBubbleCanvasGroup.alpha = Mathf.Lerp(0f, 1f, frac);
        yield return null;
      }
    }

    if (closeable)
    {
      SetThoughtBubbleInteractable(true);
    }
  }

  /// <summary>
  /// Cancels the trigger's pending message, stops the sequence and the latest fade-in, then hides
  /// the bubble either at once or with a fade.
  /// </summary>
  public void CancelAllThoughtBubbles(bool immediate)
  {
    if (curTb != null)
    {
      curTb.CancelDelayedMessage();
    }

    if (tbCo != null)
    {
      StopCoroutine(tbCo);
    }
    if (tbVisibleChangeCo != null)
    {
      StopCoroutine(tbVisibleChangeCo);
    }
    
    HideThoughtBubble(immediate);
  }

  /// <summary>
  /// An immediate hide zeroes all four groups; otherwise HideThoughtBubbleCo fades them. In both
  /// cases curTb first gets a chance to cancel any disabled input.
  /// </summary>
  public void HideThoughtBubble(bool immediately)
  {
    if (curTb != null)
    {
      curTb.CheckCancelInputDisabled();
    }    

    if (immediately)
    {
      tbLeftCanvasGroup.alpha = 0f;
      tbRightCanvasGroup.alpha = 0f;
      tbLeftBubbleCanvasGroup.alpha = 0f;
      tbRightBubbleCanvasGroup.alpha = 0f;
      displayingMessage = false;
    }
    else
    {
      StartCoroutine(HideThoughtBubbleCo());
    }
  }

  /// <summary>
  /// Clears displayingMessage and interactivity at the start rather than after the fade, so a
  /// waiting sequence moves on at once. The sides fade one after the other. A side already at 0 is
  /// skipped, but a partly visible one restarts from 1.
  /// </summary>
  private IEnumerator HideThoughtBubbleCo()
  {
    displayingMessage = false;
    SetThoughtBubbleInteractable(false);

    float frac = 0f;
    float startTime = Time.time;
    
    while (tbLeftCanvasGroup.alpha != 0)
    {
      frac = (Time.time - startTime) / tbFadeTime;
      tbLeftCanvasGroup.alpha = Mathf.Lerp(1f, 0f, frac);
      tbLeftBubbleCanvasGroup.alpha = Mathf.Lerp(1f, 0f, frac);
      yield return null;
    }
    startTime = Time.time;
    
    while (tbRightCanvasGroup.alpha != 0)
    {
      frac = (Time.time - startTime) / tbFadeTime;
      tbRightCanvasGroup.alpha = Mathf.Lerp(1f, 0f, frac);
      tbRightBubbleCanvasGroup.alpha = Mathf.Lerp(1f, 0f, frac);
      yield return null;
    }
  }

  /// <summary>
  /// ignoreParentGroups follows the same flag, so an interactive bubble takes input even when a
  /// parent CanvasGroup blocks it.
  /// </summary>
  public void SetThoughtBubbleInteractable(bool state)
  {
    foreach (CanvasGroup cg in tbBubbleCanvasGroups)
    {
      cg.blocksRaycasts = state;
      cg.interactable = state;
      cg.ignoreParentGroups = state;
    }
  }

  public void TapToCloseThoughtBubble()
  {
    HideThoughtBubble(false);
  }

  /// <summary>
  /// True only when no bubble is showing and the tutorial controller reports no tutorial.
  /// </summary>
  public bool FreeToDisplayThoughtBubble()
  {
    if (!displayingMessage && !tuteCon.ShowingTutorial)
    {
      return true;
    }
    return false;
  }

  #endregion

  public void DisplayCredits()
  {
    StartCoroutine(DisplayCreditsCo());
  }

  /// <summary>
  /// Each CanvasGroup under creditsParent, including the parent's own, is shown in turn, and each
  /// needs a CreditTextBeh for its hold time. Example with the defaults and a 3 s hold: 2 s
  /// pre-delay, then per credit a 0.5 s gap, 0.5 s in, 3 s hold and 0.5 s out, so one credit ends
  /// at 6.5 s. The theme then fades over 2 s before the main menu loads.
  /// </summary>
  private IEnumerator DisplayCreditsCo()
  {
    CanvasGroup[] creditCGs = creditsParent.GetComponentsInChildren<CanvasGroup>();
    foreach (CanvasGroup cg in creditCGs)
    {
      cg.alpha = 0f;
    }

    creditPanel.SetActive(true);

    yield return new WaitForSeconds(preCreditDelay);

    foreach (CanvasGroup cg in creditCGs)
    {
      yield return new WaitForSeconds(delayBetweenCredits);

      float startTime = Time.time;

      while (cg.alpha != 1f)
      {
        float frac = (Time.time - startTime) / creditFadeInTime;
        cg.alpha = Mathf.Lerp(0f, 1f, frac);
        yield return null;
      }

      float displayTime = cg.gameObject.GetComponent<CreditTextBeh>().displayTime;

      yield return new WaitForSeconds(displayTime);

      startTime = Time.time;

      while (cg.alpha != 0f)
      {
        float frac = (Time.time - startTime) / creditFadeOutTime;
        cg.alpha = Mathf.Lerp(1f, 0f, frac);
        yield return null;
      }
    }

    AudioMan.AM.FadeOutMainTheme(postCreditDelay);

    yield return new WaitForSeconds(postCreditDelay);

    GameMan.GM.ReturnToMainMenu();
  }

}
