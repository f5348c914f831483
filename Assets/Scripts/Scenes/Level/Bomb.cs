/*
 * Drives one falling bomb from launch to explosion. Awake caches components and the speed range,
 * and Initialize resets animation, speed, sound volumes and bubbles on Start or on a recycled
 * re-enable. FixedUpdate then eases the downward speed from its maximum toward its minimum.
 * Touching WaterBottom, or an active Submarine that gets AcceptBomb, starts ExplodeCoroutine,
 * which clears _active, swaps the bomb image for explosion effects, stops bubbles after one
 * second, and after five more seconds hides the object and calls Release.
 */
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.ApplicationServices;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Level
{
	public class Bomb : PrefabInstance<GameApplication>
	{
		private Animator _animator;
		private readonly int _animationSpeed = Animator.StringToHash("AnimationSpeed");
		private readonly int _bombAnimation = Animator.StringToHash("BombAnimation");

		private Rigidbody2D _rigidbody;
		/// <summary>
		/// Min and Max come from the bomb specification; Current restarts at Max on each Initialize
		/// and is eased down to Min.
		/// </summary>
		private MinMaxCurrentValue<float> _speed;
		private bool _active;

		private float _speedVelocity;
		private float _decelerationTime;

		public Image BombImage;
		public BombBubbles Bubbles;
		public BombExplosion Explosion;
		public AudioSource ASLaunch;
		public AudioSource ASExplosion;
		public AudioSource ASSink;

		public bool Active
		{
			get { return _active; }
		}

		public int Damage
		{
			get { return Specification.Bomb.GetDamage(); }
		}

		private void OnEnable()
		{
			// Start runs only once per object, so a re-enabled object is reset here, and only when
			// IsRecycled is set; a first activation is left to Start.
			if (IsRecycled)
				Initialize();
		}

		private void Awake()
		{
			_rigidbody = gameObject.GetComponent<Rigidbody2D>();
			_animator = gameObject.GetComponent<Animator>();
			var speed = Specification.Bomb.GetSpeed();
			_speed = new MinMaxCurrentValue<float>(speed.Min, speed.Max, speed.Max);
			_decelerationTime = Specification.Bomb.GetDecelerationTime();
		}

		private void Start()
		{
			Initialize();
		}

		private void FixedUpdate()
		{
			if (!_active)
				return;
			// SmoothDamp moves Current toward Min over about _decelerationTime seconds. The
			// Approximately check stops the easing once Current has reached Min. The velocity is
			// negated so the bomb moves down.
			if (!Mathf.Approximately(_speed.Current, _speed.Min))
				_speed.Current = Mathf.SmoothDamp(_speed.Current, _speed.Min, ref _speedVelocity, _decelerationTime);
			_rigidbody.velocity = new Vector2(0f, -_speed.Current);
		}

		private void OnTriggerEnter2D(Collider2D coll)
		{
			// StartCoroutine runs ExplodeCoroutine up to its first yield immediately, so _active
			// is already false at the submarine check below, and a single trigger cannot explode
			// the bomb twice.
			if (_active && coll.gameObject.name == "WaterBottom")
			{
				ASExplosion.volume = Random.Range(0.2f, 0.3f);
				StartCoroutine(ExplodeCoroutine());
			}

			if (!_active || coll.gameObject.tag != "Submarine")
				return;
			var submarine = coll.gameObject.GetComponent<Submarine>();
			if (submarine == null || !submarine.Active)
				return;
			submarine.AcceptBomb(this);
			StartCoroutine(ExplodeCoroutine());
		}

		private void Initialize()
		{
			_active = true;
			// A random sign on the animation speed and a random start phase keep bombs from
			// animating in step with each other.
			var speed = Random.Range(0f, 1f) > 0.5 ? Specification.Bomb.GetAnimationSpeed() : -Specification.Bomb.GetAnimationSpeed();
			var normalizedTime = Random.Range(0f, 1f);

			_animator.SetFloat(_animationSpeed, speed);
			_animator.Play(_bombAnimation, 0, normalizedTime);

			_speed.Current = _speed.Max;

			ASLaunch.volume = Random.Range(0.7f, 0.8f);
			ASExplosion.volume = Random.Range(0.6f, 0.7f);
			ASSink.volume = Random.Range(0.8f, 1f);

			if (Specification.Graphics.BombBubblesEnabled)
				Bubbles.Enable();

			BombImage.SetActive(true);
			Application.SoundManager.PlaySound(ASLaunch);
			// ASSink keeps playing while the bomb sinks, and ExplodeCoroutine stops it.
			Application.SoundManager.PlaySound(ASSink, true);
		}

		private System.Collections.IEnumerator ExplodeCoroutine()
		{
			_active = false;
			_rigidbody.velocity = new Vector2(0f, 0f);

			BombImage.SetActive(false);
			Explosion.Enable();
			Application.SoundManager.PlaySound(ASExplosion);
			Application.SoundManager.StopSound(ASSink);

			// The bubble trail stops one second after impact, and the object is hidden and
			// released once the explosion effects have had five more seconds.
			yield return new WaitForSeconds(1f);
			Bubbles.Disable();

			yield return new WaitForSeconds(5f);
			gameObject.SetActive(false);
			Explosion.Disable();
			Release();
		}
	}
}
