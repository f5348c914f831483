/*
 * Adapts a UnityIAPManager to IIAPManager. The purchase callbacks, initialization state, product
 * list and purchases pass straight through, and the wrapped manager's InitializationFinished event
 * is re-raised as this class's own.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Assets.Scripts.AppServices
{
  public class IAPManager : IIAPManager
  {
    private readonly UnityIAPManager _unityIAPManager;
    
    public event Action InitializationFinished;

    /// <summary>
    /// Stored on the wrapped manager rather than here, so reading it back returns whatever that
    /// manager currently holds.
    /// </summary>
    public Func<Product, PurchaseProcessingResult> PurchaseProcessedCallback
    {
      get { return _unityIAPManager.PurchaseProcessedCallback; }
      set { _unityIAPManager.PurchaseProcessedCallback = value; }
    }

    public Action<Product, PurchaseFailureReason> PurchaseFailedCallback
    {
      get { return _unityIAPManager.PurchaseFailedCallback; }
      set { _unityIAPManager.PurchaseFailedCallback = value; }
    }

    public bool IsInitialized
    {
      get { return _unityIAPManager.IsInitialized(); }
    }

    public IEnumerable<Product> GetProducts()
    {
      return _unityIAPManager.GetProducts();
    }

    public void BuyProduct(string productId)
    {
      _unityIAPManager.BuyProduct(productId);
    }

    public IAPManager(UnityIAPManager unityIAPManager)
    {
      _unityIAPManager = unityIAPManager;
      // Subscribed once here; an initialization that finished before this point is not replayed,
      // and IsInitialized reports the current state instead.
      _unityIAPManager.InitializationFinished += OnInitializationFinished;
    }
    
    private void OnInitializationFinished()
    {
      NotifyInitializationFinished();
    }

    private void NotifyInitializationFinished()
    {
      // Local copy so the null check and the call use the same delegate.
      var callback = InitializationFinished;
      if (!ReferenceEquals(callback, null))
      {
        callback.Invoke();
      }
    }
  }
}
