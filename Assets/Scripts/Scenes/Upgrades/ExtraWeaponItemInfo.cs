/*
 * Lets the player move extra-weapon charges between a shared buffer in GameManager.Progress and
 * this weapon's own count, using an increase and a decrease button. Refresh caches availability,
 * count and buffer, and it enables each button only when a move in that direction is possible. A
 * press starts a coroutine that repeats the move while the button is held. A release either ends
 * that repeat or, for a short tap, makes a single move, and each move saves progress.
 */
using System;
using System.Collections;
using Assets.Scripts.AppServices;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class ExtraWeaponItemInfo : ApplicationScript<GameApplication, GameManager>
    {
        private bool _available;
        private int _count;
        private int _buffer;
        /// <summary>
        /// Set once a hold has lasted past the first delay, telling OnButtonUp that the coroutine
        /// has already made the moves and no extra tap move may be added.
        /// </summary>
        private bool _exchangeValueCoroutineActive;
        private Coroutine _exchangeValueCoroutine;
        public ExtraWeaponIcons Icons;
        public ExtraWeaponId ExtraWeaponId;
        public Image Icon;
        public Image Locked;
        public Text CountText;
        public Button IncreaseButton;
        public Button DecreaseButton;

        public void OnButtonDown(int id)
        {
            if (_available == false)
            {
                return;
            }

            if (_exchangeValueCoroutine != null)
            {
                StopCoroutine(_exchangeValueCoroutine);
            }

            // Reset on each new press, so an earlier hold does not suppress the move for the next
            // tap.
            _exchangeValueCoroutineActive = false;
            _exchangeValueCoroutine = StartCoroutine(ExchangeValueCoroutine(id));
        }

        public void OnButtonUp(int id)
        {
            // The click sound plays even when the weapon is locked, because it comes before the
            // availability check.
            Application.SoundManager.Play(Sound.ButtonClick);

            if (_available == false)
            {
                return;
            }

            if (_exchangeValueCoroutine != null)
            {
                StopCoroutine(_exchangeValueCoroutine);
            }

            if (_exchangeValueCoroutineActive == true)
            {
                return;
            }

            ExchangeValue(id);
        }

        private void OnEnable()
        {
            GameManager.Progress.ExtraWeaponBufferChanged += Refresh;
            GameManager.Progress.ExtraWeaponChanged += Refresh;
        }

        private void OnDisable()
        {
            GameManager.Progress.ExtraWeaponBufferChanged -= Refresh;
            GameManager.Progress.ExtraWeaponChanged -= Refresh;
        }

        private void Start()
        {
            Initialize();
            Refresh();
        }

        private void Initialize()
        {
            switch (ExtraWeaponId)
            {
                case ExtraWeaponId.Freeze:
                    Icon.sprite = Icons.Freeze;
                    break;
                case ExtraWeaponId.ImpulseBomb:
                    Icon.sprite = Icons.ImpulseBomb;
                    break;
                case ExtraWeaponId.TimeWarp:
                    Icon.sprite = Icons.TimeWarp;
                    break;
                case ExtraWeaponId.Boost:
                    Icon.sprite = Icons.ShipBoost;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void Refresh()
        {
            _available = Specification.ExtraWeapon.IsAvailable(ExtraWeaponId, GameManager.Progress);
            _count = GameManager.Progress.GetExtraWeaponCount(ExtraWeaponId);
            _buffer = GameManager.Progress.ExtraWeaponBuffer;

            CountText.text = _count.ToString();
            Locked.SetActive(_available == false);
            CountText.SetActive(_available == true);
            IncreaseButton.interactable = _available && _buffer > 0;
            DecreaseButton.interactable = _available && _count > 0;
        }

        private void ExchangeValue(int id)
        {
            // A positive id moves one charge from the buffer to this weapon, and zero or a
            // negative id moves one back. Both directions use _count and _buffer as last read by
            // Refresh, and nothing happens when the source side is empty.
            if (id > 0)
            {
                if (_buffer > 0)
                {
                    GameManager.Progress.SetExtraWeaponCount(ExtraWeaponId, _count + 1);
                    GameManager.Progress.ExtraWeaponBufferDecrease();
                    GameManager.Progress.Save();
                }
            }
            else
            {
                if (_count > 0)
                {
                    GameManager.Progress.SetExtraWeaponCount(ExtraWeaponId, _count - 1);
                    GameManager.Progress.ExtraWeaponBufferIncrease();
                    GameManager.Progress.Save();
                }
            }
        }

        private IEnumerator ExchangeValueCoroutine(int id)
        {
            // Holding for about 0.75 s makes moves at roughly 0.5, 0.6 and 0.7 s, three in total,
            // and then OnButtonUp stops the loop.
            yield return new WaitForSeconds(0.5f);
            _exchangeValueCoroutineActive = true;
            while (true)
            {
                ExchangeValue(id);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
