/*
 * Unity IAP store manager. Start begins initialization, which registers three consumable and six
 * non-consumable products. Unity IAP then calls OnInitialized or OnInitializeFailed; both clear
 * the pending flag and raise InitializationFinished, so listeners must check IsInitialized.
 * BuyProduct works only after success and starts a purchase. The result comes back through
 * ProcessPurchase or OnPurchaseFailed, which pass it to the callback properties and log any
 * exception those callbacks throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Log = UnityFramework.Log;

namespace Assets.Scripts.AppServices
{
  public class UnityIAPManager : MonoBehaviour, IStoreListener
  {
    /// <summary>
    /// Registered as Consumable, so they can be bought again and again.
    /// </summary>
    private static readonly string[] ConsumableProducts =
    {
      StoreProducts.Stars20,
      StoreProducts.Stars50,
      StoreProducts.Stars100
    };

    /// <summary>
    /// Registered as NonConsumable: each is bought once.
    /// </summary>
    private static readonly string[] NonConsumableProducts =
    {
      StoreProducts.UnlockArmor,
      StoreProducts.UnlockRepair,
      StoreProducts.UnlockShield,
      StoreProducts.UnlockMegaBomb,
      StoreProducts.UnlockMagnet,
      StoreProducts.UnlockAll
    };

    /// <summary>
    /// Null until OnInitialized sets it; IsInitialized and GetProducts depend on it.
    /// </summary>
    private IStoreController _storeController;
    /// <summary>
    /// Blocks a second initialization while the first is still pending.
    /// </summary>
    private bool _initializing;

    public event Action InitializationFinished;

    /// <summary>
    /// Its result is returned to Unity IAP. If it is null or throws, the purchase is reported as
    /// Complete.
    /// </summary>
    public Func<Product, PurchaseProcessingResult> PurchaseProcessedCallback { get; set; }

    public Action<Product, PurchaseFailureReason> PurchaseFailedCallback { get; set; }

    #region Unity events

    private void Start()
    {
      InitializePurchasing();
    }

    #endregion

    #region Public methods

    public bool IsInitialized()
    {
      return _storeController != null;
    }

    public IEnumerable<Product> GetProducts()
    {
      // Empty before initialization succeeds, and after a failed one.
      return IsInitialized() ? _storeController.products.all : Enumerable.Empty<Product>();
    }

    public void BuyProduct(string productId)
    {
      if (!IsInitialized())
      {
        Log.Warning("UnityIAP: Unable to buy '{0}': the store is not initialized", productId);
        return;
      }

      try
      {
        // WithID gives null for an id the store does not know.
        var product = _storeController.products.WithID(productId);
        if (product == null)
        {
          Log.Warning("UnityIAP: Unable to buy '{0}': no such product", productId);
          return;
        }

        Log.Message("UnityIAP: Buying '{0}' ...", productId);
        // The outcome arrives later through ProcessPurchase or OnPurchaseFailed.
        _storeController.InitiatePurchase(product);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "UnityIAPManager.BuyProduct()");
      }
    }

    #endregion

    #region IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
      // The flag is cleared and the controller stored before listeners are notified, so they
      // already see IsInitialized as true.
      _initializing = false;
      _storeController = controller;

      Log.Message("UnityIAP: Initialized ({0} products)", controller.products.all.Length);
      NotifyInitializationFinished();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
      // No controller is stored on failure, so IsInitialized stays false.
      _initializing = false;

      Log.Warning("UnityIAP: Initialization failed: {0}", error);
      NotifyInitializationFinished();
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
      var product = e.purchasedProduct;
      Log.Message("UnityIAP: Purchase processed: '{0}' (transaction: {1})", product.definition.id, product.transactionID);

      // Copying the property to a local reads it only once for both the check and the call.
      var callback = PurchaseProcessedCallback;
      if (ReferenceEquals(callback, null))
      {
        Log.Error("UnityIAP: No purchase processed callback for '{0}'", product.definition.id);
        return PurchaseProcessingResult.Complete;
      }

      try
      {
        // The callback's own result, Complete or Pending, is what Unity IAP receives.
        return callback.Invoke(product);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "UnityIAPManager.PurchaseProcessedCallback");
      }

      // Reached only when the callback threw.
      return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
      Log.Warning("UnityIAP: Purchase failed: '{0}', reason: {1}", product.definition.id, reason);

      var callback = PurchaseFailedCallback;
      if (!ReferenceEquals(callback, null))
      {
        try
        {
          callback.Invoke(product, reason);
        }
        catch (Exception ex)
        {
          Log.Error(ex, "UnityIAPManager.PurchaseFailedCallback");
        }
      }
    }

    #endregion

    #region Private methods

    private void InitializePurchasing()
    {
      // Returns without work if the store is already up or a start is still pending.
      if (IsInitialized() || _initializing)
      {
        return;
      }

      try
      {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (var productId in ConsumableProducts)
        {
          builder.AddProduct(productId, ProductType.Consumable);
        }

        foreach (var productId in NonConsumableProducts)
        {
          builder.AddProduct(productId, ProductType.NonConsumable);
        }

        Log.Message("UnityIAP: Initializing ...");

        // Set just before the call; the catch clears it again so the guard does not stay closed
        // after a failed start.
        _initializing = true;
        UnityPurchasing.Initialize(this, builder);
      }
      catch (Exception ex)
      {
        _initializing = false;
        Log.Error(ex, "UnityIAPManager.InitializePurchasing()");
      }
    }

    private void NotifyInitializationFinished()
    {
      // Copying the event to a local keeps the null check and the invoke on the same delegate.
      var callback = InitializationFinished;
      if (!ReferenceEquals(callback, null))
      {
        callback.Invoke();
      }
    }

    #endregion
  }
}
