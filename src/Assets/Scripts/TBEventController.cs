/*
 * Shows thought-bubble reactions to game events through a single ThoughtBubbleTrigger. The first
 * instance becomes the static TBEC. Each event method rolls its chance, and some also apply their
 * own cooldown. It then sets the bubble's animation name and calls DisplayRanMessage.
 * DisplayRanMessage applies a global cooldown, checks that the HUD is free and that the game is
 * not in the tutorial, then shows a random message. Each shown message is removed from its list,
 * so messages do not repeat. An event whose list is empty shows nothing more.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class TBEventController : MonoBehaviour {

    public static TBEventController TBEC;

    public ThoughtBubbleTrigger tb;
    public Animator playerAnim;

    public string diedAnimName;
    public string[] acidDeathMessages;
    public string[] fireDeathMessages;
    public string[] elecDeathMessages;

    public string respawnAnimName;
	public string[] respawnMessages;

    public string closeCallAnimName;
	public string[] closeCallMessages;

	public string camDestAnimName;
	public string[] camDestMessages;

	public string slimeDestAnimName;
	public string[] slimeDestMessages;

    public string energyPickupAnimName;
    public string[] energyPickupMessages;

    public float globalCD = 6.0f;

	public float minDisplayTime = 2.0f;
	public float maxDisplayTime = 4.0f;
	public float secondsPerChar = 0.075f;

	[Header ("Death Event Settings")]
	public float diedMessageChance = 1.0f;
	private LinkedList<string> acidDeathMessageList = new LinkedList<string>();
	private LinkedList<string> fireDeathMessageList = new LinkedList<string>();
    private LinkedList<string> elecDeathMessageList = new LinkedList<string>();

	[Header ("Respawn Event Settings")]
	public float respawnMessageChance = 1.0f;
	private LinkedList<string> respawnMessageList = new LinkedList<string>();

	[Header ("Close Call Event Settings")]
	public float closeCallMessageChance = 1.0f;
	public float minTimeBetweenCloseCallMessages = 5.0f;
	private LinkedList<string> closeCallMessageList = new LinkedList<string>();
	private float lastCloseCallMessage;

	[Header ("Camera Destroyed Event Settings")]
	public float camDestMessageChance = 1.0f;
	public float minTimeBetweenCameras = 10.0f;
	private LinkedList<string> camDestMessageList = new LinkedList<string>();
	private float lastCameraMessage;

	[Header ("Slime Squashed Event Settings")]
	public float slimeDestMessageChance = 1.0f;
	public float minTimeBetweenSlimes = 10.0f;
	private LinkedList<string> slimeDestMessageList = new LinkedList<string>();
	private float lastSlimeMessage;

    [Header ("Energy Pickup Message Settings")]
    public float energyPickupMessageChance = 1.0f;
    public float minTimeBetweenEnergyPickup = 20.0f;
    private LinkedList<string> energyPickupMessageList = new LinkedList<string>();
    private float lastEnergyPickupMessage;


    private float lastTB;

	private bool initialised;

	void Awake () {
        Initialise ();
	}

	void Initialise() {
        if (!initialised) {
            // Only the first instance is registered, and later instances do not replace it.
            if (TBEC == null) TBEC = this;
            if (tb == null) {
                Debug.LogError ("No ThoughtBubbleTrigger on playerś ThoughtBubbleEventController. Please assign in inspector");
            }

            // The inspector arrays are copied into linked lists, so that removing shown messages
            // leaves the arrays untouched.
            LoadIntoList (acidDeathMessages, acidDeathMessageList);
            LoadIntoList (fireDeathMessages, fireDeathMessageList);
            LoadIntoList (elecDeathMessages, elecDeathMessageList);
            LoadIntoList (respawnMessages, respawnMessageList);
            LoadIntoList (closeCallMessages, closeCallMessageList);
            LoadIntoList (camDestMessages, camDestMessageList);
            LoadIntoList (slimeDestMessages, slimeDestMessageList);
            LoadIntoList (energyPickupMessages, energyPickupMessageList);

            // The trigger gets one-slot arrays. Every event overwrites slot 0 of the messages,
            // display times and animation names before displaying.
            tb.messages = new string[1];
            tb.messages [0] = "Default Message";

            tb.displayTimes = new float[1];  // with default message time
            tb.displayTimes [0] = minDisplayTime;

            initialised = true;
            // With syncToAnims on, animNames[0] is set by each event method just before
            // DisplayRanMessage runs.
            tb.syncToAnims = true;
            tb.animNames = new string[1];

            InitialiseLists ();
        }
	}

	void InitialiseLists () {
	}

    // Display appropriate messages
    public void PlayerDied(DeathTypes fate) {
        if (ShouldDisplay (diedMessageChance)) {
            // The animation name is written before DisplayRanMessage, even when that call then
            // declines to show anything.
            tb.animNames[0] = diedAnimName;
            // Any other DeathTypes value shows no message.
            if (fate == DeathTypes.ACID) {
                DisplayRanMessage (acidDeathMessageList);
            } else if (fate == DeathTypes.FIRE) {
                DisplayRanMessage (fireDeathMessageList);
            } else if (fate == DeathTypes.ELEC) {
                DisplayRanMessage (elecDeathMessageList);
            }
        }
    }

    public void PlayerRespawn() {
        if (ShouldDisplay (respawnMessageChance)) {
            tb.animNames[0] = respawnAnimName;
            DisplayRanMessage (respawnMessageList);
		}
	}

	public void CloseCall() {
        // The cooldown check runs first, so the chance roll happens only after it passes.
        // lastCloseCallMessage is set even when DisplayRanMessage shows nothing, so a blocked
        // message still restarts this event's cooldown. CameraDestroyed, SlimeSquashed and
        // EnergyPickup follow the same pattern.
        if (Time.time - lastCloseCallMessage > minTimeBetweenCloseCallMessages && ShouldDisplay (closeCallMessageChance)) {
            tb.animNames[0] = closeCallAnimName;
            DisplayRanMessage (closeCallMessageList);
            lastCloseCallMessage = Time.time;
        }
	}

	public void CameraDestroyed() {
        if (Time.time - lastCameraMessage > minTimeBetweenCameras && ShouldDisplay (camDestMessageChance)) {
            tb.animNames[0] = camDestAnimName;
            DisplayRanMessage (camDestMessageList);
            lastCameraMessage = Time.time;
        }
	}

	public void SlimeSquashed() {
        if (Time.time - lastSlimeMessage > minTimeBetweenSlimes && ShouldDisplay (slimeDestMessageChance)) {
            tb.animNames[0] = slimeDestAnimName;
            DisplayRanMessage (slimeDestMessageList);
            lastSlimeMessage = Time.time;
        }
	}

    public void EnergyPickup() {
        if (Time.time - lastEnergyPickupMessage > minTimeBetweenEnergyPickup) {
            // No energy message is shown while animator layer 1 of the player is in the
            // Player_Danger state.
            if (!playerAnim.GetCurrentAnimatorStateInfo (1).IsName ("Player_Danger") && ShouldDisplay (energyPickupMessageChance)) {
                tb.animNames[0] = energyPickupAnimName;
                DisplayRanMessage (energyPickupMessageList);
                lastEnergyPickupMessage = Time.time;
            }
        }
    }


    bool ShouldDisplay(float chance) {
		// "Roll the dice"; do we want to display the message based on chance
		chance = Mathf.Clamp (chance, 0.0f, 1.0f);
		// The chance is clamped to the range 0 to 1, so a chance of 0 or less never displays.
		return Random.value < chance ?  true : false;
	}

	void DisplayRanMessage(LinkedList<string> messages) {
        // lastTB changes only when a bubble is actually shown, so a declined request does not
        // delay the next event.
        if (Time.time - lastTB > globalCD && HUDMan.HM.FreeToDisplayThoughtBubble () && ! GameMan.GM.isTutorial) { // Dont disp if already disped or during tutorial
			string message = "Default Event Message To Display, if this is visible something went wrong"; // A very exceptional default!
			// The integer Random.Range excludes its maximum, giving 0..Count-1. An empty list
			// falls through to the return below.
			int ranIndex = Random.Range (0, messages.Count);// Get random message from the list
			if (messages.Count > 0 && messages.ElementAt (ranIndex) != null) {
				message = messages.ElementAt (ranIndex);
				// Removing the shown text keeps the same line from appearing twice. Once the list
				// is empty, this event shows nothing more.
				messages.Remove (message);
			} else {
				return;
			}

			// For example, 40 characters at 0.075 s each gives 3.0 s, which lies inside the 2 to 4
			// s range. 10 characters gives 0.75 s, which is raised to 2 s.
			float displayTime = message.Length * secondsPerChar; // Display time based on message length
			displayTime = Mathf.Clamp (displayTime, minDisplayTime, maxDisplayTime);

			tb.messages[0] = message;
			tb.displayTimes[0] = displayTime;
			tb.DisplayThoughtBubble();

			lastTB = Time.time;
		}
	}

	void LoadIntoList(string[] arr, LinkedList<string> list) {
		foreach (string val in arr) {
			list.AddLast (val);
		}
	}

	void RemoveFromList(int index) {
	}
}
