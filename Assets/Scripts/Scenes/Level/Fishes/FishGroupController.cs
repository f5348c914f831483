/*
 * Moves a school of fish across the background. This object's transform acts as an invisible
 * controller that steers toward a target beyond the left or right edge. A separate reference
 * transform chases the controller with SmoothDamp and carries each fish at its fixed offset,
 * rotation and facing. A coroutine rerolls the speed every few seconds and sends the target to the
 * other side once controller and reference have both arrived. A nearby bomb explosion jumps the
 * controller ahead and raises the smoothing time for two seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityFramework;
using UnityFramework.Extensions;
using UnityFramework.Utilities;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Scenes.Level.Fishes
{
    public class FishGroupController : ApplicationScript<GameApplication, GameManager>
    {
        private RectTransform _transform;
        /// <summary>
        /// Maps each fish to its fixed offset from the reference position.
        /// </summary>
        private Dictionary<FishControlled, Vector3> _fishes;
        private RectTransform _reference;
        private FishId _fishId;
        private Coroutine _bombExplosionCoroutine;
        private Vector2 _groupSize;
        private Vector2 _groupDimensions;
        private Vector3 _velocity;
        private Vector3 _controllerTarget;
        private MinMaxValue<Vector2> _controllerBounds;
        private MinMaxValue<float> _groupVerticalBounds;
        /// <summary>
        /// Starts at the minimum smoothing time and holds the maximum only during a bomb burst.
        /// </summary>
        private MinMaxCurrentValue<float> _movementSmoothTime;
        private float _controllerSpeed;
        private float _explosionSensitivity;

        public Vector3 Pos { get; set; }

        public void Activate(Transform parent, FishId fishId, bool aside)
        {
            _fishId = fishId;

            _transform = GetComponent<RectTransform>();

            // Half-extents of the area from which fish offsets are drawn.
            _groupSize = Specification.Fish.GetGroupSize(_fishId).Random();

            _movementSmoothTime = Specification.Fish.GetMovementSmoothTime(_fishId)
                .ToMinMaxCurrentValue(value => value.Min);

            _explosionSensitivity = Specification.Fish.GetExplosionSensitivity(_fishId);

            // CreateFishGroup also assigns _reference, so it must run before the positioning
            // below.
            _fishes = CreateFishGroup(parent);

            _groupDimensions = GetGroupDimensions();

            // Keeps the reference inside -340 to 170, inset by the farthest fish offset; for
            // example, a group height of 40 gives -300 to 130.
            _groupVerticalBounds = new MinMaxValue<float>(-340f + _groupDimensions.y, 170f - _groupDimensions.y);

            var controllerTargetVerticalBounds = Specification.Fish.GetControllerTargetVerticalBounds(_fishId);

            // Target x lies beyond ±800, pushed out by the group's half-width. Target y is
            // narrowed by the spec bounds: a group range of -300 to 130 with spec Min 20 and Max
            // 30 gives -270 to 110.
            _controllerBounds = new MinMaxValue<Vector2>(
                new Vector2(-800f - _groupDimensions.x,
                    _groupVerticalBounds.Min + controllerTargetVerticalBounds.Max),
                new Vector2(800f + _groupDimensions.x,
                    _groupVerticalBounds.Max - controllerTargetVerticalBounds.Min));

            _controllerSpeed = Specification.Fish.GetControllerMovementSpeed(_fishId).Random();
            _controllerTarget = GetControllerTargetPosition(true);

            if (aside)
            {
                // When set aside, the group starts already at its off-screen target, so the
                // coroutine soon sends it across the screen.
                _transform.localPosition = _controllerTarget;
                _reference.localPosition = _controllerTarget;
            }
            else
            {
                // Otherwise the group starts on screen, and the reference sits 100 units behind
                // the controller, away from the target, so the fish already face their direction
                // of travel.
                _transform.localPosition = new Vector2(Random.Range(-600f, 600f), _controllerTarget.y);
                _reference.localPosition = _transform.localPosition -
                                           (_controllerTarget - _transform.localPosition).normalized * 100f;
            }

            // When the target is on the left, the y axis is flipped so the roughly 180° rotation
            // computed in Update does not draw the fish upside down.
            _reference.localScale = _controllerTarget.x > 0
                ? new Vector3(1, 1, 1)
                : new Vector3(1, -1, 1);

            // Throws if the specified vertical range, shrunk by the group size and spec bounds, is
            // empty.
            if (-340f + _groupSize.y + controllerTargetVerticalBounds.Max >
                170f - _groupSize.y - controllerTargetVerticalBounds.Min)
            {
                throw new InvalidOperationException("Controller bounds specification is invalid");
            }

            if (_controllerBounds.Min.y > _controllerBounds.Max.y)
            {
                throw new InvalidOperationException("Controller bounds are invalid");
            }

            // Reactivation lets Start and Update run now that the state is built.
            SetActive(true);
        }

        public void OnBombExplosion(BombExplosionInfo bombExplosionInfo)
        {
            // Measures the distance from the explosion to a horizontal segment spanning the
            // group's width through the reference, using only x and y.
            var distance = new Vector2(bombExplosionInfo.Position.x, bombExplosionInfo.Position.y)
                .DistanceToSegment(
                    new Vector2(_reference.localPosition.x - _groupDimensions.x, _reference.localPosition.y),
                    new Vector2(_reference.localPosition.x + _groupDimensions.x, _reference.localPosition.y));

            if (distance > _explosionSensitivity)
            {
                return;
            }

            // A new explosion within range restarts the burst, so its two-second timer begins
            // again.
            if (_bombExplosionCoroutine != null)
            {
                StopCoroutine(_bombExplosionCoroutine);
            }

            _bombExplosionCoroutine = StartCoroutine(BombExplosionCoroutine());
        }

        #region MonoBehaviour

        private void Awake()
        {
            // Keeps Start and Update from running until Activate has built the group and
            // reactivated the object.
            SetActive(false);
        }

        private void Start()
        {
            StartCoroutine(ControllerTargetCoroutine());
        }

        private void Update()
        {
            // While a burst is running, the controller stays where BombExplosionCoroutine put it.
            // Otherwise it moves straight toward the target at _controllerSpeed units per second.
            if (_bombExplosionCoroutine == null)
            {
                var direction = (_controllerTarget - _transform.localPosition).normalized;

                _transform.localPosition += direction * _controllerSpeed * Time.deltaTime;
            }

            var controllerDirection = _transform.localPosition - _reference.localPosition;
            var angle = Mathf.Atan2(controllerDirection.y, controllerDirection.x) * Mathf.Rad2Deg;

            var targetRotation = Quaternion.AngleAxis(angle, Vector3.forward);

            // _velocity carries the SmoothDamp state between frames, so it must not be reset
            // elsewhere.
            var smoothPos = Vector3.SmoothDamp(_reference.localPosition, _transform.localPosition,
                ref _velocity, _movementSmoothTime.Current);

            // Only y is clamped, so the reference can follow the controller off screen
            // horizontally.
            _reference.localPosition = new Vector2(smoothPos.x,
                Mathf.Clamp(smoothPos.y, _groupVerticalBounds.Min, _groupVerticalBounds.Max));

            _reference.rotation = targetRotation;

            // For example, a speed of 20 units per second gives an animation speed of 1.0, which
            // FishControlled then clamps to 0.25 to 3.
            var animationSpeed = _velocity.magnitude * 0.05f;

            _fishes.Keys.ForEach(fish =>
            {
                fish.Position = _reference.localPosition + _fishes[fish];
                fish.Rotation = _reference.rotation;
                fish.Scale = _reference.localScale;
                fish.SetAnimationSpeed(animationSpeed);
            });
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the reference object beside the fish under the same parent, then instantiates
        /// the drawn number of fish, each at an offset from GetFishPosition.
        /// </summary>
        private Dictionary<FishControlled, Vector3> CreateFishGroup(Transform parent)
        {
            var referenceObj = new GameObject("FishGroupReference");

            referenceObj.AddComponent<RectTransform>();

            _reference = referenceObj.GetComponent<RectTransform>();
            _reference.SetParent(parent, false);

            var fishes = new Dictionary<FishControlled, Vector3>();

            var groupCount = Specification.Fish.GetGroupCount(_fishId).Random();
            var groupDensity = Specification.Fish.GetGroupDensity(_fishId);
            var groupOffset = new Vector3(1000, 0);

            for (var i = 0; i < groupCount; i++)
            {
                var fish = UnityFramework.Utilities.Prefab.Instantiate<FishControlled>("Prefabs/FishControlled", parent, false);
                var fishPosition = GetFishPosition(fishes, groupDensity);

                fishes[fish] = fishPosition;
                // The 1000-unit x offset only affects the position each fish holds until this
                // controller's first Update replaces it.
                fish.Activate(fishPosition + groupOffset, _fishId);
            }

            return fishes;
        }

        /// <summary>
        /// Tests at most 29 candidates for a point farther than groupDensity from every placed
        /// fish. If all are too close, it returns one more, untested draw. The first fish accepts
        /// any point.
        /// </summary>
        private Vector3 GetFishPosition(Dictionary<FishControlled, Vector3> fishes, float groupDensity)
        {
            var position = new Vector2(Random.Range(-_groupSize.x, _groupSize.x),
                Random.Range(-_groupSize.y, _groupSize.y));
            var iter = 0;

            if (fishes.Any())
            {
                while (++iter < 30)
                {
                    var smallest = fishes.Min(kvp => Vector2.Distance(fishes[kvp.Key], position));

                    if (smallest > groupDensity)
                    {
                        return position;
                    }

                    position = new Vector2(Random.Range(-_groupSize.x, _groupSize.x), Random.Range(-_groupSize.y, _groupSize.y));
                }
            }

            return position;
        }

        /// <summary>
        /// With randomSide true, either edge is picked at random. Otherwise the edge opposite the
        /// current target is picked, so the group crosses the screen. In both cases y is random
        /// within the controller bounds.
        /// </summary>
        private Vector3 GetControllerTargetPosition(bool randomSide)
        {
            var y = Random.Range(_controllerBounds.Min.y, _controllerBounds.Max.y);

            return randomSide ? new Vector3(Random.value > 0.5f ? _controllerBounds.Min.x : _controllerBounds.Max.x, y) : new Vector3(_controllerTarget.x > 0 ? _controllerBounds.Min.x : _controllerBounds.Max.x, y);
        }

        /// <summary>
        /// Gives the largest absolute offsets, used for the bounds and the explosion segment.
        /// Enumerable.Max throws on an empty sequence, so the group needs at least one fish.
        /// </summary>
        private Vector2 GetGroupDimensions()
        {
            var x = _fishes.Values.Max(v => Mathf.Abs(v.x));
            var y = _fishes.Values.Max(v => Mathf.Abs(v.y));

            return new Vector2(x, y);
        }

        /// <summary>
        /// Every tick, there is a 10% chance of five times the maximum speed for 1 second;
        /// otherwise a random speed for 3 seconds. The target changes only when the controller is
        /// within 50 units of it and the reference is within 50 units of the controller.
        /// </summary>
        private IEnumerator ControllerTargetCoroutine()
        {
            var nextUpdate = 3f;

            while (true)
            {
                yield return new WaitForSeconds(nextUpdate);

                // Occasionally gonna go super-fast for visual variety

                if (Random.value > 0.9f)
                {
                    _controllerSpeed = Specification.Fish.GetControllerMovementSpeed(_fishId).Max * 5;
                    nextUpdate = 1f;
                }
                else
                {
                    _controllerSpeed = Specification.Fish.GetControllerMovementSpeed(_fishId).Random();
                    nextUpdate = 3f;
                }

                var distanceToTarget = Vector2.Distance(_transform.localPosition, _controllerTarget);

                if (distanceToTarget > 50f)
                {
                    continue;
                }

                var distanceToReference = Vector2.Distance(_transform.localPosition, _reference.localPosition);

                if (distanceToReference > 50f)
                {
                    continue;
                }

                _controllerTarget = GetControllerTargetPosition(false);
                _reference.localScale = _controllerTarget.x > 0
                    ? new Vector3(1, 1, 1)
                    : new Vector3(1, -1, 1);
            }
        }

        private IEnumerator BombExplosionCoroutine()
        {
            // Places the controller 200 units ahead of the reference toward the target, while the
            // larger smoothing time makes the reference follow more slowly for two seconds.
            var direction = (_controllerTarget - _transform.localPosition).normalized;

            _transform.localPosition = _reference.localPosition + direction * 200;
            _movementSmoothTime.Current = _movementSmoothTime.Max;
            _controllerSpeed = Specification.Fish.GetControllerMovementSpeed(_fishId).Max * 5;

            yield return new WaitForSeconds(2f);

            _movementSmoothTime.Current = _movementSmoothTime.Min;
            _controllerSpeed = Specification.Fish.GetControllerMovementSpeed(_fishId).Random();
            // Clearing the handle lets Update move the controller again and marks that no burst is
            // running.
            _bombExplosionCoroutine = null;
        }

        #endregion
    }
}
