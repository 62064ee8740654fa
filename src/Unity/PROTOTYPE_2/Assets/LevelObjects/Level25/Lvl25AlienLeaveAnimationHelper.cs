/*
 * Puts both aliens into their move-thrust state and turns their thrust left, then turns only the
 * first alien's eye left.
 */
using UnityEngine;

public class Lvl25AlienLeaveAnimationHelper : MonoBehaviour {

    public AlienAnimationHelper alien1Helper;
    public AlienAnimationHelper alien2Helper;

    public void SwitchAliensToMoveThrust() {
        alien1Helper.SwitchToMoveThrust();
        alien2Helper.SwitchToMoveThrust();
        alien1Helper.TriggerRotateThrustLeft();
        alien2Helper.TriggerRotateThrustLeft();
        alien1Helper.TriggerMoveEyeLeft();
    }

  
}
