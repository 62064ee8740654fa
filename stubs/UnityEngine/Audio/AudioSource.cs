// Stand-in for UnityEngine.AudioSource (Unity engine): plays nothing; isPlaying follows the clip's length
// in real (unscaled) time, held while AudioListener.pause is set unless ignoreListenerPause.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> sources = new List<AudioSource>();

        public AudioClip clip;
        float vol = 1f;
        public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }
        public float pitch = 1f;
        public bool loop, ignoreListenerPause;
        public bool playOnAwake = true;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float minDistance = 1f, maxDistance = 500f;

        [NonSerialized] bool playing, paused, awoken;
        [NonSerialized] float delay, position;
        [NonSerialized] readonly List<float> oneShots = new List<float>();

        public AudioSource() { sources.Add(this); }

        public bool isPlaying => (playing && !paused) || oneShots.Count > 0;
        public float time { get { return position; } set { position = value; } }

        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay)
        {
            if (clip == null || !isActiveAndEnabled) return;
            awoken = playing = true; paused = false; position = 0f; this.delay = delay;
        }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // In this stub, volumeScale is ignored; Unity scales the one shot's volume by it.
            if (clip != null && isActiveAndEnabled) oneShots.Add(clip.length / Math.Max(Math.Abs(pitch), 0.0001f));
        }
        public void Stop() { playing = paused = false; position = 0f; oneShots.Clear(); }
        public void Pause() { if (playing) paused = true; }

        void Advance(float dt)
        {
            if (!isActiveAndEnabled) { Stop(); return; }
            if (AudioListener.pause && !ignoreListenerPause) return;
            for (int i = oneShots.Count - 1; i >= 0; i--) if ((oneShots[i] -= dt) <= 0f) oneShots.RemoveAt(i);
            if (!playing || paused) return;
            if (delay > 0f) { delay -= dt; if (delay > 0f) return; dt = -delay; delay = 0f; }
            if (clip == null) { Stop(); return; }
            position += dt * Math.Abs(pitch);
            if (position < clip.length) return;
            if (loop && clip.length > 0f) position %= clip.length; else Stop();
        }

#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            Engine.FrameStep += _ =>
            {
                float dt = Time.unscaledDeltaTime;
                sources.RemoveAll(s => s.destroyed);
                foreach (AudioSource s in sources.ToArray())
                {
                    if (s.gameObject == null) continue;
                    // Play on awake starts here on the first frame step that finds the source
                    // active and enabled, and only once, rather than when Unity wakes the
                    // component.
                    if (!s.awoken && s.isActiveAndEnabled) { s.awoken = true; if (s.playOnAwake) s.Play(); continue; }
                    s.Advance(dt);
                }
            };
        }
    }
}
