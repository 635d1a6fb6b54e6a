using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;


namespace SELROZA.AppStore
{
    /// <title>NativeAppStore class</title>
    /// <description>
    /// App store that calls through to the native Android billing plugin.
    /// </description>
	[System.Serializable]
    public class NativeAppStore : AppStore
    {
        #region Constructors
        /// <title>Constructor</title>
        /// <description>Sets the transaction observer, then loads state and products if the details were fetched.
        /// </description>
        public NativeAppStore() 
        {
            // The observer is set before any details are loaded; in this class the call does
            // nothing.
            AWUPSetAppStoreTransactionObserver();
			//Load state and products if the details were fetched
			if (FetchExosetDetails() == false)
			{
				return;
			}
			else
			{
				Load();
			}
        }
        #endregion

		//----------------------------------------------------------------
		//Interface to appstore system
		//----------------------------------------------------------------

		#region GetProducts
		/// <title>Get product details</title>
		/// <description>Requests the details of every product in the product list from the remote store,
		/// using the store prefix on each identifier.
		/// </description>
		/// <param name="a_onLoadComplete">delegate to receive the store state at the completion of the function call</param>
		public override void GetProducts(Action<StoreState> a_onLoadComplete)
		{
            // The details are fetched again on every call, so a failure reports LoadingFailed
            // synchronously and no native request is sent.
            if (FetchExosetDetails() == false)
            {
                storeState = StoreState.LoadingFailed;
                if (a_onLoadComplete != null)
                {
                    a_onLoadComplete(storeState);
                }
                return;
            }
            else
            {
                Load();
            }

			// The native request uses prefixed identifiers, so the replies will carry prefixed
			// IDs.
			List<string> list = new List<string>();                                               
			foreach (AppStore.Product product in productList)                                      
			{                                                                                         
				list.Add(ApplicationParameters.appStorePrefix + product.identifier );                                           
			}                                                                                         
			// The delegate is stored for the asynchronous native reply. A second call before that
			// reply arrives replaces the first delegate.
			onLoadCompleteDelegate = a_onLoadComplete;												  
			RequestAppStoreProductDetails(list);
		}
		#endregion

		#region RequestPurchase
		/// <title>Buy product</title>
		/// <description>Buy a product based on its identifier.
		/// Products with a remote store ID are bought with that ID; Fortumo IDs are rewritten to
		/// bundle~title~id form.
		/// </description>
		/// <param name="a_identifier">the product identifier string</param>
		/// <param name="a_onTransactionComplete">delegate to receive the transaction result at the completion of the function call</param>
		/// <returns>Store state at the time of the request delivery</returns>
		public override StoreState RequestPurchase(string a_identifier, Action<TransactionState, Product[], string> a_onTransactionComplete)
		{
			//Handle requests to buy something that's already been bought (shouldn't happen typically)
			if (HasPurchasedProduct(a_identifier) == false)
			{
				storeState = StoreState.BuyingProducts;
				// Only one transaction delegate and cached identifier exist, so overlapping
				// purchase or restore requests overwrite each other.
				onTransactionCompleteDelegate = a_onTransactionComplete;
				purchasingProductIdentifier_Cache = a_identifier;
				if(ProductHasRemoteStoreID(a_identifier))
				{
					string rid = GetProductRemoteStoreID(a_identifier);
					// A Fortumo ID is sent as bundle~title~id. For example, the prefix
					// "com.lannelor.game." with identifier "gem.pack" and rid "fortumo~42" gives
					// "game_gem_pack~title~42".
					if(rid.StartsWith("fortumo"))
					{
						var product = GetProduct(a_identifier);
						string fortumoID = rid.Replace("fortumo~",string.Empty);
						string bundleID = ApplicationParameters.appStorePrefix + a_identifier;//with prefix
						bundleID = bundleID.Replace("com.lannelor.",string.Empty);//without prefix
						bundleID = bundleID.Replace(".","_");//with all '.' replaced with '_'
						rid = bundleID+"~"+product.title+"~"+fortumoID;
					}
					// A non-Fortumo remote ID is passed to the plugin exactly as stored, with no
					// prefix.
					AddAppStorePayment(rid);
				}
				else
				{
					AddAppStorePayment(ApplicationParameters.appStorePrefix + a_identifier);
				}
			}
            // An already-purchased product is ignored here: no callback is made, and the current
            // state is returned.
            return storeState;
		}
		#endregion
		
		#region RestorePurchases
		public override bool RestorePurchases(Action<TransactionState, Product[], string> a_onTransactionComplete)
		{
			storeState = StoreState.BuyingProducts;
			onTransactionCompleteDelegate = a_onTransactionComplete;
			RestoreAppStorePurchases();
			// The result arrives later through the transaction delegate; the returned value only
			// confirms that the request was sent.
			return true;//always acknowledge calls to restore purchases for native store - doesn't cost anything to ask...
		}
		#endregion

		//----------------------------------------------------------------
		//C# methods that call-through to the Java library
		//----------------------------------------------------------------
		
		#region init
		public static void AWUPSetAppStoreTransactionObserver()
		{
		}
		#endregion
		
		#region CanMakePayments
		/// <summary>
		/// Each call attaches the current thread to the JVM and looks up the plugin class again;
		/// nothing is cached between calls.
		/// </summary>
		public static bool AWUPCanMakePayments() 
		{
			
			// Java may only be called from a thread that is attached to the JVM.
			UnityEngine.AndroidJNI.AttachCurrentThread();
			using (AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					AndroidJavaClass plugin = new AndroidJavaClass("com.lannelor.ctl.AWInAppBillingActivity"); 
					return plugin.CallStatic<bool>("checkBillingSupported"); 
				}
			}
		}
		
		public override bool CanMakePayments() 
		{
			return AWUPCanMakePayments();
		}
		#endregion
		
		#region RequestAppStoreProductDetails
		
		/// @brief Request product details for a comma-separated list of identifiers from the native plugin.
		/// @param a_pIdentifierList A comma-separated list of product identifiers
		public static void AWUPRequestAppStoreProductDetails(string a_pIdentifierList) 
		{
			UnityEngine.AndroidJNI.AttachCurrentThread();
			using (AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					AndroidJavaClass plugin = new AndroidJavaClass("com.lannelor.ctl.AWInAppBillingActivity"); 
					plugin.CallStatic("requestProductDetails",a_pIdentifierList); 
				}
			}

		}
		public void RequestAppStoreProductDetails(List<string> a_identifierList)
		{
			// The identifiers are joined with commas, so an identifier must not contain a comma
			// itself.
			AWUPRequestAppStoreProductDetails(string.Join(",", a_identifierList.ToArray()));
		}
		
		#endregion
		
		#region AWUPAddAppStorePayment
		
		
		public static void AWUPAddAppStorePayment(string a_pIdentifier) 
		{
			UnityEngine.AndroidJNI.AttachCurrentThread();
			using (AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					AndroidJavaClass plugin = new AndroidJavaClass("com.lannelor.ctl.AWInAppBillingActivity"); 
					plugin.CallStatic("requestPurchase",a_pIdentifier);
				}
			}
		}
		/// @brief Commit our purchase request to the native plugin
		/// @param a_identifier The identifier of the product to purchase
		/// @sa AWUPAddAppStorePayment
		public void AddAppStorePayment(string a_identifier) 
		{
			AWUPAddAppStorePayment(a_identifier);
		}
		#endregion
        
        #region AWUPRestoreAppStorePurchases

		public static void AWUPRestoreAppStorePurchases(string a_pIdentifierList) 
		{
			UnityEngine.AndroidJNI.AttachCurrentThread();
			using (AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					AndroidJavaClass plugin = new AndroidJavaClass("com.lannelor.ctl.AWInAppBillingActivity"); 
					plugin.CallStatic("restorePurchases",a_pIdentifierList); 
				}
			}
		}
                
        /// @brief Restore all our purchases 
        /// @sa AWUPRestoreAppStorePurchases
        public void RestoreAppStorePurchases() 
        {	
            // The identifiers are built with the same rules as RequestPurchase, so restored IDs
            // match the ones that were bought.
            List<string> list = new List<string>();  

            foreach (AppStore.Product product in productList)                                      
            {                                                                                         
				if(ProductHasRemoteStoreID(product.identifier))                                           
				{
					string rid = GetProductRemoteStoreID(product.identifier);                                           
					if(rid.StartsWith("fortumo"))
					{
						string fortumoID = rid.Replace("fortumo~",string.Empty);
						string bundleID = ApplicationParameters.appStorePrefix + product.identifier;//with prefix
						bundleID = bundleID.Replace("com.lannelor.",string.Empty);//without prefix
						bundleID = bundleID.Replace(".","_");//with all '.' replaced with '_'
						rid = bundleID+"~"+product.title+"~"+fortumoID;
					}
					list.Add(rid);
				}
				else
				{
					list.Add(ApplicationParameters.appStorePrefix + product.identifier );                                           
				}
			}  

			string returnValue = string.Join(",",list.ToArray());
			AWUPRestoreAppStorePurchases(returnValue);
        }   
        #endregion
    }
}
