/*
 * Starts a looping positional fan sound at Start. It plays at full volume within soundRadius and
 * fades linearly out to soundRadius × soundOuterRadiusMulti.
 */
using UnityEngine;

public class FanAudioBeh : MonoBehaviour
{
    AudioSource AS;
    public float soundRadius = 4;
    public float soundOuterRadiusMulti = 5;

    void Start()
    {
        AS = gameObject.AddComponent<AudioSource>();
        AS.loop = true;
        AS.playOnAwake = false;
        AS.clip = AudioMan.AM.fan;
        AS.volume = AudioMan.AM.fanVol;
        AS.spatialBlend = 1;
        AS.rolloffMode = AudioRolloffMode.Linear;
        AS.minDistance = soundRadius;
        AS.maxDistance = soundRadius * soundOuterRadiusMulti;
        AS.Play();
    }
}
