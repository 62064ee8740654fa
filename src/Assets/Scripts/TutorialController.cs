using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// tutePanels, tuteStateNames, tuteTextArr and tuteTextPanelSizes are parallel arrays indexed by
/// tutorial index; the latter three must be at least as long as tutePanels.
/// </summary>
public class TutorialController : MonoBehaviour {


	public bool ShowingTutorial {
		get {
			return this.showingTutorial;
		}
	}

	public string[] tuteTextArr;

	/// <summary>
	/// Alpha change per second, applied with deltaTime: 0.1 makes a full fade take about 10
	/// seconds.
	/// </summary>
	public float fadeIncr = 0.1f;

	public GameObject[] tutePanels;
	public string[] tuteStateNames;

	public float[] tuteTextPanelSizes;
	public float charSizeMulti = 10f;


	/// <summary>
	/// Rebuilt from tutePanels in Initialise; values set in the inspector are replaced.
	/// </summary>
	public CanvasGroup[] canvasGroups;

	public Animator anim;
	public Text tuteText;
	public CanvasGroup tuteBGCanvas;
	public CanvasGroup tuteTextCanvas;
	public CanvasGroup tutePromptCanvas;

	private int curTutorialIndex;
	private bool showingTutorial;
	private bool initialised;

	void Awake() {
		if ( !this.initialised ) {
			this.Initialise ();
		}
	}


	private void Initialise() {
		if (!this.initialised) {

			// tuteText must carry a CanvasGroup; this overwrites any assigned tuteTextCanvas.
			this.tuteTextCanvas = this.tuteText.gameObject.GetComponent<CanvasGroup> ();
			this.tuteTextCanvas.alpha = 0;

			this.canvasGroups = new CanvasGroup[tutePanels.Length];

			for ( int i = 0; i < tutePanels.Length; i++ ) {
				this.canvasGroups[i] = tutePanels[i].GetComponent<CanvasGroup>();
				this.canvasGroups[i].alpha = 0;

				// Turns NEWLINE markers into line breaks; the initialised flag keeps this from
				// running twice.
				this.tuteTextArr[i] = this.tuteTextArr[i].Replace("NEWLINE", "\n");
			}

			// Must follow the loop, because CloseAllTutorial uses canvasGroups.
			CloseAllTutorial ();

			this.initialised = true;
		}
	}

	//Check if a tutortial needs to be shown and if so, display it.
	public void CheckTutorial() {
		if ( !this.initialised ) {
			this.Initialise ();
		}

		if ( GameMan.GM.isTutorial ) {
			this.StartTurtorial ();
			// Set after StartTurtorial because its CloseAllTutorial call turns these off.
			this.tutePromptCanvas.blocksRaycasts = true;
			this.tutePromptCanvas.interactable = true;
		}
		else {
			this.CloseAllTutorial();
		}
	}


	//Functionality used to display the first tutorial.
	public void StartTurtorial() {
		HUDMan.HM.SetDisplayGameTime (false);
		this.DisplayTutorialImmediate (0);
	}


	//Show the tutorial panel with type of tuteIndex (numbered)
	public void DisplayTutorialImmediate( int tuteIndex ) {
			
		HUDMan.HM.CancelAllThoughtBubbles (false);
		// Resets every panel and alpha first, so only the chosen panel is shown afterwards.
		this.CloseAllTutorial ();

		this.curTutorialIndex = tuteIndex;
		this.showingTutorial = true;

		this.tuteTextCanvas.alpha = 1.0f;
		this.tutePromptCanvas.alpha = 1.0f;
		this.tuteBGCanvas.alpha = 1.0f;

		this.canvasGroups [tuteIndex].alpha = 1f;
		this.SetTuteText ();


		for (int i = 0; i < this.tutePanels.Length; i++) {

			if (i == tuteIndex) {
				tutePanels [i].SetActive (true);
				// Restarts the panel's animation state from normalized time 0.
				this.anim.Play (this.tuteStateNames [i], -1, 0f);
			} 
			else {
				tutePanels [i].SetActive (false);
			}
		}
	}

    //Call coroutine to display tutorial panel based upon integer value.
	public void DisplayTutorial( int tuteIndex ) {
		
		StartCoroutine (DisplayTuteCo( tuteIndex ));
	}

	//Display a tutorial panel based upon the integer value.
	//If a tutorial panel is already open, close it first.
	private IEnumerator DisplayTuteCo( int tuteIndex ) {
		HUDMan.HM.CancelAllThoughtBubbles (false);
		this.tutePromptCanvas.interactable = false;


		//If already showing a tutorial panel, close it first.
		if ( this.showingTutorial ) {
			// Fades the current panel and text to zero before switching.
			while ( this.canvasGroups[ this.curTutorialIndex ].alpha > 0 ) {
				this.canvasGroups [ this.curTutorialIndex ].alpha -= this.fadeIncr * Time.deltaTime;
				this.tuteTextCanvas.alpha -= this.fadeIncr * Time.deltaTime;
				yield return 0;
			}
		}


		//Show the new tutorial panel.
		this.curTutorialIndex = tuteIndex;
		this.SetTuteText ();
		// The new panel starts transparent; text, prompt and background continue from their
		// current alpha.
		this.canvasGroups [this.curTutorialIndex].alpha = 0;

		for ( int i = 0; i < this.tutePanels.Length; i++ ) {
			
			if ( i == tuteIndex ) {
				tutePanels [i].SetActive (true);
			this.anim.Play (this.tuteStateNames[i], -1, 0f);
			}
			else {
				tutePanels [i].SetActive (false);
			}
		}

		while ( canvasGroups[tuteIndex].alpha < 1f ) {
			this.canvasGroups [ tuteIndex ].alpha += this.fadeIncr * Time.deltaTime;
			this.tuteTextCanvas.alpha += this.fadeIncr * Time.deltaTime;
			this.tutePromptCanvas.alpha += this.fadeIncr * Time.deltaTime;
			this.tuteBGCanvas.alpha += this.fadeIncr * Time.deltaTime;
			yield return 0;
		}

		// The prompt becomes clickable only after the fade-in finishes.
		this.tutePromptCanvas.interactable = true;
		this.showingTutorial = true;
	}

	//Starts coroutine that close the active tutorial panel.
	public void CloseActiveTutorial() {
		StartCoroutine ( this.CloseActiveTuteCo ());
	}

	//Closes the active open tutorial panel
	private IEnumerator CloseActiveTuteCo() {
		this.tutePromptCanvas.interactable = false;

		// The prompt stays non-interactable during the fade, so it cannot start another close
		// meanwhile.
		while (this.canvasGroups[this.curTutorialIndex].alpha > 0) {
			this.canvasGroups [this.curTutorialIndex].alpha -= this.fadeIncr * Time.deltaTime;
			this.tuteTextCanvas.alpha -= this.fadeIncr * Time.deltaTime;
			this.tutePromptCanvas.alpha -= this.fadeIncr * Time.deltaTime;
			this.tuteBGCanvas.alpha -= this.fadeIncr * Time.deltaTime;
			yield return 0;
		}

		this.tutePanels [this.curTutorialIndex].SetActive (false);
		this.tutePromptCanvas.interactable = true;

		this.showingTutorial = false;
	}

	//Called by game manager to close the open tutorial panel.
	public void CloseAllTutorial() {	

		this.tutePromptCanvas.blocksRaycasts = false;
		this.tutePromptCanvas.interactable = false;

		for (int i = 0; i < this.tutePanels.Length; i++) {
			this.tutePanels[i].SetActive (false);
			this.canvasGroups[i].alpha = 0;
			this.tuteTextCanvas.alpha = 0;
		}

		this.tuteTextCanvas.alpha = 0;
		this.tutePromptCanvas.alpha = 0;
		this.tuteBGCanvas.alpha = 0;
		this.showingTutorial = false;
	}

	//Close the open tutorial when the prompt panel is clicked
	public void ClosePromptPressed() {
		this.CloseActiveTutorial ();
	}

	//Set the text for the open tutorial panel based upon the index from the string array
	private void SetTuteText() {

		RectTransform rt = this.tuteText.gameObject.GetComponent<RectTransform>();
		string tutstring = this.tuteTextArr[this.curTutorialIndex];

		// Width comes from tuteTextPanelSizes for the current index; height is kept.
		rt.sizeDelta = new Vector2 (this.tuteTextPanelSizes[this.curTutorialIndex], rt.sizeDelta.y );
		this.tuteText.text = tutstring;

	}
}
