/*
 * Lets other code hide this object by calling Deactivate.
 */
using UnityEngine;

public class MenuCrusherBeh : MonoBehaviour {

    public void Deactivate () {
        gameObject.SetActive (false);
    }
}
