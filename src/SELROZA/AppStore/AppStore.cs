/*
 * Keeps a catalogue of in-app products with their purchase state, and turns JSON replies from a
 * platform store into state changes and one-shot callbacks. FetchExosetDetails builds productList
 * from configuration. Load then applies saved purchases. Later, the details, transaction and
 * restore handlers match incoming identifiers against that list. The handlers call
 * onLoadCompleteDelegate or onTransactionCompleteDelegate at most once per reply and then clear
 * it, so a callback must be stored there before the reply arrives. hasChanged marks purchase
 * changes that have not been saved, and Save clears it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using MiniJSON;

namespace SELROZA.AppStore
{
public abstract class AppStore
{
	/// <summary>
	/// Coarse lifecycle of the store. It starts as Disabled, and the response handlers here move it
	/// only to LoadingFailed, LoadedProducts or RestoredProducts.
	/// </summary>
	public enum StoreState
	{
		LoadingProducts,
		LoadingFailed,
		LoadedProducts,
		BuyingProducts,
		BoughtProducts,
		Timeout,
		Disabled,
		RestoredProducts,
	}

	/// <summary>
	/// Passed to onTransactionCompleteDelegate. Completed is also what gets reported when a
	/// transaction list holds no Purchased, Restored, Cancelled or Failed entry, paired with a null
	/// product array and a null message.
	/// </summary>
	public enum TransactionState
	{
		Unknown,
		Completed,
		Restored,
		Cancelled,
		Failed,
	}

	/// <summary>
	/// Deserialize parses these names with Enum.Parse, so renaming a member makes previously saved
	/// data fail to load.
	/// </summary>
	public enum PurchaseState
	{
		Unknown,
		NotPurchased,
		Purchased,
		PurchaseFailed,
	}

	public class Product
	{
		/// <summary>
		/// Position in the configuration list, assigned sequentially from 0 by FetchExosetDetails.
		/// </summary>
		public int index;
		public string identifier;
		/// <summary>
		/// Optional. For ids beginning with "fortumo" it is split on '~' and only the part after
		/// the separator is compared.
		/// </summary>
		public string remoteStoreId;

		public string spriteName;
		public string price;
		public string title;
		public string description;
		public string longDescription;

		/// <summary>
		/// Identifiers of other products that become purchased together with this one, in
		/// Deserialize and in both transaction handlers.
		/// </summary>
		public string[] unlocksArray;

		/// <summary>
		/// False for hidden or purchased products. The details response turns every product off and
		/// then re-enables only those it returns that are not purchased.
		/// </summary>
		public bool availableForSale;

		public PurchaseState			state;
	}

	/// <summary>
	/// Set by MarkProductPurchased and by the transaction handlers after a successful entry, and
	/// cleared only by Save.
	/// </summary>
	public bool							hasChanged;
	public StoreState					storeState		= StoreState.Disabled;
	public AppStoreReceiver				receiver;
	
	public List<Product>				productList		= new List<Product>();

	/// <summary>
	/// Fallback identifier for a transaction entry without an "identifier" key. The handlers clear
	/// it after reading the first entry, so it can apply to at most one entry per reply.
	/// </summary>
	protected string					purchasingProductIdentifier_Cache;

	// Actual implementation delegates
	public Action<StoreState>										onLoadCompleteDelegate;
	public Action<TransactionState, Product[], string>				onTransactionCompleteDelegate;

	/// <summary>
	/// Reuses an existing AppStoreReceiver from the scene, or creates one on a new GameObject kept
	/// across scene loads. receiver.appStore is assigned only in the creation branch.
	/// </summary>
	public AppStore()
	{
		receiver	= UnityEngine.Object.FindObjectOfType(typeof(AppStoreReceiver)) as AppStoreReceiver;
		if(receiver == null)
		{
			GameObject go	= new GameObject("_AppStoreReceiver");
			UnityEngine.Object.DontDestroyOnLoad(go);
			receiver		= go.AddComponent<AppStoreReceiver>();
			receiver.appStore	= this;
		}
	}

	/// <summary>
	/// Default permits payments; being virtual, subclasses can override it.
	/// </summary>
	public virtual bool CanMakePayments()
	{
		return true;
	}

	//
	// Abstract functions
	//

	// Get products from store
	public abstract void GetProducts(Action<StoreState> a_onLoadComplete);

	/// <summary>
	/// Has no side effects and returns false in every case.
	/// </summary>
	public bool AddPayment(string a_identifier)
	{
		return false;
	}

	// Request purchase, state of store may change immediately
	public abstract StoreState RequestPurchase(string a_identifier, Action<TransactionState, Product[], string> a_onTransactionComplete);
	// Restore purchase, state of store may change immediately
	public abstract bool RestorePurchases(Action<TransactionState, Product[], string> a_onTransactionComplete);

	//
	// Shared 
	//

	public bool HasPurchasedProduct(string a_identifier)
	{
		// An unknown identifier yields null from GetProduct, so the result is false.
		Product product	= GetProduct(a_identifier);
		if(product != null && product.state == PurchaseState.Purchased)
			return true;

		return false;
	}

	public bool HasPurchasedAllProducts()
	{
		// An empty productList returns true, because the loop never finds an unpurchased product.
		foreach(Product product in productList)
		{
			if(product.state != PurchaseState.Purchased)
				return false;
		}

		return true;
	}

	public bool HasLoaded()
	{
		// LoadingProducts, LoadingFailed, Timeout, Disabled and RestoredProducts all count as not
		// loaded, including the state left behind by a restore reply.
		return (storeState == StoreState.LoadedProducts || storeState == StoreState.BoughtProducts || storeState == StoreState.BuyingProducts);
	}

	public void RemoveItemFromSale(string a_identifier)
	{
		Product product	= GetProduct(a_identifier);
		if(product != null)
		{	
			product.availableForSale	= false;
		}
	}

	/// <summary>
	/// Purchased products are also taken off sale, and an analytics event carrying the identifier
	/// is logged. The result is true in every case.
	/// </summary>
	public virtual bool MarkProductPurchased(AppStore.Product a_product)
	{
		a_product.state	= PurchaseState.Purchased;
		a_product.availableForSale	= false;
		hasChanged		= true;
		
		Flurry.logEventWithParameters("ProductPurchased", new System.Collections.Generic.Dictionary<string, string> {{ "id", a_product.identifier }}, false);
		
		return true;
	}

	public void RequestProductDetails(List<string> a_identifierList)
	{
	}

	/// <summary>
	/// Linear, case-sensitive exact match that returns the first hit, or null when nothing matches.
	/// Each product's identifier must be non-null, because Equals is called on it.
	/// </summary>
	public Product GetProduct(string a_identifier)
	{
		return productList.Find( delegate(Product p) {
			return p.identifier.Equals(a_identifier);
		});
	}

	// Used by e.g. fortumo which uses remote ID to lookup products
	public Product GetProductByRemoteStoreID(string a_identifier)
	{
		// Example: "fortumo~123" splits into ["fortumo","123"] and matches a product whose
		// remoteStoreId is "fortumo~abc~123"? No: it matches "fortumo~123", since both second
		// parts are "123". An id such as "fortumoX~123" passes StartsWith but fails the exact
		// first-part check and matches nothing.
		if(a_identifier.StartsWith("fortumo"))
		{
			string[] identifiers	= a_identifier.Split('~');
			return productList.Find( delegate(Product p) {
				if(p.remoteStoreId != null)
				{
					string[] remoteStoreIDs	= p.remoteStoreId.Split('~');
					if(identifiers[0].Equals("fortumo"))
					{
						return remoteStoreIDs[1].Equals(identifiers[1]);
					}
				}
				return false;
			});		
		}
		else
		{
			// Any other id must equal a product's whole remoteStoreId. Products without one are
			// skipped.
			return productList.Find( delegate(Product p) {
				return p.remoteStoreId != null && p.remoteStoreId.Equals(a_identifier);
			});		
		}
	}
	
	public bool ProductHasRemoteStoreID(string a_identifier)
	{
		// False both for unknown identifiers and for products that have no remote id.
		Product product	= GetProduct(a_identifier);
		if(product != null && product.remoteStoreId != null)
			return true;
		
		return false;
	}
	
	public string GetProductRemoteStoreID(string a_identifier)
	{
		// Null when the product is unknown or simply has no remote id.
		Product product	= GetProduct(a_identifier);
		if(product != null)
			return product.remoteStoreId;
		
		return null;
	}
				
	/// <summary>
	/// Replaces productList with fresh products built from the configuration root's "AppStore"
	/// entry, so every purchase state resets to Unknown. Load must run afterwards, because
	/// Deserialize only updates products that already exist.
	/// </summary>
	public bool FetchExosetDetails()
	{
		productList	= new List<Product>();
		Dictionary<string, object>		root_dict	= Exoset.GetRoot();

		Dictionary<string, object>	storeDict	= (Dictionary<string, object>)root_dict["AppStore"];
		if(storeDict==null)
			return false;

		List<object>				list_items	= (List<object>)storeDict["productList"];
		
		Debug.Log(""+list_items.Count+" AppStore products found in Exoset");
		
		int index	= 0;
		foreach(object data_item in list_items)
		{
			Dictionary<string, object> dict_item	= (Dictionary<string, object>)data_item;
			
			Product	product			= new Product();
			product.index			= index++;
			product.identifier		= dict_item["id"] as string;
			if(dict_item.ContainsKey("remotestoreid"))
			{
				product.remoteStoreId	= dict_item["remotestoreid"] as string;
			}
			else
			{
				product.remoteStoreId	= null;
			}
			product.price			= dict_item["price"] as string;
			product.title			= dict_item["title"] as string;
			product.description		= dict_item["desc"] as string;
			product.spriteName		= dict_item["sprite"] as string;
			product.longDescription	= null;
			// The long description comes only from localization, when a key derived from the
			// identifier exists. Otherwise it stays null.
			if(Localization.Exists("ProductLongDescription_"+product.identifier))
				product.longDescription	= Localization.Localize("ProductLongDescription_"+product.identifier);

			// "hidden" is optional and defaults to false. Hidden products start off sale.
			bool hidden				= dict_item.ContainsKey("hidden") ? (bool)dict_item["hidden"] : false;


			if(dict_item.ContainsKey("unlocks"))
			{
				// Every entry is cast to string. A non-list value leaves unlocksArray null, which
				// the unlock loops treat as "unlocks nothing".
				List<object> list_unlocks				= dict_item["unlocks"] as List<object>;
				if(list_unlocks!=null)
				{
					product.unlocksArray				= new string[list_unlocks.Count];
					for(int i=0;i<list_unlocks.Count;i++)
					{
						product.unlocksArray[i]	= (string) list_unlocks[i];
					}
				}
			}

			product.availableForSale= !hidden;
			
			// Special case for the nook, no ads item is not allowed to be purchased
			if(ApplicationParameters.store.Equals("nook") && product.identifier.Equals("noads") && hidden)
			{
				// Marking it Purchased makes HasPurchasedProduct return true on this store without
				// any transaction, and the next Save persists it.
				product.state   = PurchaseState.Purchased;
			}

			productList.Add(product);
		}
		return true;
	}

	// Serialize purchases to json
	public object Serialize()
	{
		// Produces a map from identifier to "Purchased". Products in any other state are omitted,
		// and two purchased products sharing an identifier would make Add throw.
		Dictionary<string, object>	dictionary	= new Dictionary<string, object>();
		foreach(Product product in productList)
		{
			if(product.state == PurchaseState.Purchased)
			{
				dictionary.Add(product.identifier, product.state.ToString());
			}
		}
		
		return dictionary;
	}

	// Save purchases to json
	public void Save()
	{
		// hasChanged is cleared only after the encrypted write has been issued.
		string json	= Json.Serialize(Serialize());
		DataStorage.SetEncryptedString("asp", json);
		hasChanged	= false;
	}

	// Deserialize purchases from json
	public bool Deserialize(System.Object a_obj)
	{
		// Assume we have a dictionary of product identifier to PurchaseState
		Dictionary<string, object> dictionary = (Dictionary<string, object>) a_obj;
		// Identifiers absent from productList are ignored. A value that is not a PurchaseState
		// name throws, Load catches it, and entries processed before the bad one stay applied.
		foreach (KeyValuePair<string, object> item in dictionary)
		{
			string identifier	= item.Key;
			PurchaseState state	= (PurchaseState)Enum.Parse(typeof(PurchaseState), (string)item.Value);

			Product product		= GetProduct(identifier);
			if(product != null)
			{
				product.state	= state;
				if(product.state == PurchaseState.Purchased)
				{
					product.availableForSale	= false;
					if(product.unlocksArray != null)
					{
						for(int i=0;i<product.unlocksArray.Length;i++)
						{
							AppStore.Product lockedProduct	= GetProduct(product.unlocksArray[i]);
							// Only targets still for sale are unlocked. A hidden target therefore
							// stays unpurchased even when its parent is purchased.
							if(lockedProduct.availableForSale)
							{
								lockedProduct.state = PurchaseState.Purchased;
								lockedProduct.availableForSale	= false;
							}
						}
					}
				}
			}
		}
		
		return true;
	}

	public void Load()
	{
		// A missing or empty stored string leaves every product state untouched.
		string json = DataStorage.GetEncryptedString ("asp", null);
		if(!String.IsNullOrEmpty(json))
		{
			try
			{
				Deserialize(Json.Deserialize(json));
			}
			catch (Exception e)
			{
				Debug.Log("Exception whilst loading serialized AppStore: " + e);
			}
		}
	}

	// Actual callback implementations -- android & ios should bend over backwards to support this interface
	public void OnAppStoreDetailsResponse(string a_json)
	{
		// Expects a JSON object. An "error" key or a missing "productList" sets LoadingFailed and
		// fires the load callback once.
		Dictionary<string, object> dict	= (Dictionary<string, object>)Json.Deserialize(a_json);

		const string errorString	= "error";
		if(dict.ContainsKey(errorString))
		{
			ZalvaRa.LogWarning("Data contained error");
			storeState	= StoreState.LoadingFailed;
			
			if(onLoadCompleteDelegate != null)
			{
				onLoadCompleteDelegate(storeState);
				onLoadCompleteDelegate	= null;
			}
			return;
		}
		
		if(!dict.ContainsKey("productList"))
		{
			ZalvaRa.LogWarning("Failed to get productList");
			storeState	= StoreState.LoadingFailed;
			
			if(onLoadCompleteDelegate != null)
			{
				onLoadCompleteDelegate(storeState);
				onLoadCompleteDelegate	= null;
			}
			return;
		}

		// Everything is switched off first, so products the store did not return cannot be bought.
		foreach(AppStore.Product product in productList)
		{
			product.availableForSale	= false;
		}

		List<object> list_items	= (List<object>)dict["productList"];
		foreach(object obj in list_items)
		{
			Dictionary<string, object> dict_item	= (Dictionary<string, object>)obj;
			
			string productIdString	= (string) dict_item["identifier"];
			// Example: with appStorePrefix "pre.", "pre.noads" becomes "noads". Ids without the
			// prefix are used as they are.
			if(productIdString.StartsWith(ApplicationParameters.appStorePrefix))
			{
				productIdString		= productIdString.Substring(ApplicationParameters.appStorePrefix.Length);
			}

			AppStore.Product product	= GetProduct(productIdString);
			if(product != null)
			{
				// When useExoset is true, the configured title, description and price are kept and
				// only availability is updated.
				bool useExoset = false;
				if(dict_item.ContainsKey("useExoset"))
				{
					 useExoset = (bool) dict_item["useExoset"];
				}

				if(!useExoset)
				{
					product.title			= (string) dict_item["title"];
					product.description		= (string) dict_item["description"];
					product.longDescription	= null;
					product.price			= (string) dict_item["price"];
				}

				// Purchased products stay off sale even though the store listed them.
				product.availableForSale		= product.state == PurchaseState.Purchased ? false : true;
				ZalvaRa.LogInfo("Set data for product '"+productIdString+"'");
			}
			else
			{
				ZalvaRa.LogWarning("Failed to get existing product '"+productIdString+"'");
			}
		}
		
		storeState	= StoreState.LoadedProducts;
		if(onLoadCompleteDelegate != null)
		{
			onLoadCompleteDelegate(storeState);
			onLoadCompleteDelegate	= null;
		}
	}

	public void OnAppStoreTransactionResponse(string a_json)
	{
		// Each entry's state decides the outcome. Any Restored or Purchased entry makes the reply
		// a success, reported with every product marked purchased, including unlocked ones.
		// Otherwise the callback receives the last Cancelled or Failed seen.
		Dictionary<string, object> dict	= (Dictionary<string, object>)Json.Deserialize(a_json);
		const string errorString		= "error";
		if(dict.ContainsKey(errorString))
		{
			ZalvaRa.LogWarning("Data contained error");
			storeState	= StoreState.LoadingFailed;
			
			if(onTransactionCompleteDelegate != null)
			{
				onTransactionCompleteDelegate(TransactionState.Failed, null, (string)dict["error"]);
				onTransactionCompleteDelegate	= null;
			}
			return;
		}

		if(!dict.ContainsKey("transactionList"))
		{
			ZalvaRa.LogWarning("Failed to get transactionList");
			storeState	= StoreState.LoadingFailed;
			
			if(onTransactionCompleteDelegate != null)
			{
				onTransactionCompleteDelegate(TransactionState.Failed, null, "Sorry, a data format error occurred");
				onTransactionCompleteDelegate	= null;
			}
			return;
		}
		List<object> list_items	= (List<object>)dict["transactionList"];
		List<Product> purchaseStateList	= new List<Product>();
		bool hasTransacted				= false;
		TransactionState transactionState	= TransactionState.Completed;
		// Example: entries [Cancelled, Failed] report Failed with that entry's message.
		// [Purchased, Cancelled] reports Completed with the purchased product. [Purchased,
		// Restored] reports Restored.
		TransactionState transactionError	= TransactionState.Completed;
		string errorMessage				= null;
		foreach(object obj in list_items)
		{
			Dictionary<string, object> dict_item	= (Dictionary<string, object>)obj;

			string productIdString	= null;
			if(dict_item.ContainsKey("identifier"))
			{
				productIdString	= (string) dict_item["identifier"];
			}
			// Lets a reply without an identifier fall back to the product cached for the pending
			// purchase.
			if(productIdString==null && this.purchasingProductIdentifier_Cache != null)
			{
				productIdString					= this.purchasingProductIdentifier_Cache;
			}
			purchasingProductIdentifier_Cache	= null;

			// Fortumo is super weird, it has a payment service ID as ID, yeah really.
			
			if(productIdString.StartsWith(ApplicationParameters.appStorePrefix))
			{
				productIdString		= productIdString.Substring(ApplicationParameters.appStorePrefix.Length);
			}

			// Store-side ids that match no identifier are tried as remote store ids.
			Product product	= GetProduct(productIdString);
			if(product == null)
			{
				product			= GetProductByRemoteStoreID(productIdString);
			}
			if(product != null)
			{
				string state	= (string) dict_item["state"];
				
				if(state == "Restored")
				{
					hasTransacted	= true;
					transactionState= TransactionState.Restored;
					purchaseStateList.Add(product);
					MarkProductPurchased(product);
				}
				else if(state == "Purchased")
				{
					hasTransacted	= true;
					purchaseStateList.Add(product);
					MarkProductPurchased(product);
				}
				else if(state == "Cancelled")
				{
					transactionError	= TransactionState.Cancelled;
				}
				else if(state == "Failed")
				{
					// Only Failed entries change the product's own state. Cancelled entries leave
					// it as it was.
					product.state	= PurchaseState.PurchaseFailed;
					transactionError= TransactionState.Failed;
					errorMessage	= (string)dict_item["error"];
				}
				ZalvaRa.LogInfo("Set data for product '"+product.identifier+"'");

				if(state == "Restored" || state == "Purchased")
				{
					// Unlocks go one level deep: the unlocked products' own unlocksArray is not
					// followed.
					if(product.unlocksArray != null)
					{
						for(int i=0;i<product.unlocksArray.Length;i++)
						{
							AppStore.Product lockedProduct	= GetProduct(product.unlocksArray[i]);
							if(lockedProduct.availableForSale)
							{
								purchaseStateList.Add(lockedProduct);
								MarkProductPurchased(lockedProduct);
							}
						}
					}
				}
			}
			else
			{
				ZalvaRa.LogWarning("Failed to get existing product '"+productIdString+"'");
			}
		}
		
		// Set whatever the outcome, including when every entry was cancelled or failed.
		storeState	= StoreState.LoadedProducts;
		if(hasTransacted)
		{
			hasChanged	= true;
		}
		if(onTransactionCompleteDelegate!=null)
		{
			if(hasTransacted)
			{
				onTransactionCompleteDelegate(transactionState, purchaseStateList.ToArray(), null);
			}
			else
			{
				onTransactionCompleteDelegate(transactionError, null, errorMessage);
			}
			onTransactionCompleteDelegate	= null;
		}
	}

	/// <summary>
	/// Processes entries exactly like OnAppStoreTransactionResponse, but finishes in
	/// RestoredProducts. A "Purchased" entry still reports Completed unless some other entry was
	/// "Restored".
	/// </summary>
	public void OnAppStoreEntryRestoreResponse(string a_json)
	{
		Dictionary<string, object> dict	= (Dictionary<string, object>)Json.Deserialize(a_json);
		const string errorString		= "error";
		if(dict.ContainsKey(errorString))
		{
			ZalvaRa.LogWarning("Data contained error");
			storeState	= StoreState.LoadingFailed;
			
			if(onTransactionCompleteDelegate != null)
			{
				onTransactionCompleteDelegate(TransactionState.Failed, null, (string)dict["error"]);
				onTransactionCompleteDelegate	= null;
			}
			return;
		}
		
		if(!dict.ContainsKey("transactionList"))
		{
			ZalvaRa.LogWarning("Failed to get transactionList");
			storeState	= StoreState.LoadingFailed;
			
			if(onTransactionCompleteDelegate != null)
			{
				onTransactionCompleteDelegate(TransactionState.Failed, null, "Sorry, a data format error occurred");
				onTransactionCompleteDelegate	= null;
			}
			return;
		}
		List<object> list_items	= (List<object>)dict["transactionList"];
		List<Product> purchaseStateList	= new List<Product>();
		bool hasTransacted				= false;
		TransactionState transactionState	= TransactionState.Completed;
		TransactionState transactionError	= TransactionState.Completed;
		string errorMessage				= null;
		foreach(object obj in list_items)
		{
			Dictionary<string, object> dict_item	= (Dictionary<string, object>)obj;
			
			string productIdString	= null;
			if(dict_item.ContainsKey("identifier"))
			{
				productIdString	= (string) dict_item["identifier"];
			}
			if(productIdString==null && this.purchasingProductIdentifier_Cache != null)
			{
				productIdString					= this.purchasingProductIdentifier_Cache;
			}
			purchasingProductIdentifier_Cache	= null;
			
			// Fortumo is super weird, it has a payment service ID as ID, yeah really.
			
			if(productIdString.StartsWith(ApplicationParameters.appStorePrefix))
			{
				productIdString		= productIdString.Substring(ApplicationParameters.appStorePrefix.Length);
			}

			Product product	= GetProduct(productIdString);
			if(product == null)
			{
				product			= GetProductByRemoteStoreID(productIdString);
			}
			if(product != null)
			{
				string state	= (string) dict_item["state"];

				if(state == "Restored")
				{
					hasTransacted	= true;
					transactionState= TransactionState.Restored;
					purchaseStateList.Add(product);
					MarkProductPurchased(product);
				}
				else if(state == "Purchased")
				{
					hasTransacted	= true;
					purchaseStateList.Add(product);
					MarkProductPurchased(product);
				}
				else if(state == "Cancelled")
				{
					transactionError	= TransactionState.Cancelled;
				}
				else if(state == "Failed")
				{
					product.state	= PurchaseState.PurchaseFailed;
					transactionError= TransactionState.Failed;
					errorMessage	= (string)dict_item["error"];
				}
				ZalvaRa.LogInfo("Set data for product '"+product.identifier+"'");

				if(state == "Restored" || state == "Purchased")
				{
					if(product.unlocksArray != null)
					{
						for(int i=0;i<product.unlocksArray.Length;i++)
						{
							AppStore.Product lockedProduct	= GetProduct(product.unlocksArray[i]);
							if(lockedProduct.availableForSale)
							{
								purchaseStateList.Add(lockedProduct);
								MarkProductPurchased(lockedProduct);
							}
						}
					}
				}
			}
			else
			{
				ZalvaRa.LogWarning("Failed to get existing product '"+productIdString+"'");
			}
		}
		
		// HasLoaded returns false while the store is in this state.
		storeState	= StoreState.RestoredProducts;
		if(hasTransacted)
		{
			hasChanged	= true;
		}
		if(onTransactionCompleteDelegate!=null)
		{
			if(hasTransacted)
			{
				onTransactionCompleteDelegate(transactionState, purchaseStateList.ToArray(), null);
			}
			else
			{
				onTransactionCompleteDelegate(transactionError, null, errorMessage);
			}
			onTransactionCompleteDelegate	= null;
		}
	}
}
}
