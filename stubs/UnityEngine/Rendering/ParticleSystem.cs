// Stand-in for UnityEngine.ParticleSystem (Unity engine): no particles; it keeps its settings and a play/stop timeline,
// so IsAlive holds while it emits and for startLifetime after it stops (or after duration when it does not loop).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Only the constant mode is kept here; Unity's MinMaxCurve also has curve and
        /// random-between modes, which this struct lacks.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constantMax { get; set; }
            public float constant { get { return constantMax; } set { constantMax = value; } }
            public MinMaxCurve(float constant) { constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem owner;
            internal EmissionModule(ParticleSystem owner) { this.owner = owner; }
            public MinMaxCurve rate { get { return owner.emissionRate; } set { owner.emissionRate = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem owner;
            internal VelocityOverLifetimeModule(ParticleSystem owner) { this.owner = owner; }
            public MinMaxCurve y { get { return owner.velocityY; } set { owner.velocityY = value; } }
        }

        static readonly List<ParticleSystem> live = new List<ParticleSystem>();

        // playOnAwake systems start on the first frame their object is active.
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.FrameStep += dt =>
            {
                live.RemoveAll(p => p.destroyed);
                foreach (ParticleSystem p in live.ToArray())
                    if (!p.woken && p.gameObject != null && p.gameObject.activeInHierarchy)
                    {
                        p.woken = true;
                        if (p.playOnAwake) p.PlaySelf();
                    }
            };
        }
#pragma warning restore CA2255

        public ParticleSystem() { live.Add(this); }

        // Unity's defaults, except loop: the effects this game plays once are meant to end.
        public bool playOnAwake = true;
        public bool loop = false;
        public float duration = 5f;
        public float startLifetime = 5f;
        public float startSize = 1f;
        public float startSpeed = 5f;
        MinMaxCurve emissionRate = 10f;
        MinMaxCurve velocityY;
        [NonSerialized] bool woken, played;
        [NonSerialized] float playAt, stopAt = float.PositiveInfinity;

        public EmissionModule emission => new EmissionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        float EmitEnd => Math.Min(stopAt, loop ? float.PositiveInfinity : playAt + duration);
        public bool isPlaying => played && Time.time < EmitEnd;

        void PlaySelf()
        {
            woken = true;
            if (isPlaying) return;
            played = true; playAt = Time.time; stopAt = float.PositiveInfinity;
        }
        void StopSelf()
        {
            woken = true;
            if (isPlaying) stopAt = Time.time;
        }
        /// <summary>
        /// Unity answers from the particles still alive, but this answers from times only. A system
        /// whose emission window is empty is never alive: for example, one stopped at the same time
        /// it played, or one with zero duration that doesn't loop. Any other system stays alive for
        /// startLifetime past the window's end.
        /// </summary>
        bool AliveSelf() { return played && EmitEnd > playAt && Time.time < EmitEnd + startLifetime; }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.PlaySelf(); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.StopSelf(); }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren)) if (p.AliveSelf()) return true;
            return false;
        }
    }
}
