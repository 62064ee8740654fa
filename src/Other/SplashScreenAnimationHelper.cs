/*
 * Plays splash-screen one-shot effects through the main camera's AudioSource, after applying any
 * saved master volume.
 */
using UnityEngine;

public class SplashScreenAnimationHelper : MonoBehaviour 
{
    public AudioClip slimeHit;
    public AudioClip slimeMove;

    public float slimeHitVol = 1f;
    public float slimeMoveVol = 1f;

    private AudioSource AS;
    private float masterVol = 1f;

    private void Start()
    {
        AS = Camera.main.gameObject.GetComponent<AudioSource>();

        if (PlayerPrefs.HasKey("MasterVolume"))
        {
            masterVol = PlayerPrefs.GetFloat("MasterVolume");
            // Sets the global listener volume, so it affects every sound, not just these.
            AudioListener.volume = masterVol;
        }
    }

    public void PlaySplashScreenBrainHitEffect()
    {
        AS.clip = slimeHit;
        AS.PlayOneShot(slimeHit, slimeHitVol);
    }

    public void PlaySplashScreenBrainMoveEffect()
    {
        AS.clip = slimeMove;
        AS.PlayOneShot(slimeMove, slimeMoveVol);
    }
}
