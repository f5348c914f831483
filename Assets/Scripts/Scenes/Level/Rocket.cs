/*
 * Runs a rising rocket that damages the ship on contact. Initialize sets a random animation phase,
 * rise speed, scale and damage markings, starts the engine effects, and then plays the launch and
 * engine sounds. A rocket ends in one of two ways: it explodes, either after hitting the ship or
 * through Explode, or it outruns past the water top, then flies on and is deactivated. Both
 * endings call Release. _active blocks repeat hits, and _damaged lengthens the final wait of the
 * outrun ending.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework.ApplicationServices;
using UnityFramework.Extensions;
using Assets.Scripts.Helpers;

namespace Assets.Scripts.Scenes.Level
{
    public class Rocket : PrefabInstance<GameApplication>
    {
        private readonly Int32 _animationSpeed = Animator.StringToHash("AnimationSpeed");
        private readonly Int32 _rocketAnimation = Animator.StringToHash("RocketAnimation");

        private Color _damageImageColor;
        /// <summary>
        /// Entries 0 and 1 are the underwater jet gradient, and entries 2 and 3 the one used after
        /// leaving the water.
        /// </summary>
        private Color[] _engineJetColors;

        private Animator _animator;
        private Rigidbody2D _rigidbody;

        private Boolean _active;
        private Boolean _damaged;

        public Image RocketImage;
        public Image[] DamageImages;
        public ParticleSystem EngineJet;
        public ParticleSystem EngineBubbles;
        public RocketExplosion Explosion;

        public AudioSource ASLaunch;
        public AudioSource ASEngine;
        public AudioSource ASExplosion;
        public AudioSource ASOutrun;

        public Boolean Active => _active;

        public Int32 Damage => Specification.Rocket.GetDamage(Submarine.Size);

        /// <summary>
        /// Damage and Initialize read Submarine.Size, so Submarine must be set before the rocket is
        /// enabled.
        /// </summary>
        public Submarine Submarine { get; set; }

        /// <summary>
        /// Used when something other than the ship, such as the shield particles, destroys the
        /// rocket. It also lowers the explosion volume from the 0.8–1 set in Initialize to 0.1–0.2.
        /// </summary>
        public void Explode()
        {
            _active = false;
            _damaged = true;

            ASExplosion.volume = UnityEngine.Random.Range(0.1f, 0.2f);

            StartCoroutine(ExplodeCoroutine());
        }

        private void OnEnable()
        {
            if (IsRecycled)
            {
                Initialize();
            }
        }

        private void Awake()
        {
            _rigidbody = gameObject.GetComponent<Rigidbody2D>();
            _animator = gameObject.GetComponent<Animator>();

            _engineJetColors = new Color[4];
            _damageImageColor = "#A30000A3".ToColor();
            _engineJetColors[0] = "#6097BDE4".ToColor();
            _engineJetColors[1] = "#98BCD6E4".ToColor();
            _engineJetColors[2] = "#BC3D3DE4".ToColor();
            _engineJetColors[3] = "#AC918AE4".ToColor();
        }

        private void Start()
        {
            Initialize();
        }

        private void OnTriggerEnter2D(Collider2D coll)
        {
            // An active rocket that touches an undamaged ship hands itself over with AcceptRocket
            // and explodes. Because _active is cleared here, the WaterTop check below can't also
            // fire on that contact.
            if (_active && coll.gameObject.tag == "Ship")
            {
                var ship = coll.gameObject.GetComponent<Ship>();
                if (ship != null && !ship.Damaged)
                {
                    _active = false;
                    _damaged = true;

                    ship.AcceptRocket(this);

                    StartCoroutine(ExplodeCoroutine());
                }
            }

            if (_active && coll.gameObject.name == "WaterTop")
            {
                StartCoroutine(OutrunCoroutine());
            }
        }

        private void Initialize()
        {
            _active = true;
            _damaged = false;

            var animationSpeed = UnityEngine.Random.Range(0f, 1f) > 0.5 ? 0.4f : -0.4f;
            var normalizedTime = UnityEngine.Random.Range(0f, 1f);

            _animator.SetFloat(_animationSpeed, animationSpeed);
            _animator.Play(_rocketAnimation, 0, normalizedTime);

            var speed = Specification.Rocket.GetSpeed(Submarine.Size).Random();
            // The negative gravity scale makes the rocket rise, with a speed drawn from the size's
            // range.
            _rigidbody.gravityScale = -speed;

            for(var i = 0; i < DamageImages.Length; i++)
            {
                var image = DamageImages[i].GetComponent<Image>();
                // Markings are shown for indexes up to the submarine size's integer value. For
                // example, a value of 1 colours images 0 and 1, and the rest are made transparent.
                image.color = (Int32)Submarine.Size >= i ? _damageImageColor : new Color(0, 0, 0, 0);
            }

            var scale = Specification.Rocket.GetSize(Submarine.Size);
            var rectTransform = (RectTransform)transform;
            rectTransform.localScale = new Vector3(scale, scale, 1);

            var mainModule = EngineJet.main;
            // The jet colour is reset because OutrunCoroutine switches it to the second pair.
            mainModule.startColor = new ParticleSystem.MinMaxGradient(_engineJetColors[0], _engineJetColors[1]);

            ASExplosion.volume = UnityEngine.Random.Range(0.8f, 1f);
            ASOutrun.volume = UnityEngine.Random.Range(0.025f, 0.075f);
            RocketImage.SetActive(true);
            DamageImages.ForEach(i => i.SetActive(true));

            if (Specification.Graphics.RocketEngineJetEnabled)
            {
                EngineJet.Play();
            }
            if (Specification.Graphics.RocketEngineBubblesEnabled)
            {
                EngineBubbles.Play();
            }

            StartCoroutine(StartEngineCoroutine());
        }

        /// <summary>
        /// Zeroing the velocity and the gravity scale holds the hidden rocket in place while the
        /// explosion plays for 5 seconds.
        /// </summary>
        private IEnumerator ExplodeCoroutine()
        {
            EngineJet.Stop();
            EngineBubbles.Stop();
            Explosion.Enable();

            Application.SoundManager.PlaySound(ASExplosion);
            Application.SoundManager.StopSound(ASEngine);

            _rigidbody.velocity = new Vector2(0, 0);
            _rigidbody.gravityScale = 0;
            RocketImage.SetActive(false);
            DamageImages.ForEach(i => i.SetActive(false));

            yield return new WaitForSeconds(5);

            gameObject.SetActive(false);
            Explosion.Disable();

            Release();
        }

        private IEnumerator OutrunCoroutine()
        {
            EngineBubbles.Stop();

            // The bubbles stop straight away, but the sound and colour change wait 0.5 s.
            yield return new WaitForSeconds(0.5f);

            Application.SoundManager.PlaySound(ASOutrun);
            Application.SoundManager.StopSound(ASEngine);

            // The color and upward push are skipped if the rocket exploded during the half-second
            // wait.
            if (_active)
            {
                var mainModule = EngineJet.main;
                mainModule.startColor = new ParticleSystem.MinMaxGradient(_engineJetColors[2], _engineJetColors[3]);

                _rigidbody.gravityScale = -1;
            }

            yield return new WaitForSeconds(1.5f);

            _active = false;

            // A rocket that exploded waits 3 s before release, and an undamaged one 0.5 s.
            yield return new WaitForSeconds(_damaged ? 3 : 0.5f);

            gameObject.SetActive(false);
            EngineJet.Stop();

            Release();
        }

        private IEnumerator StartEngineCoroutine()
        {
            ASLaunch.volume = UnityEngine.Random.Range(0.05f, 0.1f);
            Application.SoundManager.PlaySound(ASLaunch);

            // The looping engine sound starts 0.3 s after the launch sound, with volumes drawn
            // separately.
            yield return new WaitForSeconds(0.3f);

            ASEngine.volume = UnityEngine.Random.Range(0.05f, 0.1f);
            Application.SoundManager.PlaySound(ASEngine, true);
        }
    }
}
