/*
 * Lets shield particles destroy active rockets and makes the particle that hit each one disappear.
 * The particle buffer is sized in Start to the system's maximum, so GetParticles can copy every
 * live particle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Scenes.Level
{
    public class ShieldParticleSystem : ApplicationScript
    {
        private ParticleSystem _particleSystem;
        private List<ParticleCollisionEvent> _collisionEvents;
        private ParticleSystem.Particle[] _particles;

        private void Start()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            _collisionEvents = new List<ParticleCollisionEvent>();
            _particles = new ParticleSystem.Particle[_particleSystem.main.maxParticles];
        }

        private void OnParticleCollision(GameObject other)
        {
            if (other.gameObject.tag == "Rocket")
            {
                var rocket = other.GetComponent<Rocket>();
                // An inactive rocket, whether already exploding or outrunning, is skipped, so each
                // rocket triggers the shield only once.
                if (rocket == null || !rocket.Active)
                {
                    return;
                }

                rocket.Explode();

                var collisionEventsCount = _particleSystem.GetCollisionEvents(other, _collisionEvents);
                if (collisionEventsCount == 0)
                {
                    return;
                }

                var aliveParticlesCount = _particleSystem.GetParticles(_particles);
                // Only the first collision event is used. The live particle nearest its
                // intersection point is taken to be the one that hit.
                var intersection = _collisionEvents[0].intersection;
                var minDistance = float.MaxValue;
                var index = -1;

                for (var i = 0; i < aliveParticlesCount; i++)
                {
                    var particle = _particles[i];
                    var distance = Vector2.Distance(particle.position, intersection);

                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        index = i;
                    }
                }

                // A negative remaining lifetime removes the particle when the buffer is written
                // back with the same live count.
                _particles[index].remainingLifetime = -1f;

                _particleSystem.SetParticles(_particles, aliveParticlesCount);
            }
        }
    }
}
