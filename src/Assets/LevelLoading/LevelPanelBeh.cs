/*
 * Drives one level-select panel: menu code configures it through the public setters, and
 * ButtonPressed acts on the state they leave behind. Tutorial, finale and IAP flags must be set
 * before the other setters, because SetName, SetLocked, SetTime, SetStars and SetCollectables
 * branch on them and SetRequiredStars does nothing once the IAP flag is set. SetLevelIndex must
 * come before SetTime, which looks up the dev time by index. SetName must come before
 * SetCollectables, which builds its save keys from the stored name. Once SetTime starts it, a
 * coroutine keeps cycling the best and dev times for as long as the panel runs it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LevelPanelBeh : MonoBehaviour 
{
	/// <summary>
	/// Starts true, so a panel that never goes through SetLocked(false) only plays the inactive
	/// sound when pressed.
	/// </summary>
	private bool levelLocked = true;
	
	public Sprite lockedSprite;
	public Sprite unlockedSprite;
	public Sprite dollarSprite;

	public Image glowOutline;
	public Image iconImage;
	public Image symbol;
	
	public Text levelNumber;
	public Text levelName;
	public Text subtitleText;

	public Text timeText;
	
	public Text numStarsNeeded;
	
	public Image completeStar;
	public Image deathStar;
	public Image timeStar;
	
	public Sprite starSprite;
	public Sprite noStarSprite;
	
	public GameObject reqStarsElement;
	
	public Color lockedColor;
	public Color unlockedColor;

	public GameObject collectablesPanel;
	public Text camerasCollectedText;
	public Text slimesCollectedText;

	/// <summary>
	/// These totals appear after the slash in SetCollectables; the finale pair replaces the
	/// per-level pair when isFinale is set.
	/// </summary>
	public const int CAMERAS_PER_LEVEL = 3;
	public const int SLIMES_PER_LEVEL = 4;
	public const int CAMERAS_IN_FINALE = 2;
	public const int SLIMES_IN_FINALE = 1;

	/// <summary>
	/// Prefix for the save keys read in SetCollectables. Until SetName runs it is null, which
	/// string concatenation treats as empty, so the keys are then the bare tags.
	/// </summary>
	private string levelNameForFiles;

	private int levelIndex;

	private bool isTutorial;
	private bool isFinale;
	/// <summary>
	/// Only SetStars sets this to true, when the first star is earned or the tutorial is saved as
	/// complete; nothing shown sets it back to false.
	/// </summary>
	private bool completed;
	/// <summary>
	/// Makes ButtonPressed open the purchase panel and turns SetRequiredStars into a no-op.
	/// </summary>
	private bool isIAPTrigger;

	private bool initialised;
	
	public bool IsTutorial
	{
		get { return isTutorial; }
	}
	
	public bool Completed
	{
		get { return completed; }
	}
	
	public bool LevelLocked
	{
		get { return levelLocked; }		
	}


	//For timeText
	private string bestTimeString = string.Empty;
	private string devTimeString = string.Empty;
	public float textFadeOutTime = 0.4f;
	public float textFadeInTime = 0.6f;
	public float bestTimeDisTime = 2.5f;
	public float devTimeDisTime = 2f;
	private System.Collections.IEnumerator timeTextIEnum;
	public CanvasGroup timeTextCG;

	
	private void Start() 
	{
		Initialise();
	}
	
	/// <summary>
	/// Only marks the panel as initialised; the setters call it first so that the flag is set
	/// whatever their call order.
	/// </summary>
	private void Initialise()
	{
		if (!initialised)
		{
			initialised = true;
		}
	}
	
	public void SetTutorialLevel()
	{
		isTutorial = true;
	}

	public void SetFinaleLevel()
	{
		isFinale = true;
	}
	
	public void SetName(string name, int nameIndex)
	{
		Initialise();
		
		levelNameForFiles = name;
		
		if (isTutorial)
		{
			levelName.text = "Introduction";
		}
		else if (isFinale)
		{
			levelName.text = "Finale";
		}
		else
		{	
			// nameIndex is both the lookup into levelNames and the number shown, e.g. index 3
			// holding "Docks" displays "3. Docks".
			if (MenuHUDMan.MHM.levelNames[nameIndex] != null)
			{
				string newText = nameIndex.ToString() + ". " + MenuHUDMan.MHM.levelNames[nameIndex];

				levelName.text = newText;
			}
			else
			{
				levelName.text = "MISSING NAME";
			}
		}
	}
	
	public void SetLocked(bool locked)
	{
		Initialise();
		
		levelLocked = locked;
		
		if (locked)
		{
			glowOutline.color = lockedColor;
			subtitleText.text = "Locked";
			symbol.sprite = lockedSprite;
			// A locked panel hides all three stars; unlocking does not show them again, which is
			// left to SetStars.
			SetStarsActive(false);
		}
		else
		{
			glowOutline.color = unlockedColor;
			subtitleText.text = string.Empty;
			symbol.sprite = unlockedSprite;
			reqStarsElement.SetActive(false);

			if (isFinale)
			{
				// The finale overrides the empty subtitle that any other unlocked panel gets.
				subtitleText.text = "The End";
			}
		}
	}
	
	public void SetIAPTrigger()
	{
		Initialise();
		
		isIAPTrigger = true;
		subtitleText.text = "Unlock Full Game";
		subtitleText.text = subtitleText.text.Replace("NEWLINE", "\n");
		symbol.sprite = dollarSprite;
		SetStarsActive(false);
	}
	
	public void SetIcon(Sprite newIcon)
	{
		Initialise();
		
		iconImage.sprite = newIcon;
	}
	
	public void SetLevelIndex(int index)
	{
		levelIndex = index;
	}

	
	public void SetTime(float bestTime)
	{
		// Both strings are built even when nothing will be shown, so the coroutine can swap
		// between them later.
		bestTimeString = "Best: " + Utilities.FormatTime(bestTime);

		devTimeString = "Dev: " + MenuMan.MM.getDevTime(levelIndex);

		// A best time of exactly 0f, a tutorial or a finale clears the text and starts no
		// coroutine.
		if (bestTime == 0f || isTutorial || isFinale)
		{
			timeText.text = string.Empty;
		}
		else
		{
			//Show time
			timeTextIEnum = FadeTimeTextCo();
			StartCoroutine(timeTextIEnum);
		}
	}



	/// <summary>
	/// Loops forever: best time fades in, holds for bestTimeDisTime, fades out, then the dev time
	/// does the same with devTimeDisTime. With the defaults, one cycle takes 0.6+2.5+0.4+0.6+2+0.4
	/// = 6.5 seconds.
	/// </summary>
	private System.Collections.IEnumerator FadeTimeTextCo()
	{
		timeText.text = bestTimeString;

		timeTextCG.alpha = 0f;

		float startTime = Time.time;
		float frac = 0f;

		while (true)
		{
			timeText.text = bestTimeString;
			
			//fade in
			startTime = Time.time;
			// Mathf.Lerp clamps its fraction to 0..1, so alpha lands on exactly 1 once frac
			// reaches 1 and the loop ends; e.g. 0.3 s into a 0.6 s fade gives 0.5.
			while (timeTextCG.alpha != 1f)
			{
				frac = (Time.time - startTime) / textFadeInTime;
				
				timeTextCG.alpha = Mathf.Lerp(0f,1f, frac);

				yield return null;
			}

			//leave for best Time
			yield return new WaitForSeconds(bestTimeDisTime);

			
			//fade out
			startTime = Time.time;
			while (timeTextCG.alpha != 0f)
			{
				frac = (Time.time - startTime) / textFadeOutTime;
				
				timeTextCG.alpha = Mathf.Lerp(1f,0f, frac);
				
				yield return null;
			}


			timeText.text = devTimeString;
			
			//fade in
			startTime = Time.time;
			while (timeTextCG.alpha != 1f)
			{
				frac = (Time.time - startTime) / textFadeInTime;
				
				timeTextCG.alpha = Mathf.Lerp(0f,1f, frac);

				yield return null;
			}

			//leave for dev Time
			yield return new WaitForSeconds(devTimeDisTime);


			//fade out
			startTime = Time.time;
			while (timeTextCG.alpha != 0f)
			{
				frac = (Time.time - startTime) / textFadeOutTime;
				
				timeTextCG.alpha = Mathf.Lerp(1f,0f, frac);
				
				yield return null;
			}

		}
	}
	


	
	/// <summary>
	/// Returns a one-based number: levelIndex 0 gives 1.
	/// </summary>
	public int GetLevelIndex()
	{
		return levelIndex + 1;
	}
	
	public void ButtonPressed()
	{
		if (isIAPTrigger)
		{
			MenuHUDMan.MHM.SetDisplayIAPPanel(true);
			AudioMan.AM.PlayMainUIButton();
		}
		else
		{
			if (!levelLocked)
			{
				AudioMan.AM.PlayMainUIButton();
				// The level request is offset by two from the stored index, e.g. levelIndex 0
				// requests 2.
				MenuHUDMan.MHM.RequestLoadLevel(levelIndex + 2);
			}
			else
			{
				AudioMan.AM.PlayUISound(AudioMan.AM.buttonInactive, AudioMan.AM.buttonInactiveVol);
			}
		}
	}
	
	public void SetRequiredStars(int reqStars)
	{
		// Skipped on the IAP panel so that its purchase subtitle and hidden stars stay as set.
		if (!isIAPTrigger)
		{
			Initialise();
			
			subtitleText.text = "   to unlock";

			reqStarsElement.SetActive(true);
		
			numStarsNeeded.text = reqStars.ToString();
		}
	}
	
	/// <summary>
	/// The array is read only for ordinary levels and needs at least three entries: complete, death
	/// and time stars. The tutorial ignores it and reads its saved completion flag instead; the
	/// finale hides all three stars.
	/// </summary>
	public void SetStars(bool[] earntStars)
	{
		Initialise();
		
		if (isTutorial)
		{
			completeStar.enabled = false;
			timeStar.enabled = false;
		
			string tutorialTag = Files.tutorialCompleteTag;

			// A missing key and a saved false both leave the empty star.
			if (Files.Exists(Files.levelDetails, tutorialTag))
			{
				if (Files.Load<bool>(Files.levelDetails, tutorialTag))
				{
					deathStar.sprite = starSprite;
                    completed = true;
				}
				else
				{
					deathStar.sprite = noStarSprite;
				}
			}
			else
			{
				deathStar.sprite = noStarSprite;
			}
		}
		else if (isFinale)
		{
			completeStar.enabled = false;
			deathStar.enabled = false;
			timeStar.enabled = false;
		}
		else
		{
			// Shows the stars again in case SetLocked(true) hid them earlier.
			SetStarsActive(true);
			
			if (earntStars[0])
			{
				completeStar.sprite = starSprite;
				completed = true;
			}
			else
			{
				completeStar.sprite = noStarSprite;
			}
			
			if (earntStars[1])
			{
				deathStar.sprite = starSprite;
			}
			else
			{
				deathStar.sprite = noStarSprite;
			}
			
			if (earntStars[2])
			{
				timeStar.sprite = starSprite;
			}
			else
			{
				timeStar.sprite = noStarSprite;
			}
		}
	}
	
	public void SetStarsActive(bool newState)
	{
		Initialise();
		
		completeStar.enabled = newState;
		deathStar.enabled = newState;
		timeStar.enabled = newState;
	}
	
	/// <summary>
	/// state only shows or hides the panel; the counts are still loaded and written to the texts
	/// either way.
	/// </summary>
	public void SetCollectables(bool state)
	{
		//Suppress or not
		if (state)
		{
			collectablesPanel.SetActive(true);
		}
		else
		{
			collectablesPanel.SetActive(false);
		}

		//Get cameras and slimes data
		//Camera
		int camerasCollected = 0;
		// Key is the level's file name plus the tag; a missing key leaves the count at 0.
		string fileTag = levelNameForFiles + Files.camerasDestTag;
		if (Files.Exists(Files.achievementProgress, fileTag))
		{	
			camerasCollected = Files.Load<int>(Files.achievementProgress, fileTag);
		}

		//Slimes
		int slimesCollected = 0;
        fileTag = levelNameForFiles + Files.slimesKilledTag;
		if (Files.Exists(Files.achievementProgress, fileTag))
		{	
			slimesCollected = Files.Load<int>(Files.achievementProgress, fileTag);
		}

		//Display
		if (!isFinale)
		{
			// e.g. 2 cameras and 1 slime display as "2/3" and "1/4".
			camerasCollectedText.text = camerasCollected.ToString() + "/" + CAMERAS_PER_LEVEL.ToString();
			slimesCollectedText.text = slimesCollected.ToString() + "/" + SLIMES_PER_LEVEL.ToString();
		}
		else
		{
			camerasCollectedText.text = camerasCollected.ToString() + "/" + CAMERAS_IN_FINALE.ToString();
			slimesCollectedText.text = slimesCollected.ToString() + "/" + SLIMES_IN_FINALE.ToString();
		}
	}
}
