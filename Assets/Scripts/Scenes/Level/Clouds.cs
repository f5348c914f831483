/*
 * Animates a fixed set of cloud sprites as short-lived drifting particles. Awake wraps each sprite
 * in a Cloud, Start deactivates all of them, and Prewarm seeds three clouds and steps them 500
 * times. Update activates a random inactive cloud when the spawn delay has passed and moves the
 * active ones. Each Cloud shrinks or grows from its birth size to its die size and fades through
 * three opacity stops. It deactivates itself once its life runs out, which lets the next spawn
 * reuse it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.Extensions;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Scenes.Level
{
	public class Clouds : ApplicationScript
	{
		private Cloud[] _clouds;
		private float _lastSpawnTime;

		public GameObject[] Sprites;
		public bool Prewarm;
		public float Multiplier = 1f;
		public float SpawnDelay = 3f;
		public float Life = 100f;
		public float LifeDeviation;
		public Vector2 Position = new Vector2(0f, 0f);
		public Vector2 PositionDeviation = new Vector2(0f, 0f);
		public Vector2 Speed = new Vector2(0f, 1f);
		public Vector2 SpeedDeviation = new Vector2(0f, 0f);
		public Vector2 SizeBirth = new Vector2(100f, 100f);
		public Vector2 SizeBirthDeviation = new Vector2(0f, 0f);
		public Vector2 SizeDie = new Vector2(0f, 0f);
		public Vector2 SizeDieDeviation = new Vector2(0f, 0f);
		public float OpacityBirth = 1f;
		public float OpacityBirthDeviation;
		public float OpacityMiddle = 1f;
		public float OpacityMiddleDeviation;
		public float OpacityDie;
		public float OpacityDieDeviation;

		public void SetOpacity(float opacity)
		{
			// _clouds is built in Awake, so this works only after Awake has run.
			_clouds.ForEach(c => c.OpacityMultiplier = opacity);
		}

		private void Awake()
		{
			_clouds = Sprites.Select(c => new Cloud(c)).ToArray();
		}

		private void Start()
		{
			_clouds.ForEach(c => c.Active = false);
			if (Prewarm)
				DoPrewarm();
		}

		private void Update()
		{
			// Zero means no cloud has spawned yet. Otherwise the delay is divided by Multiplier;
			// for example, SpawnDelay 3 and Multiplier 2 spawn a cloud every 1.5 seconds.
			if (Mathf.Approximately(_lastSpawnTime, 0f) || Time.time - _lastSpawnTime > SpawnDelay/Multiplier)
				SpawnCloud();
			MoveClouds();
		}

		private void DoPrewarm()
		{
			// Three clouds are activated, then advanced 500 steps using the current frame's
			// deltaTime, so the sky starts already populated.
			while (_clouds.Count(c => c.Active) < 3)
				SpawnCloud();
			for (int i = 0; i < 500; i++)
				MoveClouds();
		}

		private void MoveClouds()
		{
			_clouds.Where(c => c.Active).ForEach(c => c.Move());
		}

		private void SpawnCloud()
		{
			var cloud = GetInactiveCloud();
			if (cloud != null)
				ActivateCloud(cloud);
		}

		private Cloud GetInactiveCloud()
		{
			var inactiveClouds = _clouds.Where(c => !c.Active).ToArray();
			// A random free sprite is picked; when every sprite is in use, null is returned and
			// the spawn is skipped.
			return inactiveClouds.Length > 0 ? inactiveClouds[Random.Range(0, inactiveClouds.Length)] : null;
		}

		private void ActivateCloud(Cloud inactiveCloud)
		{
			// Each randomized value is its base plus a uniform offset within plus or minus its
			// deviation.
			var life = Life + Random.Range(-LifeDeviation, LifeDeviation);

			var position = new Vector2(
				Position.x + Random.Range(-PositionDeviation.x, PositionDeviation.x),
				Position.y + Random.Range(-PositionDeviation.y, PositionDeviation.y));
			var speed = new Vector2(
				Speed.x + Random.Range(-SpeedDeviation.x, SpeedDeviation.x),
				Speed.y + Random.Range(-SpeedDeviation.y, SpeedDeviation.y));

			var sizeBirth = new Vector2(
				SizeBirth.x + Random.Range(-SizeBirthDeviation.x, SizeBirthDeviation.x),
				SizeBirth.y + Random.Range(-SizeBirthDeviation.y, SizeBirthDeviation.y));
			var sizeDie = new Vector2(
				SizeDie.x + Random.Range(-SizeDieDeviation.x, SizeDieDeviation.x),
				SizeDie.y + Random.Range(-SizeDieDeviation.y, SizeDieDeviation.y));

			var opacityBirth = OpacityBirth + Random.Range(-OpacityBirthDeviation, OpacityBirthDeviation);
			var opacityMiddle = OpacityMiddle + Random.Range(-OpacityMiddleDeviation, OpacityMiddleDeviation);
			var opacityDie = OpacityDie + Random.Range(-OpacityDieDeviation, OpacityDieDeviation);

			inactiveCloud.Activate(
				Multiplier,
				life,
				position,
				speed,
				new[]
				{
					sizeBirth,
					sizeDie
				},
				new[]
				{
					opacityBirth,
					opacityMiddle,
					opacityDie
				});

			// The small offset keeps the value non-zero even when Time.time is 0, so the zero test
			// in Update means only that no cloud has spawned.
			_lastSpawnTime = Time.time + 0.001f;
		}
	}

	/// <summary>
	/// Holds one sprite's motion, size and opacity for its current life. The object's active flag
	/// doubles as the in-use flag.
	/// </summary>
	public class Cloud
	{
		private readonly GameObject _cloud;
		private readonly Image _image;
		private readonly RectTransform _transform;

		private float _multiplier;
		private float _life;
		private float _currentLife;

		private Vector2 _speed;
		private Vector2[] _size;
		private float[] _opacity;
		private float _opacityMultiplier;

		public Cloud(GameObject cloud)
		{
			_cloud = cloud;
			_image = cloud.GetComponent<Image>();
			_transform = cloud.GetComponent<RectTransform>();
			OpacityMultiplier = 1f;
		}

		public float OpacityMultiplier
		{
			get { return _opacityMultiplier; }
			set { _opacityMultiplier = value; }
		}

		public bool Active
		{
			get { return _cloud.activeSelf; }
			set { _cloud.SetActive(value); }
		}

		public void Activate(float multiplier, float life, Vector2 position, Vector2 speed, Vector2[] size, float[] opacity)
		{
			// The multiplier is clamped to at least 0.1, which keeps both motion and aging from
			// stalling or reversing.
			_multiplier = Math.Max(multiplier, 0.1f);
			_life = life;
			_currentLife = life;

			_transform.localPosition = position;
			_image.color = new Color(
			   _image.color.r,
			   _image.color.g,
			   _image.color.b,
			   opacity[0]);

			_speed = speed;

			_size = size;
			_opacity = opacity;

			Active = true;
		}

		/// <summary>
		/// relativeLife runs from 1 at birth to 0 at death. Size is interpolated from size[0] to
		/// size[1]. Opacity goes from opacity[0] to opacity[1] over the first half of the life,
		/// then to opacity[2]. For example, at relativeLife 0.75 the opacity is halfway between
		/// birth and middle.
		/// </summary>
		public void Move()
		{
			// A cloud whose life has dropped below zero deactivates on its next Move and stops
			// updating.
			if (_currentLife < 0)
			{
				Active = false;
				return;
			}

			var delta = new Vector2(
				_multiplier*_speed.x*Time.deltaTime,
				_multiplier*_speed.y*Time.deltaTime);
			_transform.Translate(delta.x, delta.y, 0f);

			var relativeLife = _currentLife/_life;
			var width = Mathf.Lerp(_size[1].x, _size[0].x, relativeLife);
			var height = Mathf.Lerp(_size[1].y, _size[0].y, relativeLife);
			_transform.sizeDelta = new Vector2(width, height);

			var opacity = (relativeLife > 0.5f) 
				? Mathf.Lerp(_opacity[1], _opacity[0], (relativeLife - 0.5f)*2f) 
				: Mathf.Lerp(_opacity[2], _opacity[1], relativeLife*2f);
			_image.color = new Color(
			   _image.color.r,
			   _image.color.g,
			   _image.color.b,
				opacity * _opacityMultiplier);

			// Life drains at Multiplier units per second, so a life of 100 lasts 100 seconds at
			// multiplier 1.
			_currentLife -= 1.0f*_multiplier*Time.deltaTime;
		}
	}
}
