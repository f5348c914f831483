/*
 * Drives one enemy submarine across the level. It takes its heading from its starting x, moves at
 * a random speed, and launches rockets upward on a randomized timer while armed. It turns around
 * after leaving the outer side of a water boundary trigger. Bombs reduce its health; at zero it
 * stops, plays the explosion, spawns rewards, raises Destroyed, and sinks until it leaves the
 * bottom trigger, where it is hidden and passed to Release. Initialize resets all of this both on
 * Start and in OnEnable for recycled instances. Spawned rockets and rewards are kept in lists so
 * callers can count or explode them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Helpers;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.ApplicationServices;
using UnityFramework.Extensions;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Scenes.Level
{
    public class Submarine : PrefabInstance<GameApplication, GameManager>
    {
        private Canvas _canvas;
        private Rigidbody2D _rigidbody;

        private IPrefabFactory _rocketFactory;
        private IPrefabFactory _rewardFactory;

        /// <summary>
        /// Every rocket instance this submarine has launched; nothing in this class removes
        /// entries, so the counters and ExplodeRockets filter on Active and on the rocket's
        /// Submarine still being this one.
        /// </summary>
        private List<Rocket> _rockets;
        private List<Reward> _rewards;

        /// <summary>
        /// Read once in Awake for this Size; each launch draws a fresh random delay from this
        /// range.
        /// </summary>
        private MinMaxValue<float> _rocketsSpawnDelay;
        private float _nextRocketLaunchTime;

        private int _health;
        private int _maxHealth;

        private bool _active;
        /// <summary>
        /// Set when health runs out and cleared only by Initialize; while set, FixedUpdate fades
        /// the hull instead of firing, and leaving WaterBottom ends the sink.
        /// </summary>
        private bool _damaged;

        public SubmarineSize Size;

        public Image SubmarineImage;
        public BarController HealthBar;

        public ParticleSystem EngineJet;
        public ParticleSystem EngineBubbles;

        public SubmarineExplosion Explosion;

        public AudioSource ASEngine;
        public AudioSource ASExplosion;

        public bool Active
        {
            get { return _active; }
        }

        public bool Armed;

        public event Action Destroyed;

        public int ActiveRockets
        {
            get { return _rockets.Count(r => r.Active && r.Submarine == this); }
        }

        public int ActiveRewards
        {
            get { return _rewards.Count(r => r.Active); }
        }

        public float Height
        {
            get { return transform.RectTransform().sizeDelta.y; }
        }

        public void ExplodeRockets()
        {
            var rockets = _rockets.Where(s => s.Active && s.Submarine == this).ToArray();
            rockets.ForEach(rocket => rocket.Explode());
        }

        public void SetPosition(Vector2 position)
        {
            float submarineImageWidth = SubmarineImage.transform.RectTransform().sizeDelta.x;
            // Pushes x outward by half the image width: with a 200 wide image, x = -500 becomes
            // -600 and x = 500 becomes 600, and x = 0 counts as the right side. Initialize reads
            // this x to choose the heading, so the position must be set before the object is
            // enabled.
            position.x = position.x < 0 ? position.x - submarineImageWidth/2 : position.x + submarineImageWidth/2;

            transform.localPosition = position;
        }

        public void AcceptBomb(Bomb bomb)
        {
            AcceptDamage(bomb.Damage);
        }

        public void AcceptBomb(MegaBomb bomb)
        {
            AcceptDamage(bomb.Damage);
        }

        private void OnEnable()
        {
            // Start runs only once per object, so a reused instance relies on this call to reset
            // health, speed and effects.
            if (IsRecycled)
                Initialize();
        }

        private void Awake()
        {
            // Rockets and rewards are parented to this canvas, which is found by name, so the
            // scene must contain a "Units Canvas" object.
            _canvas = GameObject.Find("Units Canvas").GetComponent<Canvas>();

            _rigidbody = gameObject.GetComponent<Rigidbody2D>();

            _rocketsSpawnDelay = Specification.Submarine.GetRocketsSpawnDelay(Size);

            _rocketFactory = PrefabFactories.RocketFactory;
            _rewardFactory = PrefabFactories.RewardFactory;

            _rockets = new List<Rocket>();
            _rewards = new List<Reward>();
        }

        private void Start()
        {
            Initialize();
        }

        private void FixedUpdate()
        {
            if (_damaged)
            {
                // While sinking, only the alpha drops, by 0.05 per second, and the colour channels
                // stay white; no rockets are launched.
                SubmarineImage.color = new Color(1f, 1f, 1f, SubmarineImage.color.a - 0.05f * Time.deltaTime);
                return;
            }

            if (Armed && Time.time > _nextRocketLaunchTime)
            {
                ThrowRocket();
                _nextRocketLaunchTime = Time.time + _rocketsSpawnDelay.Random();
            }
        }

        private void OnTriggerEnter2D(Collider2D coll)
        {
            if (_active)
            {
                // Heading comes from the sign of the horizontal velocity. Touching WaterLeft while
                // moving left, or WaterRight while moving right, means the hull is heading out, so
                // it stops firing.
                bool directionLeftToRight = _rigidbody.velocity.x > 0;

                if ((coll.gameObject.name == "WaterLeft" && !directionLeftToRight) ||
                    (coll.gameObject.name == "WaterRight" && directionLeftToRight))
                {
                    Armed = false;
                }
            }
        }

        private void OnTriggerExit2D(Collider2D coll)
        {
            if (_active)
            {
                bool directionLeftToRight = _rigidbody.velocity.x > 0;

                // Leaving a boundary on its outer side starts the delayed turn-around.
                if ((coll.gameObject.name == "WaterLeft" && !directionLeftToRight) ||
                    (coll.gameObject.name == "WaterRight" && directionLeftToRight))
                {
                    StartCoroutine(SwapDirectionCoroutine());
                }

                // Leaving a boundary while moving inward re-arms the hull and pushes the pending
                // launch time two seconds later.
                if ((coll.gameObject.name == "WaterLeft" && directionLeftToRight) ||
                    (coll.gameObject.name == "WaterRight" && !directionLeftToRight))
                {
                    _nextRocketLaunchTime += 2f;
                    Armed = true;
                }
            }

            // This check does not depend on _active, because a sinking hull is inactive. Exiting
            // the bottom trigger ends the sink: the object is hidden, the explosion particles are
            // stopped, and the instance is passed to Release.
            if (_damaged && coll.gameObject.name == "WaterBottom")
            {
                gameObject.SetActive(false);
                Explosion.Disable();

                Release();
            }
        }

        private void Initialize()
        {
            _active = true;
            _damaged = false;

            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    {
                        // Campaign health depends on both size and current level, while Survival
                        // health depends only on size; any other mode throws.
                        _health = Specification.Submarine.GetHealth(Size, GameManager.CurrentLevel.Level);
                    }
                    break;
                case GameMode.Survival:
                    {
                        _health = Specification.Survival.GetSubmarineHealth(Size);
                    }
                    break;
                default:
                    {
                        throw new ArgumentOutOfRangeException("GameMode");
                    }
            }

            _maxHealth = _health;

            // The first launch uses half of a drawn delay: with a range of 4 to 8 seconds, it
            // comes 2 to 4 seconds after Initialize, though only once Armed has been set.
            _nextRocketLaunchTime = Time.time + _rocketsSpawnDelay.Random()/2f;

            // Starting left of centre means travelling right. An x scale of -1 mirrors the hull
            // and health bar for the other heading, and the rotation is reset in case an earlier
            // sink left it spun.
            bool directionLeftToRight = transform.localPosition.x < 0;
            transform.localScale = new Vector3(directionLeftToRight ? 1 : -1, 1, 1);
            transform.eulerAngles = new Vector3(0, 0, 0);

            if (HealthBar != null)
            {
                HealthBar.transform.localScale = new Vector3(directionLeftToRight ? 1 : -1, 1, 1);
                HealthBar.Set(_health, _maxHealth);
            }

            float speed = Specification.Submarine.GetSpeed(Size).Random();

            // Undoes the sinking physics set in Damaged.
            _rigidbody.angularDrag = 0.05f;
            _rigidbody.gravityScale = 0;
            _rigidbody.velocity = new Vector2(directionLeftToRight ? speed : -speed, 0);

            Armed = false;

            SubmarineImage.color = Color.white;

            if (Specification.Graphics.SubmarineEngineJetEnabled)
                EngineJet.Play();

            if (Specification.Graphics.SubmarineEngineBubblesEnabled)
                EngineBubbles.Play();

            ASEngine.volume = Random.Range(0.1f, 0.15f);
            ASExplosion.volume = Random.Range(0.3f, 0.4f);
            Application.SoundManager.PlaySound(ASEngine, true);
        }

        private void ThrowRocket()
        {
            const float rocketOffset = 20f;

            float heightOffset = GetHeightOffset();

            Vector3 transformLocalPosition = transform.localPosition;
            Vector2 size = transform.RectTransform().sizeDelta;

            // The launch x is random across the hull width, minus rocketOffset on each side: a 200
            // wide rect at x = 0 gives -80 to 80. The y is the rect's top edge plus
            // GetHeightOffset.
            var xMinMax = new MinMaxValue<float>(transformLocalPosition.x - (size.x/2 - rocketOffset),
                                                 transformLocalPosition.x + (size.x/2 - rocketOffset));

            float x = Random.Range(xMinMax.Min, xMinMax.Max);

            var rocket = _rocketFactory.Instantiate().GetComponent<Rocket>();
            rocket.Submarine = this;

            // Because worldPositionStays is false, the localPosition set next is in canvas space.
            rocket.transform.SetParent(_canvas.transform, false);
            rocket.transform.localPosition = new Vector2(x, transformLocalPosition.y + size.y/2 + heightOffset);
            rocket.gameObject.SetActive(true);

            // Keeps one entry per instance, even if the factory returns one that is already
            // tracked.
            if (!_rockets.Contains(rocket))
                _rockets.Add(rocket);
        }

        private void ThrowReward()
        {
            int rewardsCount = Specification.Submarine.GetRewardsCount(Size);

            Vector3 transformLocalPosition = transform.localPosition;

            // Every reward starts at the hull's position; how many are spawned depends on Size.
            for (int i = 0; i < rewardsCount; i++)
            {
                var reward = _rewardFactory.Instantiate().GetComponent<Reward>();
                reward.Submarine = this;

                reward.transform.SetParent(_canvas.transform, false);
                reward.transform.localPosition = transformLocalPosition;
                reward.gameObject.SetActive(true);

                if (!_rewards.Contains(reward))
                    _rewards.Add(reward);
            }

        }

        private float GetHeightOffset()
        {
            // Huge uses 15 and the other sizes use 20; an unknown size throws.
            switch (Size)
            {
                case SubmarineSize.Small:
                    return 20;

                case SubmarineSize.Medium:
                    return 20;

                case SubmarineSize.Large:
                    return 20;

                case SubmarineSize.Huge:
                    return 15;
                default:
                    {
                        throw new ArgumentOutOfRangeException("Size");
                    }
            }
        }

        private IEnumerator SwapDirectionCoroutine()
        {
            // Half a second after leaving the outer boundary, the horizontal velocity is negated
            // and the x scale flipped so the sprite faces the new heading; vertical velocity is
            // kept.
            yield return new WaitForSeconds(0.5f);
            _rigidbody.velocity = new Vector2(-_rigidbody.velocity.x, _rigidbody.velocity.y);
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }

        private void AcceptDamage(int damage)
        {
            // Health has no floor, and the bar receives the raw value. At zero or below, the hull
            // is sunk first and rewards are thrown after.
            _health -= damage;
            if (HealthBar != null)
                HealthBar.Set(_health, _maxHealth);

            if (_health <= 0)
            {
                Damaged();
                ThrowReward();
            }
        }

        private void Damaged()
        {
            _active = false;
            _damaged = true;

            EngineJet.Stop();
            EngineBubbles.Stop();

            Explosion.Enable();
            Application.SoundManager.PlaySound(ASExplosion);
            Application.SoundManager.StopSound(ASEngine);
            
            // The torque sign opposes the heading, and positive torque is counter-clockwise in
            // Unity 2D, so the front end tips down. Horizontal speed is halved, vertical speed is
            // cleared, and a small gravity scale lets the hull sink slowly.
            bool directionLeftToRight = _rigidbody.velocity.x > 0;

            _rigidbody.angularDrag = 0.3f;
            _rigidbody.gravityScale = 0.01f;
            _rigidbody.AddTorque(directionLeftToRight ? -0.2f : 0.2f, ForceMode2D.Impulse);
            _rigidbody.velocity = new Vector2(_rigidbody.velocity.x/2f, 0);

            // Handlers run after the state and physics have already switched to sinking.
            NotifyDestroyed();
        }

        private void NotifyDestroyed()
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // check and the call cannot cause a null invocation.
            Action destroyed = Destroyed;
            if (destroyed != null)
                destroyed();
        }        
    }
}
