/*
 * Draws one fish of a group as a UI image, whose position, rotation and scale its group controller
 * pushes in every frame. Activate stores the species and base position, then activates the object.
 * Awake reads both values, so it depends on running after those assignments. Start sizes and tints
 * the image and starts the species animation at a random phase. Update adds a sine bob to the
 * stored position and applies the stored rotation and scale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Level.Fishes
{
    public class FishControlled : ApplicationScript<GameApplication, GameManager>
    {
        private FishId _fishId;
        private Animator _animator;
        private Image _image;
        private RectTransform _transform;
        private Quaternion _rotation;
        private Vector3 _position;
        private Vector3 _scale;

        private float _positionDistortionTime;
        private float _positionDistortionScale;
        private float _animationSpeed;

        private readonly int _animationSpeedHash = Animator.StringToHash("Speed");

        public Vector3 Position
        {
            set { _position = value; }
        }

        public Vector3 Scale
        {
            set { _scale = value; }
        }

        public Quaternion Rotation
        {
            set { _rotation = value; }
        }

        public void SetAnimationSpeed(float value)
        {
            // Requests within 0.1 of the last stored speed are ignored, so small velocity jitter
            // does not reach the animator every frame; for example, stored 1.0 and new 1.08 is
            // skipped.
            if (Mathf.Abs(_animationSpeed - value) <= 0.1)
            {
                return;
            }

            _animationSpeed = value;

            // The stored speed stays unclamped while the animator receives 0.25 to 3, so a request
            // of 5 plays at 3.
            _animator.SetFloat(_animationSpeedHash, Mathf.Clamp(_animationSpeed, 0.25f, 3f));
        }

        public void Activate(Vector3 position, FishId fishId)
        {
            _fishId = fishId;
            _position = position;

            SetActive(true);
        }

        #region MonoBehaviour

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _transform = GetComponent<RectTransform>();
            _image = GetComponent<Image>();

            // A random starting phase for the bob keeps fish in the same group from moving in
            // step.
            _positionDistortionTime = Random.Range(-1.6f, 1.6f);
            _positionDistortionScale = Specification.Fish.GetPositionDistortionScale(_fishId);

            _transform.localPosition = _position;
        }

        private void Start()
        {
            _transform.sizeDelta = Specification.Fish.GetImageSize(_fishId);

            if (_fishId != FishId.Big1)
            {
                var sizeValue = Random.Range(0.85f, 1.25f);
                // Size 0.85 to 1.25 maps linearly onto alpha 0.5 to 0.75, so larger fish are more
                // opaque; for example, size 1.05 gives t = 0.5 and alpha 0.625.
                var alphaValue = Mathf.Lerp(0.5f, 0.75f, Mathf.InverseLerp(0.85f, 1.25f, sizeValue));

                _transform.sizeDelta = _transform.sizeDelta.Scale(sizeValue, true);
                _image.color = new Color(1f, 1f, 1f, alphaValue);
            }
            else
            {
                // Big1 keeps its specified size and uses a fixed alpha of 0.75.
                _image.color = new Color(1f, 1f, 1f, 0.75f);
            }

            var offset = Random.Range(0f, 1f);

            _animator.SetFloat(_animationSpeedHash, 0.25f);
            // The third argument is a normalized start time on layer 0, so each fish begins at a
            // random point in its animation.
            _animator.Play(Specification.Fish.GetAnimationHash(_fishId), 0, offset);
        }

        private void Update()
        {
            // The phase advances 2 radians per second, so each bob lasts about 3.14 seconds and
            // rises and falls by _positionDistortionScale.
            var offset = Mathf.Sin(_positionDistortionTime) * _positionDistortionScale;

            _transform.localPosition = new Vector2(_position.x, _position.y + offset);
            _positionDistortionTime += Time.deltaTime * 2f;

            _transform.rotation = _rotation;
            _transform.localScale = _scale;
        }

        #endregion
    }
}
