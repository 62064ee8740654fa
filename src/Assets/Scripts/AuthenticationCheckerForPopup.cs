/*
 * Checks at most once every checkRate seconds whether the user is authenticated. Once they are, it
 * hides the authentication failure box.
 */
using UnityEngine;

public class AuthenticationCheckerForPopup : MonoBehaviour {

    public float checkRate = 1.0f;

    private float lastCheck;
    
    void Update () {
        if (Time.time - lastCheck > checkRate) {
            lastCheck = Time.time;
            if (SocialMan.SM.CheckUserAuthenticated()) {
                MenuHUDMan.MHM.SetDisplayAuthenticationFailureBox (false);
            }
        }
    }
}
