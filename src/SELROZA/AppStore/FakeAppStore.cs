using System;
using System.Collections.Generic;
using UnityEngine;

using SELROZA;

namespace SELROZA.AppStore
{
	/// <title>FakeAppStore class</title>
	/// <description>
	/// Implements a fake app store.
	/// Simulates loading, buying and restoring products after a short delay.
	/// A non-zero "_OverrideNetworkFail" value in PlayerPrefs simulates a network failure.</description>
	[System.Serializable]
	public class FakeAppStore : AppStore
	{
		/// <title>Constructor</title>
		public FakeAppStore() 
		{
			//Load state and products if the details were fetched
			if (FetchExosetDetails() == false)
			{
				// Without fetched details nothing is loaded, so productList keeps whatever state
				// the base class gives it.
				return;
			}
			else
			{
				Load();
			}
		}

		/// <title>Get product details</title>
		/// <description>Simulates loading the product catalog from the store after one second.
		/// </description>
		/// <param name="a_onLoadComplete">delegate to receive the store state at the completion of the function call</param>
		public override void GetProducts(Action<StoreState> a_onLoadComplete)
		{
			//Set our store state to loading so that we're not accepting any acquire product requests that may
			//be happening simultaneously
			storeState = StoreState.LoadingProducts;
			// The callback runs on receiver after one second, so receiver must be set and active,
			// or the load never completes.
			ZalvaRa.WaitThenCall(receiver,  delegate()
			{
				// Any non-zero "_OverrideNetworkFail" value simulates a failure; the flag is read
				// when the delay ends, not when the call is made.
				if(PlayerPrefs.GetInt("_OverrideNetworkFail", 0) == 0)
				{
					storeState = StoreState.LoadedProducts;
				}
				else
				{
					storeState = StoreState.LoadingFailed;
					ZalvaRa.Log( "Simulating app store failure");
				}
				
				if(a_onLoadComplete!=null)
				{
					a_onLoadComplete(storeState);
				}
			},1f);
		}
		
		/// <title>Buy product</title>
		/// <description>Simulates buying a product based on its identifier after two seconds.
		/// The product and the available products it unlocks are marked as purchased.
		/// </description>
		/// <param name="a_identifier">the product identifier string</param>
		/// <param name="a_onTransactionComplete">delegate to receive the transaction result at the completion of the function call</param>
		/// <returns>Store state at the time of the request delivery</returns>
		public override StoreState RequestPurchase(string a_identifier, Action<TransactionState, Product[], string> a_onTransactionComplete)
		{
			//Handle requests to buy something that's already been bought (shouldn't happen typically)
			if (HasPurchasedProduct(a_identifier) == false)
			{
				// The store state changes only for a product that has not been bought; a repeat
				// request fails at once and leaves the state as it is.
				storeState = StoreState.BuyingProducts;
				ZalvaRa.WaitThenCall(receiver,  delegate()
				{
					if(PlayerPrefs.GetInt("_OverrideNetworkFail", 0) == 0)
					{
						storeState = StoreState.BoughtProducts;
						// GetProduct's result is used with no null check, so the identifier must
						// exist in productList.
						var product = GetProduct(a_identifier);
						MarkProductPurchased(product);
						var purchasedProducts = new List<Product>();
						purchasedProducts.Add(product);
						// Each unlocked product is marked only if it is still available for sale.
						// Unlocks are followed one level deep and are not repeated for nested
						// unlocks.
						if (product.unlocksArray != null)
						{
							for (int i = 0; i < product.unlocksArray.Length; ++i)
							{
								var iUnlockedProduct = GetProduct(product.unlocksArray[i]);
								if (iUnlockedProduct.availableForSale)
								{
									purchasedProducts.Add(iUnlockedProduct);
									MarkProductPurchased(iUnlockedProduct);
								}
							}
						}
						if (a_onTransactionComplete != null)
						{
							a_onTransactionComplete(TransactionState.Completed, purchasedProducts.ToArray(), null);
						}
					}
					else
					{
						// A simulated failure returns the store to LoadedProducts so that further
						// purchases can be accepted.
						storeState = StoreState.LoadedProducts;
						if (a_onTransactionComplete != null)
						{
							a_onTransactionComplete(TransactionState.Failed, null, "A fake network error occurred.");
						}				
					}
				},2f);
			}
			else
			{
				if (a_onTransactionComplete != null)
				{
					// This callback runs synchronously, before RequestPurchase returns, unlike the
					// delayed success and failure paths.
					a_onTransactionComplete(TransactionState.Failed, null, "Product already purchased");              
				}
			}
			// The return value is the state when the request was made, such as BuyingProducts, not
			// the outcome of the purchase.
			return storeState;
		}
		
		public override bool RestorePurchases(Action<TransactionState, Product[], string> a_onTransactionComplete)
		{
			storeState = StoreState.BuyingProducts;
			ZalvaRa.WaitThenCall(receiver,  delegate()
			{
			  if(PlayerPrefs.GetInt("_OverrideNetworkFail", 0) == 0)
			  {
			  	storeState = StoreState.BoughtProducts;
	      
					// The simulated restore grants only the first product that is available for
					// sale, plus its unlocks.
					var firstAvailableProduct = productList.Find(delegate(Product p)
					{
						return p.availableForSale;
					});
				
					var purchasedProducts = new List<Product>();
	     			// When nothing is available for sale, the callback still reports Restored,
	     			// with an empty array.
	     			if (firstAvailableProduct != null)
	     			{
	     			    MarkProductPurchased(firstAvailableProduct);
						purchasedProducts.Add(firstAvailableProduct);
						if (firstAvailableProduct.unlocksArray != null)
						{
							for (int i = 0; i < firstAvailableProduct.unlocksArray.Length; ++i)
							{
								var iUnlockedProduct = GetProduct(firstAvailableProduct.unlocksArray[i]);
								if (iUnlockedProduct.availableForSale)
								{
									purchasedProducts.Add(iUnlockedProduct);
									MarkProductPurchased(iUnlockedProduct);
								}
							}
						}
					}
					if(a_onTransactionComplete!=null)
					{
						a_onTransactionComplete(TransactionState.Restored,purchasedProducts.ToArray(),null);
					}
				}
				else
		    {
		    	storeState = StoreState.LoadedProducts;
		        if (a_onTransactionComplete != null)
		        {
		            a_onTransactionComplete(TransactionState.Failed, null, "A fake network error occurred.");
		        }
		    }
			},2f);
			// Restores are always acknowledged, even though the result arrives two seconds later.
			return true;//always acknowledge calls to restore purchases for test store.
		}
		
		public void Reset()
		{
			// The list is cleared before the details are fetched again, and the result is saved
			// whether or not the fetch succeeds.
			productList = new List<Product>();
			FetchExosetDetails();
			Save();
		}
	}
}
