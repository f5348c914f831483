/*
 * Runs the in-app store dialog. Show localizes the title, checks that the scene's items match the
 * products the IAP manager reports, opens the dialog on the Stars tab and fills each item with
 * price, availability and highlight. While the dialog is open it listens to PartsChanged so that
 * item availability follows progress changes. Close drops that subscription and hides the viewer
 * only after the slide-out animation ends.
 */
using System;
using System.Linq;
using Assets.Scripts.AppServices;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes
{
	public class StoreDialog : ApplicationScript<GameApplication, GameManager>
	{
		/// <summary>
		/// Which tab is shown; None is set after the close animation, so RefreshTabs would then
		/// hide both tabs.
		/// </summary>
		private enum TabId
		{
			None,
			Stars,
			Upgrades
		}

		private TabId _activeTab;

		private ToggleButtonController _btnStars;
		private ToggleButtonController _btnUpgrades;

		public GameObject Viewer;

		public SlideController Dialog;

		public Text TitleText;

		public GameObject ButtonStars;
		public GameObject ButtonUpgrades;

		public GameObject StarsTab;
		public GameObject UpgradesTab;

		/// <summary>
		/// Scene items; each Id is matched case-insensitively against IAP product ids.
		/// </summary>
		public StoreItem[] Items;

		public bool IsVisible { get { return Viewer.activeSelf; } }

		public void OnScreenOverlayClick()
		{
			Close();
		}

		public void OnCloseButtonClick()
		{
			Application.SoundManager.Play(Sound.ButtonClick);

			Close();
		}

		public void Show()
		{
			Localize();

			// Subscribed before the check, so the failure branch must remove it again to leave no
			// handler behind.
			GameManager.Progress.PartsChanged += OnPartsChanged;

			// On a mismatch the store stays hidden and only an error message appears.
			if (!VerifyItems())
			{
				GameManager.Progress.PartsChanged -= OnPartsChanged;
				Application.ShowErrorMessage(ResourceStrings.Store, ResourceStrings.StoreNotAvailableError);
				return;
			}

			Viewer.SetActive(true);

			Dialog.Show();
			Application.SoundManager.Play(Sound.DialogSwishIn);

			Application.Analytics.SendStoreScreenShown();

			// Each opening starts on the Stars tab, whatever tab was active before.
			_activeTab = TabId.Stars;
			_btnStars.Pressed = true;

			RefreshTabs();

			InitializeItems();
		}

		public void Close()
		{
			GameManager.Progress.PartsChanged -= OnPartsChanged;

			// Viewer deactivation runs in the hide callback so the slide-out animation stays
			// visible until it ends.
			Dialog.Hide(() =>
			{
				_activeTab = TabId.None;
				Viewer.SetActive(false);
			});

			Application.SoundManager.Play(Sound.DialogSwishOut);
		}

		private void Start()
		{
			// Starts hidden; Show activates it.
			Viewer.SetActive(false);

			var normalColor = "#8B8B8BD5".ToColor();
			var pressedColor = "#FFFFFFFF".ToColor();
			var offsetNormal = new Vector2(4f, -4f);
			var offsetPressed = new Vector2(2f, -2f);
			var highlightedColor = "#9C9C9CCA".ToColor();

			_btnStars = new ToggleButtonController(Application.SoundManager, ButtonStars, normalColor, pressedColor, highlightedColor, Color.white, offsetNormal, offsetPressed, false);
			// The two toggles act as a tab pair: pressing one releases the other, and releasing
			// one makes the other tab active.
			_btnStars.Changed += b =>
			{
				_activeTab = b ? TabId.Stars : TabId.Upgrades;

				if (b)
				{
					_btnUpgrades.Pressed = false;
				}

				RefreshTabs();
			};

			_btnUpgrades = new ToggleButtonController(Application.SoundManager, ButtonUpgrades, normalColor, pressedColor, highlightedColor, Color.white, offsetNormal, offsetPressed, false);
			_btnUpgrades.Changed += b =>
			{
				_activeTab = b ? TabId.Upgrades : TabId.Stars;

				if (b)
				{
					_btnStars.Pressed = false;
				}

				RefreshTabs();
			};

			_btnStars.Pressed = true;
		}

		private void Localize()
		{
			var language = GameManager.Settings.Language;

			Localization.Localize(language, ResourceStrings.Store, TitleText);
		}

		private bool VerifyItems()
		{
			var products = Application.IAPManager.GetProducts().ToArray();
			var language = GameManager.Settings.Language;

			// Succeeds only if every scene item id and every IAP product id is supported for the
			// current language and the product count equals the supported count, so an extra,
			// missing or unsupported product hides the store.
			return Items.All(item => StoreProducts.IsSupported(item.Id, language))
			       && products.All(product => StoreProducts.IsSupported(product.definition.id, language))
			       && products.Length == Assets.Scripts.AppServices.StoreProducts.GetSupportedProductsCount();
		}

		private void InitializeItems()
		{
			var language = GameManager.Settings.Language;

			Items.ForEach(item =>
			{
				// Items with no matching product keep their previous contents.
				var product = Application.IAPManager.GetProducts().FirstOrDefault(i => string.Equals(i.definition.id, item.Id, StringComparison.InvariantCultureIgnoreCase));
				if (product != null)
				{
					var info = StoreProducts.GetInfo(item.Id, language);
					// Availability depends on game progress, which is why PartsChanged reruns this
					// method.
					var available = StoreProducts.IsAvailable(item.Id, GameManager.Progress);
					var highlight = StoreProducts.IsHighlighted(item.Id);

					item.Initialize(info, product.metadata.localizedPriceString, available, highlight, OnStoreItemClick);
				}
			});
		}

		private void OnPartsChanged()
		{
			InitializeItems();
		}

		private void OnStoreItemClick(string id)
		{
			Application.IAPManager.BuyProduct(id);
		}

		/// <summary>
		/// The inactive tab is deactivated and parked at x = -500, while the active tab sits at x =
		/// 0 with its y kept.
		/// </summary>
		private void RefreshTabs()
		{
			StarsTab.SetActive(_activeTab == TabId.Stars);

			var tabTransform = StarsTab.GetComponent<RectTransform>();
			tabTransform.localPosition = new Vector2(_activeTab == TabId.Stars ? 0f : -500f, tabTransform.localPosition.y);

			UpgradesTab.SetActive(_activeTab == TabId.Upgrades);

			tabTransform = UpgradesTab.GetComponent<RectTransform>();
			tabTransform.localPosition = new Vector2(_activeTab == TabId.Upgrades ? 0f : -500f, tabTransform.localPosition.y);
		}
	}
}
