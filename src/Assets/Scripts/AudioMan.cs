/*
 * Holds the game's clip library, with a base volume per clip, and exposes play and fade calls for
 * music, ambience, UI and one-shot sounds. Initialise runs from Awake and adds four AudioSources
 * to this GameObject. It then picks the ambience and music clips from the active scene's build
 * index, applies the music volume from OptionsMan.OM and starts playback. Music volume is the
 * track's own level times the options music level, recomputed by VolumeChanged, except while a
 * fade is moving it. Fades run as coroutines on this component, and the first instance to
 * initialise is stored in the static AM.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioMan : MonoBehaviour
{
    //VARIABLES
    private bool initialised = false;
    /// <summary>
    /// Read only when Initialise picks the music clip, so to take effect it has to be set before
    /// Initialise runs; once initialised, changing it does not switch the current track.
    /// </summary>
    [HideInInspector]
    public bool useMainTrack = true;

    //AUDIO SOURCES
    private AudioSource mainThemeSource;
    /// <summary>
    /// All four sources are added at runtime by Initialise, so every play, fade or volume call
    /// needs Initialise to have run first.
    /// </summary>
    private AudioSource UISource;
    private AudioSource ambienceSource;
    private AudioSource oneShotAS;
    //VOLUME OF THE CURRENT MUSIC TRACK, BEFORE THE MUSIC VOLUME OPTION
    private float musicTrackVol = 1f;

    //USED TO FADE VOLUME
    public float volumeFadeTickTime = 0.1f;

    //AUDIO CLIPS
    public AudioClip mainMenuMusicTrack;
    /// <summary>
    /// Each clip is paired with a base volume field hidden from the inspector; those for music,
    /// ambience, credits and level complete are applied by this class.
    /// </summary>
    [HideInInspector]
    public float mainMenuMusicVol = 1f;
    public AudioClip mainThemeTrack;
    [HideInInspector]
    public float mainThemeVol = 1f;
    public AudioClip levelCompleteTrack;
    [HideInInspector]
    public float levelCompleteVol = 1f;
    /// <summary>
    /// When true and useMainTrack is false, a random backing track is picked each time instead of
    /// cycling by build index.
    /// </summary>
    public bool randomiseBackingTrack;
    public AudioClip[] backingTracks;
    /// <summary>
    /// Indexed in step with backingTracks, so it needs at least as many entries; the chosen track's
    /// entry becomes musicTrackVol.
    /// </summary>
    public float[] backingTracksVol;
    public AudioClip mainMenuAmbience;
    [HideInInspector]
    public float mainMenuAmbienceVol = 1f;
    public AudioClip gameAmbience;
    [HideInInspector]
    public float gameAmbienceVol = 1f;
    public AudioClip creditsTheme;
    [HideInInspector]
    public float creditsThemeVol = 1f;
    public AudioClip acidDeath;
    [HideInInspector]
    public float acidDeathVol = 1f;
    public AudioClip acidPool;
    [HideInInspector]
    public float acidPoolVol = 1f;
    public AudioClip airlockTransition;
    [HideInInspector]
    public float airlockTransitionVol = 1f;
    public AudioClip alarmSiren;
    [HideInInspector]
    public float alarmSirenVol = 0.4f;
    public AudioClip batteryCharge;
    [HideInInspector]
    public float batteryChargeVol = 1f;
    public AudioClip boosterBlock;
    [HideInInspector]
    public float boosterBlockVol = 1f;
    public AudioClip button;
    [HideInInspector]
    public float buttonVol = 1f;
    public AudioClip buttonChargeUp;
    [HideInInspector]
    public float buttonChargeUpVol = 1f;
    public AudioClip buttonChargeDown;
    [HideInInspector]
    public float buttonChargeDownVol = 1f;
    public AudioClip cameraDamaged;
    [HideInInspector]
    public float cameraDamagedVol = 1f;
    public AudioClip cameraDestroyed;
    [HideInInspector]
    public float cameraDestroyedVol = 1f;
    public AudioClip cameraHit;
    [HideInInspector]
    public float cameraHitVol = 1f;
    public AudioClip checkpointActivated;
    [HideInInspector]
    public float checkpointActivatedVol = 1f;
    public AudioClip checkpointHum;
    [HideInInspector]
    public float checkpointHumVol = 1f;
    public AudioClip reactorHum;
    [HideInInspector]
    public float reactorHumVol = 1f;
    public AudioClip crusherImpact;
    [HideInInspector]
    public float crusherImpactVol = 1f;
    public AudioClip crusherMoving;
    [HideInInspector]
    public float crusherMovingVol = 1f;
    public AudioClip dispenseBattery;
    [HideInInspector]
    public float dispenseBatteryVol = 1f;
    public AudioClip dispenseOrb;
    [HideInInspector]
    public float dispenseOrbVol = 1f;
    public AudioClip dispenseOrbBeep;
    [HideInInspector]
    public float dispenseOrbBeepVol = 1f;
    public AudioClip electricityDeath;
    [HideInInspector]
    public float electricityDeathVol = 1f;
    public AudioClip electricityLoop;
    [HideInInspector]
    public float electricityLoopVol = 1f;
    public AudioClip energyPickup;
    [HideInInspector]
    public float energyPickupVol = 1f;
    public AudioClip fan;
    [HideInInspector]
    public float fanVol = 1f;
    public AudioClip fieldDoorHit;
    [HideInInspector]
    public float fieldDoorHitVol = 1f;
    public AudioClip fieldDoorHum;
    [HideInInspector]
    public float fieldDoorHumVol = 1f;
    public AudioClip fieldDoorOn;
    [HideInInspector]
    public float fieldDoorOnVol = 1f;
    public AudioClip fieldDoorOff;
    [HideInInspector]
    public float fieldDoorOffVol = 1f;
    public AudioClip flameDeath;
    [HideInInspector]
    public float flameDeathVol = 1f;
    public AudioClip flameJet;
    [HideInInspector]
    public float flameJetVol = 1f;
    public AudioClip freezeJet;
    [HideInInspector]
    public float freezeJetVol = 1f;
    public AudioClip generatorActivated;
    [HideInInspector]
    public float generatorActivatedVol = 1f;
    public AudioClip generatorDeactivated;
    [HideInInspector]
    public float generatorDeactivatedVol = 1f;
    public AudioClip laserDeath;
    [HideInInspector]
    public float laserDeathVol = 1f;
    public AudioClip laserOrbDeath;
    [HideInInspector]
    public float laserOrbDeathVol = 1f;
    public AudioClip laserHum;
    [HideInInspector]
    public float laserHumVol = 1f;
    public AudioClip laserIntersect;
    [HideInInspector]
    public float laserIntersectVol = 1f;
    public AudioClip magneticBlock;
    [HideInInspector]
    public float magneticBlockVol = 1f;
    public AudioClip metalDoorLarge;
    public AudioClip metalDoorMed;
    public AudioClip metalDoorSmall;
    /// <summary>
    /// The three metal door clips share this one volume.
    /// </summary>
    [HideInInspector]
    public float metalDoorVol = 1f;
    public AudioClip metalImpact;
    [HideInInspector]
    public float metalImpactVol = 1f;
    public AudioClip metalCrateImpact;
    [HideInInspector]
    public float metalCrateImpactVol = 1f;
    public AudioClip mineExplosion;
    [HideInInspector]
    public float mineExplosionVol = 1f;
    public AudioClip missileLauncherOpen;
    [HideInInspector]
    public float missileLauncherOpenVol = 1f;
    public AudioClip missileLauncherHatchOpen;
    [HideInInspector]
    public float missileLauncherHatchOpenVol = 1f;
    public AudioClip missileLauncherClose;
    [HideInInspector]
    public float missileLauncherCloseVol = 1f;
    public AudioClip missileLauncherHatchClose;
    [HideInInspector]
    public float missileLauncherHatchCloseVol = 1f;
    public AudioClip missileLauncherIndicator;
    [HideInInspector]
    public float missileLauncherIndicatorVol = 1f;
    public AudioClip missileLauncherFire;
    [HideInInspector]
    public float missileLauncherFireVol = 1f;
    public AudioClip missileFlight;
    [HideInInspector]
    public float missileFlightVol = 1f;
    public AudioClip missileExplosion;
    [HideInInspector]
    public float missileExplosionVol = 1f;
    public AudioClip notEnoughEnergy;
    [HideInInspector]
    public float notEnoughEnergyVol = 1f;
    public AudioClip pistonCompress;
    [HideInInspector]
    public float pistonCompressVol = 1f;
    public AudioClip platform;
    [HideInInspector]
    public float platformVol = 1f;
    public AudioClip playerExplosion;
    [HideInInspector]
    public float playerExplosionVol = 1f;
    public AudioClip playerFling;
    [HideInInspector]
    public float playerFlingVol = 1f;
    public AudioClip portalEntry;
    [HideInInspector]
    public float portalEntryVol = 1f;
    public AudioClip portalExit;
    [HideInInspector]
    public float portalExitVol = 1f;
    public AudioClip portalClose;
    [HideInInspector]
    public float portalCloseVol = 1f;
    public AudioClip portalOpen;
    [HideInInspector]
    public float portalOpenVol = 1f;
    public AudioClip portalHum;
    [HideInInspector]
    public float portalHumVol = 1f;
    public AudioClip saw;
    [HideInInspector]
    public float sawVol = 1f;
    public AudioClip sawDeath;
    [HideInInspector]
    public float sawDeathVol = 1f;
    public AudioClip slimeHit;
    [HideInInspector]
    public float slimeHitVol = 1f;
    public AudioClip slimeSquashed;
    [HideInInspector]
    public float slimeSquashedVol = 1f;
    public AudioClip teleport;
    [HideInInspector]
    public float teleportVol = 1f;
    public AudioClip teleporterHum;
    [HideInInspector]
    public float teleportHumVol = 1f;
    public AudioClip timerButtonTick;
    [HideInInspector]
    public float timerButtonTickVol = 1f;
    public AudioClip tractorBeamHum;
    [HideInInspector]
    public float tractorBeamHumVol = 1f;
    public AudioClip tractorBeamSwitch;
    [HideInInspector]
    public float tractorBeamSwitchVol = 1f;
    public AudioClip turbine;
    [HideInInspector]
    public float turbineVol = 1f;
    public AudioClip buttonUIMain;
    [HideInInspector]
    public float buttonUIMainVol = 1f;
    public AudioClip backButton;
    [HideInInspector]
    public float backButtonVol = 1f;
    public AudioClip buttonInactive;
    [HideInInspector]
    public float buttonInactiveVol = 1f;
    public AudioClip confirmBoxAppear;
    [HideInInspector]
    public float confirmBoxAppearVol = 1f;
    public AudioClip pauseMenuClose;
    [HideInInspector]
    public float pauseMenuCloseVol = 1f;
    public AudioClip pauseMenuOpen;
    [HideInInspector]
    public float pauseMenuOpenVol = 1f;
    public AudioClip sliderUI;
    [HideInInspector]
    public float sliderUIVol = 1f;
    public AudioClip toggleOffUI;
    [HideInInspector]
    public float toggleOffUIVol = 1f;
    public AudioClip toggleOnUI;
    [HideInInspector]
    public float toggleOnUIVol = 1f;
    public AudioClip starAwarded;
    [HideInInspector]
    public float starAwardedVol = 1f;
    /// <summary>
    /// GetRandomSplashIndex picks an index into this array.
    /// </summary>
    public AudioClip[] splashes;
    public float[] splashVols;

    /// <summary>
    /// Static handle set by the first instance to initialise; later instances leave it pointing at
    /// the first.
    /// </summary>
    public static AudioMan AM;

    private void Awake()
    {
        // Initialising in Awake sets up the sources before other components' Start methods can
        // call in.
        Initialise();
    }

    public void Initialise()
    {
        // The flag makes repeat calls harmless; without it each call would add another four
        // AudioSources and restart playback.
        if (!initialised)
        {
            //STATIC ENFORCEMENT
            if (AM == null)
            {
                //IF AM DOESNT EXIST YET SET IT TO THIS
                AM = this;
            }

            //SET UP AUDIO SOURCES
            UISource = this.gameObject.AddComponent<AudioSource>();
            // ignoreListenerPause keeps this source, and the other three below, playing while
            // AudioListener.pause is set.
            UISource.ignoreListenerPause = true;             

            //AMBIENCE SOURCE
            ambienceSource = this.gameObject.AddComponent<AudioSource>();
            ambienceSource.ignoreListenerPause = true;
            ambienceSource.loop = true;
            // The ambience and music clips are chosen only after their sources exist, since both
            // helpers write straight into them.
            GetAmbienceTrack();

            //MAIN THEME
            mainThemeSource = this.gameObject.AddComponent<AudioSource>();
            mainThemeSource.ignoreListenerPause = true;
            mainThemeSource.loop = true;
            GetNewMusicTrack();

            //ONE SHOT AUDIO SOURCE
            oneShotAS = this.gameObject.AddComponent<AudioSource>();
            oneShotAS.loop = false;
            oneShotAS.ignoreListenerPause = true;

            //SET THE VOLUME
            VolumeChanged();

            //PLAY
            ambienceSource.Play();
            // VolumeChanged has to come after GetNewMusicTrack because it reads the musicTrackVol
            // that call sets. With GameMan.GM present, music and ambience start after its
            // loadingScreenTime in seconds; without it they start at once.
            if(GameMan.GM != null)
            {
                mainThemeSource.PlayDelayed(GameMan.GM.loadingScreenTime);
                ambienceSource.PlayDelayed(GameMan.GM.loadingScreenTime);
            }
            else
            {
                mainThemeSource.Play();
                ambienceSource.Play();
            }

            initialised = true;
        }
    }

    public void PlayOneShotEffect(AudioClip clip, float vol)
    {
        // PlayOneShot layers the clip over anything already playing on this source and scales it
        // by vol without changing the source's clip, so effects can overlap.
        oneShotAS.PlayOneShot(clip, vol);
    }

    //Get correct ambience track
    private void GetAmbienceTrack()
    {
        // Build index 1 is treated as the main menu; every other scene gets the game ambience.
        // Ambience volume is the clip's base level only, not scaled by the options music volume.
        if(SceneManager.GetActiveScene().buildIndex == 1)
        {
            ambienceSource.clip = mainMenuAmbience;
            ambienceSource.volume = mainMenuAmbienceVol;
        }
        else
        {
            ambienceSource.clip = gameAmbience;
            ambienceSource.volume = gameAmbienceVol;
        }
    }

    //Get correct theme music for current level
    private void GetNewMusicTrack()
    {
        // Branches are tried in order: menu scene, forced main theme, random backing track, then a
        // backing track cycled by build index. An empty backingTracks falls back to the main theme
        // in both backing branches.
        if (SceneManager.GetActiveScene().buildIndex == 1) { 
            //MAIN MENU
            mainThemeSource.clip = mainMenuMusicTrack;
            musicTrackVol = mainMenuMusicVol;
        }
        else if (useMainTrack)
        {
            //USE MAIN THEME TRACK
            mainThemeSource.clip = mainThemeTrack;
            musicTrackVol = mainThemeVol;
        }
        else if (randomiseBackingTrack)
        {
            //RANDOMISE THE TRACK
            if (backingTracks.Length > 0)
            {
                // Integer Random.Range excludes the upper bound, so trackNum runs from 0 to Length
                // - 1.
                int trackNum = Random.Range(0, backingTracks.Length);
                if(backingTracks[trackNum] != null)
                {
                    mainThemeSource.clip = backingTracks[trackNum];
                    musicTrackVol = backingTracksVol[trackNum];
                }
                else
                {
                    // On a null entry the clip and musicTrackVol keep their previous values.
                    Debug.LogError("One of the backing tracks for this level is null.");
                }
            }
            else
            {
                mainThemeSource.clip = mainThemeTrack;
                musicTrackVol = mainThemeVol;
            }
        }
        else
        {
            //USE REGULAR CIRCULATE TRACKS
            if (backingTracks.Length > 0)
            {
                // Cycling by build index gives each scene a fixed track: with three tracks, build
                // index 5 gives 5 % 3 = 2, the third track, and index 6 wraps back to the first.
                int trackNum = SceneManager.GetActiveScene().buildIndex % backingTracks.Length;
                if (backingTracks[trackNum] != null)
                {
                    mainThemeSource.clip = backingTracks[trackNum];
                    musicTrackVol = backingTracksVol[trackNum];
                }
                else
                {
                    Debug.LogError("One of the backing tracks for this level is null.");
                }
            }
            else
            {
                mainThemeSource.clip = mainThemeTrack;
                musicTrackVol = mainThemeVol;
            }
        }
    }

    public void PlayLevelCompleteAudio()
    {
        // FadeVolume then restarts the source from zero volume and ramps to levelCompleteVol times
        // the options music volume over 0.5 seconds. With both at 1 and the default 0.1 tick, that
        // is five steps of 0.2.
        mainThemeSource.Stop();
        mainThemeSource.clip = levelCompleteTrack;
        FadeVolume(mainThemeSource, levelCompleteVol * OptionsMan.OM.musicVol, 0.5f, true, true);
    }

    public void FadeOutMainTheme(float fadeTime)
    {
        StartCoroutine(FadeOutMainThemeCo(fadeTime));
    }
    
    private IEnumerator FadeOutMainThemeCo(float fadeTime)
    {
        // Time.time is scaled game time, so the fade advances only while the game clock runs.
        // Mathf.Lerp clamps frac to 1, so the volume lands on exactly 0 and the loop ends. For a
        // start of 0.8 over 2 seconds, after 0.5 seconds frac is 0.25 and the volume is 0.6.
        float startVol = mainThemeSource.volume;
        float startTime = Time.time;
        float frac;
        while(mainThemeSource.volume != 0)
        {
            frac = (Time.time - startTime) / fadeTime;
            mainThemeSource.volume = Mathf.Lerp(startVol, 0, frac);
            yield return null;
        }
    }

    public void FadeOutAmbience(float fadeTime)
    {
        StartCoroutine(FadeOutAmbienceCo(fadeTime));
    }

    private IEnumerator FadeOutAmbienceCo(float fadeTime)
    {
        // Same scheme as the music fade-out, applied to the ambience source.
        float startVol = ambienceSource.volume;
        float startTime = Time.time;
        float frac;
        while (ambienceSource.volume != 0)
        {
            frac = (Time.time - startTime) / fadeTime;
            ambienceSource.volume = Mathf.Lerp(startVol, 0, frac);
            yield return null;
        }
    }

    public void FadeInCreditsTheme(float fadeTime)
    {
        StartCoroutine(FadeInCreditsThemeCo(fadeTime));
    }

    private IEnumerator FadeInCreditsThemeCo(float fadeTime)
    {
        // The credits clip is swapped in at zero volume and started before the ramp, so it never
        // sounds at the previous track's level.
        mainThemeSource.volume = 0;
        mainThemeSource.clip = creditsTheme;
        mainThemeSource.Play();
        float startTime = Time.time;
        float frac;
        float targetVol = creditsThemeVol * OptionsMan.OM.musicVol;
        // The loop ends once the clamped Lerp reaches targetVol exactly, after fadeTime seconds of
        // game time.
        while (mainThemeSource.volume != targetVol)
        {
            frac = (Time.time - startTime) / fadeTime;
            mainThemeSource.volume = Mathf.Lerp(0, targetVol, frac);
            yield return null;
        }
    }

    public void FadeVolume(AudioSource source, float vol, float fadeTime, bool restartClip, bool fadeIn)
    {
        StartCoroutine(FadeVolumeInCoroutine(source, vol, fadeTime, restartClip, fadeIn));
    }
    
    private IEnumerator FadeVolumeInCoroutine(AudioSource source, float vol, float fadeTime, bool restartClip, bool fadeIn)
    {
        //DO WE WANT TO RESTART THE CLIP?
        if (restartClip)
        {
            //STOP THE SOURCE
            source.Stop();            
        }

        //DO WE WANT TO FADE IN?
        if (fadeIn)
        {
            // Zeroing before Play means a restarted clip begins silent rather than at its old
            // volume.
            source.volume = 0f;            
        }

        //DO WE WANT TO RESTART CLIP
        if (restartClip)
        {
            //PLAY THE CLIP
            source.Play();            
        }

        // The step size spreads the gap over fadeTime / volumeFadeTickTime ticks: fading 0 to 0.6
        // over 0.5 seconds with 0.1 ticks gives 5 steps of 0.12. If the source already sits at
        // vol, the loop is skipped.
        float volDiff = Mathf.Abs(vol - source.volume);
        float incr = volDiff / (fadeTime / volumeFadeTickTime);

        while(source.volume != vol)
        {
            // MoveTowards never overshoots, so the last step lands exactly on vol and ends the
            // loop. Each step waits volumeFadeTickTime through
            // CoroutineUtilities.WaitForRealSeconds.
            source.volume = Mathf.MoveTowards(source.volume, vol, incr);
            yield return StartCoroutine(CoroutineUtilities.WaitForRealSeconds(volumeFadeTickTime));
        }
        yield return 0;
    }

    public int GetRandomSplashIndex()
    {
        // Integer Random.Range excludes the upper bound, giving an index from 0 to splashes.Length
        // - 1.
        return Random.Range(0, splashes.Length);
    }

    public void VolumeChanged()
    {
        // Only the music source is rescaled; here the ambience, UI and one-shot levels do not
        // depend on the options music volume. A track at 0.8 with music at 0.5 plays at 0.4.
        mainThemeSource.volume = musicTrackVol * OptionsMan.OM.musicVol;
    }

    public void RestartThemeTrack(float delay = 0f)
    {
        // Stopping first makes PlayDelayed start the clip from its beginning after delay seconds.
        mainThemeSource.Stop();
        mainThemeSource.PlayDelayed(delay);
    }

    public void PlayUISound(AudioClip clip, float vol)
    {
        // UI sounds go through UISource rather than oneShotAS, and PlayOneShot lets rapid clicks
        // overlap without cutting each other off.
        UISource.PlayOneShot(clip, vol);
    }

    public void PlayMainUIButton()
    {
        UISource.PlayOneShot(buttonUIMain, buttonUIMainVol);
    }
}
