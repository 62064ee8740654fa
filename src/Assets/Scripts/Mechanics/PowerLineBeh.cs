/*
 * Tints a power line's sprite with one of four colours. SetState uses the on and off colours, the
 * timer methods use the timer colours, and all of them share one state flag.
 */
using UnityEngine;

public class PowerLineBeh : MonoBehaviour {
	public Color onColor;
	public Color offColor;
	public Color timerOnColor;
	public Color timerOffColor;
	
	private bool state = true;
	
	void Start () {
		
	}
	
	public void SetState(bool newState) {
		if (newState) {
			TurnOn();
		} else {
			TurnOff();
		}
	}
	
	/// <summary>
	/// Flips the shared flag but always uses the timer colours, so a toggle after SetState(false)
	/// shows timerOnColor.
	/// </summary>
	public void ToggleColor() {
		if (!state) {
			TimerTurnOn();
		} else {
			TimerTurnOff();
		}
	}
	
	public void SetTimerState(bool newState) {
		if (newState) {
			TimerTurnOn();
		} else {
			TimerTurnOff();
		}
	}
	
	private void TimerTurnOn() {
		state = true;
		gameObject.GetComponent<SpriteRenderer>().color = timerOnColor;
	}
	
	private void TimerTurnOff() {
		state = false;
		gameObject.GetComponent<SpriteRenderer>().color = timerOffColor;
	}
	
	private void TurnOn() {
		state = true;
		gameObject.GetComponent<SpriteRenderer>().color = onColor;
	}
	
	private void TurnOff() {
		state = false;
		gameObject.GetComponent<SpriteRenderer>().color = offColor;
	}
}
