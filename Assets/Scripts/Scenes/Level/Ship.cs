/*
 * Drives the player's ship in a level. Awake reads speed, health, the bomb limit and whether
 * repair, shield and mega bomb are available from Specification for the current progress.
 * FixedUpdate then regenerates health and charges, plays a periodic sonar, merges the arrow keys
 * with the on-screen button state and moves the rigidbody. Button events subscribed in OnEnable
 * set the held direction or launch bombs, the shield or a mega bomb, and launches are refused once
 * the ship is damaged. AcceptRocket lowers health, and at zero or below Damage starts the
 * explosion and a slow spinning drift; Resurrect returns the ship to its starting pose and health.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AppServices;
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;
using UnityFramework.Helpers;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Scenes.Level
{
    public class Ship : ApplicationScript<GameApplication, GameManager>
    {
        /// <summary>
        /// Local position inside the parent RectTransform; both Awake and Resurrect put the ship
        /// here.
        /// </summary>
        private readonly Vector2 _initialPosition = new Vector2(0, 218);

        private Rigidbody2D _rigidbody;

        private IPrefabFactory _bombFactory;
        private IPrefabFactory _megaBombFactory;

        private ShipMovement _movement;
        /// <summary>
        /// Every bomb this ship has launched; ThrowBomb counts only the Active ones against
        /// MaxBombs, so inactive entries stay in the list without using up the limit.
        /// </summary>
        private List<Bomb> _bombs;
        private bool _damaged;
        private float _maxSpeed;
        private float _maxEnginePitch;
        private float _accelerationTime;
        private float _decelerationTime;
        private float _health;
        /// <summary>
        /// Health restored per second while below MaxHealth; zero when the repair part is not
        /// available.
        /// </summary>
        private float _repairSpeed;
        private bool _repairAvailable;
        /// <summary>
        /// Shield and mega bomb charges run from 0 to 100, and each can be fired only when its
        /// charge has reached the maximum.
        /// </summary>
        private float _shieldChargeValue;
        private float _megaBombChargeValue;
        private float _shieldRecoverySpeed;
        private float _megaBombRecoverySpeed;
        private bool _shieldAvailable;
        private bool _megaBombAvailable;

        /// <summary>
        /// Stays true while the ship decelerates after input stops, so Move keeps writing velocity
        /// until the speed falls to 0.01 or below.
        /// </summary>
        private bool _moving;
        private float _speed;
        /// <summary>
        /// SmoothDamp state carried between fixed steps and shared by acceleration and
        /// deceleration, so the speed curve stays continuous when input changes.
        /// </summary>
        private float _speedVelocity;
        /// <summary>
        /// X position from the previous moving step; Move compares against it to notice that the
        /// ship did not actually move.
        /// </summary>
        private float _position;

        private float _nextSonarTime;

        public Canvas Canvas;
        public Buttons Buttons;
        public Image ShipImageTop;
        public Image ShipImageBottom;
        public Sprite ShipNormal;
        public Sprite ShipSurvival;
        public ShipEngine Engine;
        public ParticleSystem ShieldParticleSystem;
        public ShipExplosion Explosion;
        public AudioSource ASEngineStart;
        public AudioSource ASEngineLoop;
        public AudioSource ASExplosion;
        public AudioSource ASSonar;
        public AudioSource ASShieldLaunch;

        public bool Damaged => _damaged;

        public float Health => _health;

        public float ShieldChargeValue => _shieldChargeValue;

        public float MegaBombChargeValue => _megaBombChargeValue;

        public int MaxHealth { get; private set; }

        public int MaxShieldChargeValue { get; private set; }

        public int MaxMegaBombChargeValue { get; private set; }

        public SecureNumber Score { get; private set; }

        public int MaxBombs { get; private set; }

        /// <summary>
        /// Counts on every read, so the value reflects bombs that have deactivated since they were
        /// thrown.
        /// </summary>
        public int ActiveBombs => _bombs.Count(b => b.Active);

        /// <summary>
        /// Runs only when the engine effect is enabled in the graphics settings. An exception from
        /// enabling the particles or starting the coroutine is logged and sent as a non-fatal
        /// analytics error instead of propagating.
        /// </summary>
        public void StartEngine()
        {
            if (Specification.Graphics.ShipEngineEnabled)
            {
                try
                {
                    Engine.Enable();

                    StartCoroutine(StartEngineCoroutine());
                }
                catch (Exception exc)
                {
                    Log.Error(exc);

                    Application.Analytics.SendError($"[W] {exc.Message} Assets.Scripts.Scenes.Level.Ship::StartEngine", false);
                }
            }
        }

        /// <summary>
        /// Health becomes a fraction of the progress-based maximum; a ratio of 0.5 with a maximum
        /// of 200 gives 100. The drag, gravity, spin and velocity set by Damage are undone, the
        /// colours faded by FixedUpdate return to full, and the ship goes back to its starting
        /// pose.
        /// </summary>
        public void Resurrect(float healthRatio)
        {
            _health = Specification.Ship.GetHealth(GameManager.Progress) * healthRatio;

            _rigidbody.angularDrag = 0.05f;
            _rigidbody.angularVelocity = 0;
            _rigidbody.rotation = 0;
            _rigidbody.gravityScale = 0;
            _rigidbody.velocity = Vector2.zero;

            _damaged = false;

            ShipImageTop.color = "#FFFFFFFF".ToColor();
            ShipImageBottom.color = "#FFFFFFC8".ToColor();

            RectTransform transform = (RectTransform) _rigidbody.transform;

            transform.localPosition = _initialPosition;
            transform.localEulerAngles = Vector3.zero;

            // Start runs after the colour reset, so in Survival mode its darker bottom tint
            // replaces the one set above.
            Start();
        }

        /// <summary>
        /// Damage is subtracted with no lower bound, so health can go negative; any result at or
        /// below zero triggers Damage.
        /// </summary>
        public void AcceptRocket(Rocket rocket)
        {
            _health -= rocket.Damage;

            if (_health <= 0)
            {
                Damage();
            }
        }

        /// <summary>
        /// Rewards count only while the ship is intact.
        /// </summary>
        public void AcceptReward(Reward reward)
        {
            if (!_damaged)
            {
                Score = Score + reward.Score;
            }
        }

        /// <summary>
        /// Subscribes the eight input handlers; OnDisable removes the same eight, so a disabled
        /// ship ignores the buttons.
        /// </summary>
        void OnEnable()
        {
            Buttons.MoveRightButtonDown += OnMoveRightButtonDown;
            Buttons.MoveRightButtonUp += OnMoveRightButtonUp;
            Buttons.MoveLeftButtonDown += OnMoveLeftButtonDown;
            Buttons.MoveLeftButtonUp += OnMoveLeftButtonUp;
            Buttons.BombRightButtonClick += OnBombRightButtonClick;
            Buttons.BombLeftButtonClick += OnBombLeftButtonClick;
            Buttons.ShieldButtonClick += OnShieldButtonClick;
            Buttons.MegaBombButtonClick += OnMegaBombButtonClick;
        }

        void OnDisable()
        {
            Buttons.MoveRightButtonDown -= OnMoveRightButtonDown;
            Buttons.MoveRightButtonUp -= OnMoveRightButtonUp;
            Buttons.MoveLeftButtonDown -= OnMoveLeftButtonDown;
            Buttons.MoveLeftButtonUp -= OnMoveLeftButtonUp;
            Buttons.BombRightButtonClick -= OnBombRightButtonClick;
            Buttons.BombLeftButtonClick -= OnBombLeftButtonClick;
            Buttons.ShieldButtonClick -= OnShieldButtonClick;
            Buttons.MegaBombButtonClick -= OnMegaBombButtonClick;

            _bombFactory?.Dispose();
            _megaBombFactory?.Dispose();
        }

        /// <summary>
        /// Progress-dependent values are read once here. Only health is read again, in Resurrect.
        /// Each charge starts full when its part is available and at zero otherwise.
        /// </summary>
        void Awake()
        {
            _bombs = new List<Bomb>();
            _maxSpeed = Specification.Ship.GetMaxSpeed(GameManager.Progress);
            _maxEnginePitch = Specification.Ship.GetMaxEnginePitch(GameManager.Progress);
            _accelerationTime = Specification.Ship.GetAccelerationTime(GameManager.Progress);
            _decelerationTime = Specification.Ship.GetDecelerationTime(GameManager.Progress);
            _repairAvailable = Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Repair, GameManager.Progress);
            // Dividing by 60 gives the per-second rate that FixedUpdate scales by deltaTime; a
            // spec value of 60 restores 1 health per second.
            _repairSpeed = _repairAvailable ? Specification.Ship.GetRepairSpeed(GameManager.Progress) / 60f : 0;
            _rigidbody = gameObject.GetComponent<Rigidbody2D>();
            _bombFactory = PrefabFactories.BombFactory;
            _megaBombFactory = PrefabFactories.MegaBombFactory;
            // The first sonar ping comes 10 seconds after Awake; FixedUpdate spaces later pings 8
            // to 12 seconds apart.
            _nextSonarTime = Time.time + 10;
            _health = Specification.Ship.GetHealth(GameManager.Progress);
            _shieldAvailable = Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Shield, GameManager.Progress);
            _shieldChargeValue = _shieldAvailable ? 100 : 0;
            // The spec value is the time for a full recharge: with 20, the shield gains 100 / 20 =
            // 5 charge per second and refills from zero in 20 seconds.
            _shieldRecoverySpeed = _shieldAvailable ? 100 / Specification.Ship.GetShieldRecoverySpeed(GameManager.Progress) : 0;
            _megaBombAvailable = Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.MegaBomb, GameManager.Progress);
            _megaBombChargeValue = _megaBombAvailable ? 100 : 0;
            // Derived the same way as the shield rate.
            _megaBombRecoverySpeed = _megaBombAvailable ? 100 / Specification.Ship.GetMegaBombRecoverySpeed(GameManager.Progress) : 0;

            RectTransform transform = (RectTransform) _rigidbody.transform;

            transform.localPosition = _initialPosition;

            // Rounds the starting health, so 149.6 becomes 150; repair in FixedUpdate clamps to
            // this rounded value.
            MaxHealth = Mathf.RoundToInt(_health);
            MaxShieldChargeValue = 100;
            MaxMegaBombChargeValue = 100;
            MaxBombs = Specification.Ship.GetMaxBombs(GameManager.Progress);
            Score = new SecureNumber(0);
        }

        /// <summary>
        /// Also called from Resurrect. Picks the top sprite for the game mode and throws for any
        /// mode other than Campaign or Survival.
        /// </summary>
        void Start()
        {
            ASExplosion.volume = Random.Range(1, 1);
            ASSonar.volume = 0.5f;
            ASShieldLaunch.volume = 0.2f;

            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    ShipImageTop.sprite = ShipNormal;
                    break;
                case GameMode.Survival:
                    ShipImageTop.sprite = ShipSurvival;
                    ShipImageBottom.color = "#5D5D5DA3".ToColor();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(GameManager.GameMode));
            }
        }

        /// <summary>
        /// Once damaged, only the fade runs: alpha drops by 0.05 per second, so a fully opaque
        /// image needs 20 seconds to vanish. Regeneration, sonar and steering stop, and the wreck
        /// moves only under the physics set by Damage.
        /// </summary>
        void FixedUpdate()
        {
            if (_damaged)
            {
                ShipImageTop.color = new Color(1, 1, 1, ShipImageTop.color.a - 0.05f * Time.deltaTime);
                ShipImageBottom.color = new Color(ShipImageBottom.color.r, ShipImageBottom.color.g, ShipImageBottom.color.b, ShipImageBottom.color.a - 0.05f * Time.deltaTime);

                return;
            }
            
            // Repair, shield and mega bomb charge each grow by rate times deltaTime and are
            // clamped to their maximum.
            if (_repairAvailable && _health < MaxHealth)
            {
                _health = Mathf.Clamp(_health + _repairSpeed * Time.deltaTime, 0, MaxHealth);
            }
            
            if (_shieldAvailable && _shieldChargeValue < MaxShieldChargeValue)
            {
                _shieldChargeValue = Mathf.Clamp(_shieldChargeValue + _shieldRecoverySpeed * Time.deltaTime, 0, MaxShieldChargeValue);
            }
            
            if (_megaBombAvailable && _megaBombChargeValue < MaxMegaBombChargeValue)
            {
                _megaBombChargeValue = Mathf.Clamp(_megaBombChargeValue + _megaBombRecoverySpeed * Time.deltaTime, 0, MaxMegaBombChargeValue);
            }

            if (Time.time > _nextSonarTime)
            {
                Application.SoundManager.PlaySound(ASSonar);

                _nextSonarTime = Time.time + UnityEngine.Random.Range(8f, 12f);
            }

            // Either the keyboard or the on-screen button is enough, and right is checked first,
            // so it wins when both directions are held.
            ShipMovement movement = ShipMovement.None;
            
            if (Input.GetKey(KeyCode.RightArrow) || _movement == ShipMovement.Right)
            {
                movement = ShipMovement.Right;
            }
            else if (Input.GetKey(KeyCode.LeftArrow) || _movement == ShipMovement.Left)
            {
                movement = ShipMovement.Left;
            }

            if (Specification.Graphics.ShipEngineEnabled && Engine != null)
            {
                Engine.Move(movement);
            }

            Move(movement);
        }

        /// <summary>
        /// Refuses to throw while MaxBombs bombs are still active. The bomb is parented to the
        /// canvas without keeping its world position, then offset 90 units to the chosen side and
        /// 45 below the ship's local position. From (0, 218), a right bomb lands at (90, 173).
        /// </summary>
        private void ThrowBomb(bool right)
        {
            if (_bombs.Count(b => b.Active) >= MaxBombs)
            {
                return;
            }

            var position = _rigidbody.transform.localPosition;
            var bomb = _bombFactory.Instantiate().GetComponent<Bomb>();
            bomb.transform.SetParent(Canvas.transform, false);
            bomb.transform.localPosition = right
                ? new Vector2(position.x + 90f, position.y - 45f)
                : new Vector2(position.x - 90f, position.y - 45f);
            bomb.gameObject.SetActive(true);

            // Keeps the same Bomb instance from being tracked twice if the factory hands back one
            // already in the list.
            if (!_bombs.Contains(bomb))
            {
                _bombs.Add(bomb);
            }
        }

        /// <summary>
        /// Fires only with a full charge. Setting the charge to zero lets FixedUpdate start
        /// refilling it. The launch plays a sound and the shield particle system.
        /// </summary>
        private void ThrowShield()
        {
            if (!_shieldAvailable || _shieldChargeValue < MaxShieldChargeValue)
            {
                return;
            }

            _shieldChargeValue = 0;
            
            Application.SoundManager.PlaySound(ASShieldLaunch);

            ShieldParticleSystem.Play();
        }

        /// <summary>
        /// Needs a full charge, which it empties. It spawns the mega bomb 45 units directly below
        /// the ship and shows the usage tip with an empty callback.
        /// </summary>
        private void ThrowMegaBomb()
        {
            if (!_megaBombAvailable || _megaBombChargeValue < MaxMegaBombChargeValue)
            {
                return;
            }

            _megaBombChargeValue = 0;

            var position = _rigidbody.transform.localPosition;
            var megaBomb = _megaBombFactory.Instantiate().GetComponent<MegaBomb>();
            megaBomb.transform.SetParent(Canvas.transform, false);
            megaBomb.transform.localPosition = new Vector2(position.x, position.y - 45f);
            megaBomb.gameObject.SetActive(true);
            
            Application.Tips.ShowTip(TipId.MegaBombUsage, ResourceStrings.Tip, true, () => {});
        }

        /// <summary>
        /// Eases _speed towards plus or minus _maxSpeed over _accelerationTime while a direction is
        /// held. After release it eases back to zero over _decelerationTime, then snaps to zero and
        /// clears _moving once the speed is 0.01 or less.
        /// </summary>
        private void Move(ShipMovement movement)
        {
            if (movement != ShipMovement.None)
            {
                float maxSpeed = movement == ShipMovement.Left ? -_maxSpeed : _maxSpeed;

                _speed = Mathf.SmoothDamp(_speed, maxSpeed, ref _speedVelocity, _accelerationTime);
                _moving = true;
            }
            else if (_moving)
            {
                if (Mathf.Abs(_speed) > 0.01f)
                {
                    _speed = Mathf.SmoothDamp(_speed, 0, ref _speedVelocity, _decelerationTime);
                }
                else
                {
                    _speed = 0;
                    _moving = false;
                }
            }

            if (_moving)
            {
                _rigidbody.velocity = new Vector2(_speed, 0);

                // When the x position has not changed since the last moving step, speed is zeroed,
                // so the next SmoothDamp starts from rest instead of carrying speed the ship could
                // not use.
                if (Mathf.Approximately(_position, _rigidbody.transform.localPosition.x))
                {
                    _speed = 0;
                }
                else
                {
                    _position = _rigidbody.transform.localPosition.x;
                }
            }

            // Engine pitch follows the speed fraction: with a max speed of 4, a speed of -2 and a
            // max pitch of 2, t is 0.5 and the pitch is 1.5.
            float t = Mathf.InverseLerp(0, _maxSpeed, Mathf.Abs(_speed));
            ASEngineLoop.pitch = Mathf.Lerp(1, _maxEnginePitch, t);
        }

        /// <summary>
        /// The direction of travel at the moment of death picks the fall. Moving right gives a
        /// negative torque and a 0.2 drift to the right; otherwise the torque is positive and the
        /// drift goes left. The small gravity scale makes the wreck sink slowly, and the higher
        /// angular drag damps the spin.
        /// </summary>
        private void Damage()
        {
            _damaged = true;

            if (Engine != null)
            {
                Engine.Disable();
            }

            Explosion.Enable();
            Application.SoundManager.PlaySound(ASExplosion);
            Application.SoundManager.StopSound(ASEngineLoop);

            bool right = _rigidbody.velocity.x > 0;

            _rigidbody.angularDrag = 0.3f;
            _rigidbody.gravityScale = 0.01f;
            _rigidbody.AddTorque(right ? -0.1f : 0.1f, ForceMode2D.Impulse);
            _rigidbody.velocity = new Vector2(right ? 0.2f : -0.2f, 0);
        }

        /// <summary>
        /// Plays the start sound and waits one second. It then starts the loop silent and raises
        /// its volume by 0.01 per frame until it reaches 0.5, about 50 frames, before setting full
        /// volume.
        /// </summary>
        IEnumerator StartEngineCoroutine()
        {
            ASEngineStart.volume = 0.9f;
            Application.SoundManager.PlaySound(ASEngineStart);

            yield return new WaitForSeconds(1f);

            ASEngineLoop.volume = 0;
            Application.SoundManager.PlaySound(ASEngineLoop, true);

            while (ASEngineLoop.volume < 0.5f)
            {
                ASEngineLoop.volume += 0.01f;

                yield return new WaitForEndOfFrame();
            }

            ASEngineLoop.volume = 1;
        }
        
        /// <summary>
        /// The bomb, shield and mega bomb clicks are all ignored once the ship is damaged.
        /// </summary>
        private void OnBombLeftButtonClick()
        {
            if (!_damaged)
            {
                ThrowBomb(false);
            }
        }

        private void OnBombRightButtonClick()
        {
            if (!_damaged)
            {
                ThrowBomb(true);
            }
        }

        /// <summary>
        /// A release clears only its own direction, so letting go of left after pressing right
        /// keeps the ship moving right.
        /// </summary>
        private void OnMoveLeftButtonUp()
        {
            if (_movement == ShipMovement.Left)
            {
                _movement = ShipMovement.None;
            }
        }

        /// <summary>
        /// Pressing either direction replaces the one held before.
        /// </summary>
        private void OnMoveLeftButtonDown()
        {
            _movement = ShipMovement.Left;
        }

        private void OnMoveRightButtonUp()
        {
            if (_movement == ShipMovement.Right)
            {
                _movement = ShipMovement.None;
            }
        }

        private void OnMoveRightButtonDown()
        {
            _movement = ShipMovement.Right;
        }

        private void OnShieldButtonClick()
        {
            if (!_damaged)
            {
                ThrowShield();
            }
        }

        private void OnMegaBombButtonClick()
        {
            if (!_damaged)
            {
                ThrowMegaBomb();
            }
        }
    }
}
