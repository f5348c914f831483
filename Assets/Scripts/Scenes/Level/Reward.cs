/*
 * Runs a floating reward crate from spawn until it is picked up or fades away. Initialize sets up
 * each life: it picks a random animation, size and colour, makes the crate rise with a random
 * sideways push, and reads the magnet settings. Start handles the first life and OnEnable handles
 * later ones when IsRecycled is set. FixedUpdate pulls the crate toward the ship. Trigger contacts
 * start one of two endings: PickupCoroutine, or AfloatCoroutine together with DisappearCoroutine.
 * _active is the shared guard, so whichever ending clears it first stops the magnet, further
 * triggers and the other ending.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework.ApplicationServices;
using UnityFramework.Extensions;
using UnityFramework.Helpers;
using Assets.Scripts.Helpers;

namespace Assets.Scripts.Scenes.Level
{
    public class Reward : PrefabInstance<GameApplication, GameManager>
    {
        /// <summary>
        /// Hashed once so that SetFloat in Initialize doesn't hash the parameter name again on
        /// every spawn.
        /// </summary>
        private readonly Int32 _animationSpeed = Animator.StringToHash("AnimationSpeed");
        /// <summary>
        /// Initialize plays one of these three states, chosen uniformly at random.
        /// </summary>
        private readonly Int32[] _animations = new[]
        {
            Animator.StringToHash("BoxAnimation1"),
            Animator.StringToHash("BoxAnimation2"),
            Animator.StringToHash("BarrelAnimation")
        };
        private readonly String[] _colors = new[]
        {
            "#D0976EE6",
            "#BF9A7FE6",
            "#AC7E5FE6",
            "#E18C54E6",
            "#C36C1DE6"
        };

        private RectTransform _canvas;
        private RectTransform _transform;
        private RectTransform _ship;
        private Animator _animator;
        private Rigidbody2D _rigidbody;
        /// <summary>
        /// Min and Max are the pull strengths at the edge of the magnet radius and at the bound, in
        /// that order (see FixedUpdate).
        /// </summary>
        private MinMaxValue<Single> _magnetForce;
        private Single _magnetBound;
        private Single _magnetRadius;
        private Boolean _active;
        /// <summary>
        /// Set once the crate reaches the water surface, so a second WaterTop contact doesn't start
        /// another pair of afloat and disappear coroutines.
        /// </summary>
        private Boolean _afloat;
        private Boolean _magnetAvailable;

        public Image BoxImage;
        public ParticleSystem DisappearParticleSystem;
        public AudioSource ASDisappear;
        public AudioSource ASPickup;

        /// <summary>
        /// The magnet aims 25 units below the ship's local position rather than at its pivot.
        /// </summary>
        private Vector3 _shipPositionOffset;

        public Boolean Active => _active;

        /// <summary>
        /// Initialize also reads Submarine, so Submarine must be assigned before Start or a
        /// recycled OnEnable runs.
        /// </summary>
        public SecureNumber Score => Specification.Reward.GetScore(Submarine.Size);

        public Submarine Submarine { get; set; }

        private void OnEnable()
        {
            if (IsRecycled)
            {
                Initialize();
            }
        }

        private void Awake()
        {
            _canvas = GameObject.Find("Units Canvas").GetComponent<RectTransform>();
            _rigidbody = gameObject.GetComponent<Rigidbody2D>();
            _animator = gameObject.GetComponent<Animator>();
            _transform = (RectTransform)_rigidbody.transform;

            _shipPositionOffset = new Vector3(0f, 25f);
        }

        private void Start()
        {
            Initialize();
        }

        private void FixedUpdate()
        {
            // The magnet works only while a ship was found, the crate is still collectable, and
            // the Magnet upgrade part is available.
            if (_ship != null && _active && _magnetAvailable)
            {
                var distance = Vector2.Distance(_ship.localPosition, _transform.localPosition);
                if (distance <= _magnetRadius)
                {
                    // The pull is strongest at or inside _magnetBound and weakest at the radius.
                    // For example, with a bound of 50, a radius of 250 and a distance of 150,
                    // percent is 0.5, so the force is halfway between Max and Min. InverseLerp
                    // clamps the value, so anything closer than the bound gets Max.
                    var percent = Mathf.InverseLerp(_magnetBound, _magnetRadius, distance);
                    var force = Mathf.Lerp(_magnetForce.Max, _magnetForce.Min, percent);
                    var shipPosition = _ship.localPosition - _shipPositionOffset;
                    _rigidbody.AddForce((shipPosition - _transform.localPosition).normalized * force);
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D coll)
        {
            if (_active)
            {
                // Contact with an undamaged ship hands the crate over and starts the pickup
                // ending, which clears _active.
                if (coll.gameObject.tag == "Ship")
                {
                    var ship = coll.gameObject.GetComponent<Ship>();
                    if (ship != null && !ship.Damaged)
                    {
                        ship.AcceptReward(this);

                        StartCoroutine(PickupCoroutine());
                    }
                }

                // The first contact with the surface starts bobbing, and also starts the timeout
                // after which an uncollected crate fades out.
                if (!_afloat && coll.gameObject.name == "WaterTop")
                {
                    StartCoroutine(AfloatCoroutine());
                    StartCoroutine(DisappearCoroutine());
                }
            }
        }

        private void Initialize()
        {
            // These flags are reset on every spawn because both endings leave _active false and
            // the surface contact leaves _afloat true.
            _active = true;
            _afloat = false;
            _magnetAvailable = Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Magnet, GameManager.Progress);
            _magnetBound = Specification.Magnet.GetBound();
            _magnetRadius = Specification.Magnet.GetRadius(GameManager.Progress);
            _magnetForce = Specification.Magnet.GetForce(GameManager.Progress);

            // The ship is looked up on each spawn and may be absent, in which case _ship stays
            // null and FixedUpdate skips the magnet.
            var shipObject = GameObject.FindGameObjectWithTag("Ship");
            _ship = shipObject != null ? shipObject.GetComponent<RectTransform>() : null;

            // The speed sign and start time are random so that crates spawned together don't
            // animate in step.
            var animationSpeed = UnityEngine.Random.Range(0f, 1f) > 0.5 ? 0.4f : -0.4f;
            var normalizedTime = UnityEngine.Random.Range(0f, 1f);
            var animationHash = _animations[UnityEngine.Random.Range(0, _animations.Length)];

            _animator.SetFloat(_animationSpeed, animationSpeed);
            _animator.Play(animationHash, 0, normalizedTime);

            var gravityScaleMinMax = Specification.Reward.GetSpeed(Submarine.Size);
            // The gravity scale is negated so the crate moves against the physics gravity, that
            // is, it rises toward the surface.
            _rigidbody.gravityScale = -gravityScaleMinMax.Random();
            _rigidbody.drag = 1;

            var parentHalfWidth = _canvas.sizeDelta.x / 2f;
            var forceMinMax = Specification.Reward.GetForce(Submarine.Size);
            var submarineTransform = (RectTransform)Submarine.transform;
            // A crate spawned within half a submarine width of the canvas edge is pushed inward at
            // full force. For example, on a 1000-wide canvas (half 500) at x = 450 with a 200-wide
            // submarine (half 100), the gap is 50 < 100, so it gets −Max. Otherwise it goes left
            // or right at random strength.
            if (parentHalfWidth - Math.Abs(_transform.localPosition.x) < (submarineTransform.sizeDelta.x / 2f))
            {
                var forceDirection = _transform.localPosition.x > 0 ? -1 : 1;

                _rigidbody.AddForce(new Vector2(forceDirection * forceMinMax.Max, 0f), ForceMode2D.Impulse);
            }
            else
            {
                var forceDirection = UnityEngine.Random.Range(0f, 1f) > 0.5 ? 1 : -1;

                _rigidbody.AddForce(new Vector2(forceDirection * forceMinMax.Random(), 0f), ForceMode2D.Impulse);
            }

            var size = Specification.Reward.GetSize(Submarine.Size).Random();
            var rectTransform = (RectTransform)BoxImage.transform;
            rectTransform.sizeDelta = new Vector2(size, size);
            // The size, position and visibility are restored because the pickup ending grows,
            // lifts and fades the image, and the disappear ending hides it.
            rectTransform.localPosition = Vector3.zero;
            BoxImage.color = _colors[UnityEngine.Random.Range(0, _colors.Length)].ToColor();
            BoxImage.SetActive(true);

            ASDisappear.volume = UnityEngine.Random.Range(0.4f, 0.5f);
            ASPickup.volume = UnityEngine.Random.Range(0.4f, 0.5f);
        }

        private IEnumerator DisappearCoroutine()
        {
            // The wait comes first, so a crate picked up during the timeout fails the _active
            // check and this ending does nothing.
            yield return new WaitForSeconds(Specification.Reward.GetAfloatTimeout(Submarine.Size));

            if (_active)
            {
                _active = false;

                if (Specification.Graphics.RewardDisappearParticlesEnabled)
                {
                    DisappearParticleSystem.Play();
                }

                Application.SoundManager.PlaySound(ASDisappear);

                // The alpha drops by 0.02 each frame until it is at most 0.1. Starting from 1,
                // that takes 45 frames.
                while (BoxImage.color.a > 0.1f)
                {
                    BoxImage.color = new Color(BoxImage.color.r, BoxImage.color.g, BoxImage.color.b, BoxImage.color.a - 0.02f);

                    yield return new WaitForEndOfFrame();
                }

                BoxImage.SetActive(false);

                // The 3-second wait lets the disappear particles play out before they are stopped
                // and the object is deactivated.
                yield return new WaitForSeconds(3f);

                DisappearParticleSystem.Stop();

                gameObject.SetActive(false);

                Release();
            }
        }

        private IEnumerator PickupCoroutine()
        {
            // _active is cleared first so the magnet stops, further triggers are ignored and a
            // pending DisappearCoroutine skips its ending.
            _active = false;
            _rigidbody.drag = 5;

            Application.SoundManager.PlaySound(ASPickup);

            var rectTransform = (RectTransform)BoxImage.transform;
            // Each frame the image fades by 0.025, grows by 1.5 and moves up by 1. Starting from
            // alpha 1, that is 36 frames, so the image ends about 54 units larger and 36 units
            // higher.
            while (BoxImage.color.a > 0.1f)
            {
                BoxImage.color = new Color(BoxImage.color.r, BoxImage.color.g, BoxImage.color.b, BoxImage.color.a - 0.025f);
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x + 1.5f, rectTransform.sizeDelta.y + 1.5f);
                rectTransform.localPosition = new Vector2(rectTransform.localPosition.x, rectTransform.localPosition.y + 1f);

                yield return new WaitForEndOfFrame();
            }

            gameObject.SetActive(false);

            Release();
        }

        private IEnumerator AfloatCoroutine()
        {
            // The position at surface contact becomes the level the crate bobs around.
            _afloat = true;

            var afloatPosition = _transform.localPosition;

            var gravityScale = 0.05f;
            _rigidbody.drag = 1.5f;
            _rigidbody.gravityScale = gravityScale;

            // Every 0.25 s the small gravity flips sign, pushing the crate back up when it is
            // below the recorded level and down otherwise. The loop stops once either ending
            // clears _active.
            while (_active)
            {
                yield return new WaitForSeconds(0.25f);

                if (afloatPosition.y > _transform.localPosition.y)
                {
                    _rigidbody.gravityScale = -gravityScale;
                }
                else
                {
                    _rigidbody.gravityScale = gravityScale;
                }
            }
        }
    }
}
