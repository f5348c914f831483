/*
 * Shapes the engine exhaust particle system to the ship's motion. Awake pairs the particle system
 * with fixed low and high bounds for emission rate, vertical force and lifetime, and Start applies
 * the idle (Min) values. Ship calls Move every fixed step, but the modules are rewritten only when
 * the direction changes: moving uses the Max values, with the force sign set by the direction, and
 * idle goes back to Min. Each setter also skips the write when its cached current value already
 * matches.
 */
using Assets.Scripts.Helpers;
using UnityEngine;

namespace Assets.Scripts.Scenes.Level
{
    public class ShipEngine : MonoBehaviour
    {
        private MinMaxCurrentValue<float> _rateOverTime;
        private MinMaxCurrentValue<float> _forceOverLifetime;
        private MinMaxCurrentValue<float> _lifetime;

        private ParticleSystem _particleSystem;
        private ShipMovement _movement;

        public void Enable()
        {
            if (_particleSystem != null && !_particleSystem.isPlaying)
            {
                _particleSystem.Play();
            }
        }

        public void Disable()
        {
            if (_particleSystem != null)
            {
                _particleSystem.Stop();
            }
        }

        /// <summary>
        /// Moving right pushes particles with a negative y force and moving left with a positive
        /// one, both at full magnitude; idle uses the negative minimum.
        /// </summary>
        public void Move(ShipMovement movement)
        {
            if (Equals(_movement, movement))
            {
                return;
            }

            _movement = movement;

            if (_movement != ShipMovement.None)
            {
                float force = _movement == ShipMovement.Right ? -_forceOverLifetime.Max : _forceOverLifetime.Max;

                SetForceOverLifetime(force);
                SetRateOverTime(_rateOverTime.Max);
                SetLifetime(_lifetime.Max);
            }
            else
            {
                SetRateOverTime(_rateOverTime.Min);
                SetForceOverLifetime(-_forceOverLifetime.Min);
                SetLifetime(_lifetime.Min);
            }
        }

        /// <summary>
        /// Bounds are fixed here, and each current value starts from the particle system's
        /// configured constant.
        /// </summary>
        void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            if (_particleSystem != null)
            {
                _rateOverTime = new MinMaxCurrentValue<float>(10, 50, _particleSystem.emission.rateOverTime.constant);
                _forceOverLifetime = new MinMaxCurrentValue<float>(2, 4, _particleSystem.forceOverLifetime.y.constant);
                _lifetime = new MinMaxCurrentValue<float>(0.4f, 0.7f, _particleSystem.main.startLifetime.constant);
            }
        }

        void Start()
        {
            if (_particleSystem != null)
            {
                SetForceOverLifetime(-_forceOverLifetime.Min);
                SetRateOverTime(_rateOverTime.Min);
                SetLifetime(_lifetime.Min);
            }
        }

        /// <summary>
        /// The cached value changes only when a particle system exists, and repeated calls with the
        /// same value leave the emission module untouched.
        /// </summary>
        private void SetRateOverTime(float value)
        {
            if (Mathf.Approximately(_rateOverTime.Current, value))
            {
                return;
            }

            if (_particleSystem != null)
            {
                _rateOverTime.Current = value;

                // Particle system modules are structs that write through to the system, so
                // assigning to the local copy takes effect.
                var emission = _particleSystem.emission;
                emission.rateOverTime = value;
            }
        }

        private void SetForceOverLifetime(float value)
        {
            if (Mathf.Approximately(_forceOverLifetime.Current, value))
            {
                return;
            }

            if (_particleSystem != null)
            {
                _forceOverLifetime.Current = value;

                var forceOverLifetime = _particleSystem.forceOverLifetime;
                forceOverLifetime.y = value;
            }
        }

        private void SetLifetime(float value)
        {
            if (Mathf.Approximately(_lifetime.Current, value))
            {
                return;
            }

            if (_particleSystem != null)
            {
                _lifetime.Current = value;

                var main = _particleSystem.main;
                // Applied as a random range of plus or minus 0.1 around the value, so 0.7 gives
                // particles a lifetime of 0.6 to 0.8 seconds.
                main.startLifetime = new ParticleSystem.MinMaxCurve(value - 0.1f, value + 0.1f);
            }
        }
    }
}
