using UnityEngine;
using System.Collections;

//A thought bubble for the HUD: its messages and how HUDMan shows them.
//Shown when the player enters its trigger (once, kept across checkpoints
//through Save/Load), or when another script calls DisplayThoughtBubble.

public class ThoughtBubbleTrigger : MonoBehaviour {

    [Header ("Messages")]
    public string[] messages = new string[0];
    public float[] displayTimes = new float[0];
    public float[] delayTimes = new float[0];
    public string[] animNames = new string[0];
    public int animLayer;

    [Header ("Display Settings")]
    public bool randomiseSide;
    public bool displayOnLeft;
    public bool randomiseEachMessage;
    public bool alternateEachMessage;
    public bool displayAfterTime;
    public float displayDelay;
    public bool displayForTime = true;
    public bool displayWhileInTrigger;
    public bool hideConditionalMessageAfterTime;
    public bool closeable;
    public bool delayAfterTb;

    [Header ("Input Settings")]
    public bool disableInputForDisplayTime;
    public bool disableInputOnlyOnFirstMessage;
    public float inputDisableTime;

    [Header ("Animation Settings")]
    public bool syncToAnims;
    public bool resetAnimAfterLastMessage;
    public bool triggerFinIntroAfterDisplay;

    private bool triggered;
    private bool saved;
    private bool savedTriggered;
    private bool releaseInput;
    private IEnumerator hideCo;

    //Hand this thought bubble to the HUD, which shows its messages
    public void DisplayThoughtBubble() {
        HUDMan.HM.InitThoughtBubble (this);
    }

    void OnTriggerEnter2D (Collider2D col) {
        if (col.tag == "Player") {
            if (displayWhileInTrigger) {
                DisplayThoughtBubble ();
            } else if (!triggered) {
                triggered = true;
                DisplayThoughtBubble ();
            }
        }
    }

    void OnTriggerExit2D (Collider2D col) {
        if (col.tag == "Player" && displayWhileInTrigger && HUDMan.HM.curTb == this) {
            HUDMan.HM.CancelAllThoughtBubbles (false);
        }
    }

    //Hide the message shown while in the trigger after the given time
    public void DisableMessageAfterTime(float time) {
        CancelDelayedMessage ();
        hideCo = HideAfterTime (time * (1f / OptionsMan.OM.thoughtBubbleSpeed));
        StartCoroutine (hideCo);
    }

    IEnumerator HideAfterTime(float time) {
        yield return new WaitForSeconds (time);
        hideCo = null;
        if (HUDMan.HM.curTb == this) {
            HUDMan.HM.HideThoughtBubble (false);
        }
    }

    public void CancelDelayedMessage() {
        if (hideCo != null) {
            StopCoroutine (hideCo);
            hideCo = null;
        }
    }

    //Disable the player's input while the message shows (no time: leave input alone).
    //The hold runs on InputBeh, so whatever else takes or gives input (a death, the tube, a respawn, another hold) ends it.
    public void CheckDisableInput(float time) {
        if (time > 0f) {
            InputBeh.IB.SetInputEnabled (false);
            releaseInput = false;
            InputBeh.IB.StartCoroutine (HoldInput (time));
        }
    }

    IEnumerator HoldInput(float time) {
        float endTime = Time.time + time;
        while (Time.time < endTime && !releaseInput) {
            yield return null;
        }
        InputBeh.IB.SetInputEnabled (true);
    }

    //Give input back when the message is hidden, if this trigger's hold still stands
    public void CheckCancelInputDisabled() {
        releaseInput = true;
    }

    //Called by GameMan on reaching a checkpoint and on restarting from it
    public void Save() {
        savedTriggered = triggered;
        saved = true;
    }

    public void Load() {
        if (saved) {
            triggered = savedTriggered;
        }
    }
}
