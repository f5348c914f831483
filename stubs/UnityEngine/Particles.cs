// Stand-in for Unity engine's ParticleSystem: playing state, module values and the particles given to SetParticles (no
// simulation, no emission).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        internal int maxParticles = 1000;
        internal MinMaxCurve startLifetime = 5f;
        internal MinMaxGradient startColor = new MinMaxGradient(Color.white, Color.white);
        internal MinMaxCurve rateOverTime = 10f;
        internal MinMaxCurve forceY = 0f;
        internal Component[] triggerColliders = new Component[0];
        internal Particle[] particles = new Particle[0];
        /// <summary>
        /// Starts false and changes only through Play and Stop; in Unity a system with Play On
        /// Awake, which is on by default, is already playing once it has woken.
        /// </summary>
        bool playing;

        public bool isPlaying => playing;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);

        public TriggerModule trigger => new TriggerModule(this);

        public void Play()
        {
            // Only this system's flag is set; Unity's Play also starts the particle systems of its
            // children unless withChildren is false.
            playing = true;
        }

        public void Stop()
        {
            // Unlike Unity's Stop, this does not stop the child particle systems.
            playing = false;
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, this.particles.Length);
            Array.Copy(this.particles, particles, count);
            return count;
        }

        // Keeps the first size particles that are still alive (remainingLifetime > 0), up to maxParticles.
        public void SetParticles(Particle[] particles, int size)
        {
            this.particles = particles.Take(size).Where(p => p.remainingLifetime > 0f).Take(maxParticles).ToArray();
        }

        public struct Particle
        {
            public Vector3 position { get; set; }

            public float remainingLifetime { get; set; }
        }

        public struct MinMaxCurve
        {
            internal float constantMin;
            internal float constantMax;

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            // As Unity's: the constant is the upper of the two constants.
            public float constant
            {
                get { return constantMax; }
                set { constantMin = value; constantMax = value; }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        public struct MinMaxGradient
        {
            internal Color colorMin;
            internal Color colorMax;

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }
        }

        // The modules write through to their particle system, as Unity's.
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startLifetime
            {
                get { return system.startLifetime; }
                set { system.startLifetime = value; }
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }

            public int maxParticles
            {
                get { return system.maxParticles; }
                set { system.maxParticles = value; }
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.rateOverTime; }
                set { system.rateOverTime = value; }
            }
        }

        public struct ForceOverLifetimeModule
        {
            readonly ParticleSystem system;

            internal ForceOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve y
            {
                get { return system.forceY; }
                set { system.forceY = value; }
            }
        }

        public struct TriggerModule
        {
            readonly ParticleSystem system;

            internal TriggerModule(ParticleSystem system)
            {
                this.system = system;
            }

            public void SetCollider(int index, Component collider)
            {
                if (index >= system.triggerColliders.Length)
                {
                    Array.Resize(ref system.triggerColliders, index + 1);
                }
                system.triggerColliders[index] = collider;
            }
        }
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; internal set; }
    }

    public static class ParticlePhysicsExtensions
    {
        // No collision detection: a collision reported to OnParticleCollision is taken as one event where the other object
        // is, provided the system holds a live particle that could have made it.
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            if (ps.particles.Length > 0)
            {
                collisionEvents.Add(new ParticleCollisionEvent { intersection = go.transform.position });
            }
            return collisionEvents.Count;
        }
    }
}
