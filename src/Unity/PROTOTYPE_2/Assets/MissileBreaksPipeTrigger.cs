/*
 * Turns a missile hit into a broken pipe event. The first collider tagged Missile disables the
 * trigger, swaps the gas chamber for its broken version, spawns an acid torrent, plays the
 * explosions with jittered gaps, then raises the acid, makes the water surface rougher and turns
 * the alarms on. Once Save has been called, Load undoes all of that at once. After loadDelay it
 * undoes it again, which also clears any event that retriggered in between, and forwards Load to
 * otherObjsToDelayLoad. SetState(false) spawns a new missile copy under a shared ProjectileParent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissileBreaksPipeTrigger : MonoBehaviour {

    public float delayBetweenExplosions = 0.1f;
    public float delayVar = 0.05f;
    public float surfaceWaveVel = 0.5f;
    public float acidRiseDelay = 1.0f;
    public float soundRadius = 4;
    public float soundOuterRadiusMulti = 5;
    public float loadDelay = 1.75f;

    public CircleCollider2D col;
    public GameObject missile;
    public Transform missileLoc;
    public Transform acidLoc;
    public GameObject alarmParent;
    public GameObject brokenGasChamber;
    public GameObject normalGasChamber;
    public GameObject acidTorrent;
    public GameObject movingAcid;
    public GameObject[] otherObjsToDelayLoad;
    public Water2DTool.Water2D_Simulation waterSim;
    public ParticleSystem[] explosions;

    private GameObject acidTorrentCopy;
    private float startingSurfaceWavesMaxMin;
    private AudioSource AS;
    private GameObject projectileParent;
       /// <summary>
       /// Holds the last started TriggerEvent instance, so Load can stop that exact coroutine.
       /// </summary>
       private IEnumerator triggerEventCo;

    private bool saved;

    void Awake() {
        missile.transform.position = missileLoc.position;
        startingSurfaceWavesMaxMin = waterSim.maxVelocity;
        brokenGasChamber.SetActive(false);
        movingAcid.SendMessage("SetState", false, SendMessageOptions.DontRequireReceiver);
        // An instance is stored even before any hit, so StopCoroutine in Load always receives a
        // coroutine reference.
        triggerEventCo = TriggerEvent();

        AS = gameObject.AddComponent<AudioSource>();
        AS.loop = false;
        AS.playOnAwake = false;
        AS.spatialBlend = 1;
        AS.rolloffMode = AudioRolloffMode.Linear;
        AS.minDistance = soundRadius;
        AS.maxDistance = soundRadius * soundOuterRadiusMulti;

        // Every instance parents its missiles under the same tagged object, which the first one
        // creates if none exists.
        if (GameObject.FindGameObjectWithTag("ProjectileParent") != null) {
            projectileParent = GameObject.FindGameObjectWithTag("ProjectileParent");
        } else {
            projectileParent = new GameObject("ProjectileParent");
            projectileParent.tag = "ProjectileParent";
        }
    }

    void OnTriggerEnter2D(Collider2D col) {
        if (col.tag == "Missile") {
            // A fresh enumerator is needed each time, because a finished one cannot be restarted.
            triggerEventCo = TriggerEvent();
            StartCoroutine(triggerEventCo);
        }
    }

    public void SetState(bool newState) {
        if (!newState) {
            GameObject go = Instantiate(missile, missileLoc.transform.position, Quaternion.identity);            
            go.transform.SetParent(projectileParent.transform);
            go.SetActive(true);
        }
    }

    IEnumerator TriggerEvent() {
        // Disabling the collider prevents a second hit from restarting the event. Only Load or
        // loadCorroutine re-enable it.
        col.enabled = false;
        normalGasChamber.SetActive(false);
        brokenGasChamber.SetActive(true);
        acidTorrentCopy = Instantiate(acidTorrent, acidLoc.position, Quaternion.identity);
        acidTorrentCopy.transform.SetParent(transform);

        for (int i = 0; i < explosions.Length; i++) {
            explosions[i].Play(true);
            AS.PlayOneShot(AudioMan.AM.mineExplosion, AudioMan.AM.mineExplosionVol);
            // With 0.1 and 0.05, each gap falls between 0.05 and 0.15 seconds.
            yield return new WaitForSeconds(delayBetweenExplosions + Random.Range(-delayVar, delayVar));
        }

        yield return new WaitForSeconds(acidRiseDelay);
        movingAcid.SendMessage("SetState", true, SendMessageOptions.DontRequireReceiver);
        // The stored starting maxVelocity is restored on load, with minVelocity set to its
        // negative.
        waterSim.maxVelocity = surfaceWaveVel;
        waterSim.minVelocity = -surfaceWaveVel;
        alarmParent.BroadcastMessage("SetState", true, SendMessageOptions.DontRequireReceiver);
        yield return 0;
    }

    public void Save() {
        saved = true;
    }

    /// <summary>
    /// Does nothing until Save has been called. saved is never cleared, so each later Load resets
    /// the event.
    /// </summary>
    public void Load() {
        if (saved) {
            StopCoroutine(triggerEventCo);
            alarmParent.BroadcastMessage("SetState", false, SendMessageOptions.DontRequireReceiver);
            movingAcid.SendMessage("SetState", false, SendMessageOptions.DontRequireReceiver);

            for (int i = 0; i < explosions.Length; i++) {
                explosions[i].Stop();
            }

            col.enabled = true;
            waterSim.maxVelocity = startingSurfaceWavesMaxMin;
            waterSim.minVelocity = -startingSurfaceWavesMaxMin;
            normalGasChamber.SetActive(true);
            brokenGasChamber.SetActive(false);

            if (acidTorrentCopy != null)
                Destroy(acidTorrentCopy);

            StartCoroutine(loadCorroutine());

        }
    }

    IEnumerator loadCorroutine() {
        yield return new WaitForSeconds(loadDelay);
        // Stops any event started by a hit while the collider was re-enabled during the delay,
        // then repeats the same reset.
        StopCoroutine(triggerEventCo);

        for (int i = 0; i < otherObjsToDelayLoad.Length; i++) {
            otherObjsToDelayLoad[i].SendMessage("Load", SendMessageOptions.DontRequireReceiver);
        }

        alarmParent.BroadcastMessage("SetState", false, SendMessageOptions.DontRequireReceiver);
        movingAcid.SendMessage("SetState", false, SendMessageOptions.DontRequireReceiver);

        for (int i = 0; i < explosions.Length; i++) {
            explosions[i].Stop();
        }

        col.enabled = true;
        waterSim.maxVelocity = startingSurfaceWavesMaxMin;
        waterSim.minVelocity = -startingSurfaceWavesMaxMin;
        normalGasChamber.SetActive(true);
        brokenGasChamber.SetActive(false);

        if (acidTorrentCopy != null)
            Destroy(acidTorrentCopy);
    }
}
