/*
 * In-app store contract: InitializationFinished fires when setup ends, and products are listed and
 * bought by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Assets.Scripts.AppServices
{
  public interface IIAPManager
  {
    event Action InitializationFinished;

    bool IsInitialized { get; }

    IEnumerable<Product> GetProducts();

    void BuyProduct(string productId);
  }
}
