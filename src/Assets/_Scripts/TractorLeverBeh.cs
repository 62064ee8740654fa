using UnityEngine;

//This class is the small collider thing that's got the rigidbody and handles the force applied when the pickable object touches it.
public class TractorLeverBeh : MonoBehaviour
{

    public TractorSwitchBeh tractorSwitch;

    private void OnCollisionEnter2D(Collision2D col)
    {

        //if something is entering this switch, do the checks for whether it should start that interaction
        if (col.gameObject.tag == "Player")
        {
            // Players are read through the PlayerBeh singleton. Pickable-tagged objects must carry
            // PickableBeh.
            tractorSwitch.CheckPress(PlayerBeh.PB.LastVel);
        }
        else if (col.gameObject.tag == "Pickable")
        {
            tractorSwitch.CheckPress(col.gameObject.GetComponent<PickableBeh>().LastVel);
        }
    }

}
