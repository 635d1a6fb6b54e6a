using UnityEngine;

/// <title>Store Wrapper Receiver</title>
/// <description> An object that is included and active in the scene receives messages from the native store
/// and notifies the core AppStore that a purchase-related response of some kind has occurred.</description>
public class AppStoreReceiver : MonoBehaviour 
{
    /// <title>Core AppStore object</title>
    /// <description>The `appStore` object interacts with the native App Store API, or the simulated one, 
    /// and maintains purchase state.
    /// </description>
	public SELROZA.AppStore.AppStore appStore = null;
	
    void Start() 
    {
    }

    void Update() 
    {
    }
	
	#region Message Receivers
	
	/// <title>OnAppStoreDetailsResponse</title>
	public void OnAppStoreDetailsResponse(string a_json)
	{
		// Every reply is logged before the null check, so a response that arrives with no appStore
		// assigned still shows up in the log.
		SELROZA.ZalvaRa.Log("OnAppStoreDetailsResponse: " + a_json);
		// Replies are dropped silently when appStore is not assigned in the scene.
		if (appStore != null)
		{
			appStore.OnAppStoreDetailsResponse(a_json);
		}
	}
	
	/// <title>OnAppStoreTransactionResponse</title>
	public void OnAppStoreTransactionResponse(string a_json)
	{
		// The transaction reply is forwarded as raw JSON; parsing is left to appStore.
		SELROZA.ZalvaRa.Log("OnAppStoreTransactionResponse: " + a_json);
		if (appStore != null)
		{
			appStore.OnAppStoreTransactionResponse(a_json);
		}
	}	
    /// <title>OnAppStoreEntryRestoreResponse</title>
    public void OnAppStoreEntryRestoreResponse(string a_json)
    {
        // Restore replies reach appStore through the same null-guarded forwarding as the other
        // receivers.
        SELROZA.ZalvaRa.Log("OnAppStoreEntryRestoreResponse: " + a_json);
        if (appStore != null)
        {
            appStore.OnAppStoreEntryRestoreResponse(a_json);
        }
    }

	#endregion
}
