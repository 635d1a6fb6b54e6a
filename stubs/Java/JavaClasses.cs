// Stand-ins for the device's Java classes that the game calls through AndroidJavaClass: the player
// activity, the device utilities, the friends' invite dialog and billing. Billing answers unpaid.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>com.unity3d.player.UnityPlayer: the activity the game runs in.</summary>
internal sealed class UnityPlayerStandIn
{
	public object currentActivity { get; } = new object();
}

/// <summary>The device utilities: version, a unique id kept in the data folder, web pages.</summary>
internal sealed class DeviceStandIn
{
	readonly string m_dataFolder;

	internal DeviceStandIn(string a_dataFolder)
	{
		m_dataFolder = a_dataFolder;
	}

	public string getApplicationVersion()
	{
		return "1.0.0";
	}

	public string getDeviceUniqueID()
	{
		string path = Path.Combine(m_dataFolder, "deviceID");
		if (!File.Exists(path))
		{
			Directory.CreateDirectory(m_dataFolder);
			File.WriteAllText(path, Guid.NewGuid().ToString("N"));
		}
		return File.ReadAllText(path);
	}

	public void AWShowWebViewForm(string a_url)
	{
		Debug.Log("Web view: " + a_url);
	}

	public void AWShowRateAppNook(string a_EAN)
	{
		Debug.Log("Rate page: ean " + a_EAN);
	}
}

/// <summary>The friends' invite dialog: the player sends nothing, so the answer lists no one.</summary>
internal sealed class InviteDialogStandIn
{
	public void inviteFriendsRequestDialog(string a_excludeCsv, string a_title, string a_message, string a_platformCsv)
	{
		Debug.Log("Invite dialog: " + a_title + " - " + a_message + "; nothing sent");
		StandIns.SendMessage("GameController", "OnFacebookRequestSent", string.Empty);
	}
}

/// <summary>
/// Billing: products are described by the game's own config, every purchase fails and a restore
/// finds nothing. Only a test's own PayNextPurchase makes the next purchase paid.
/// </summary>
internal sealed class BillingStandIn
{
	bool m_payNext;

	internal void PayNextPurchase()
	{
		m_payNext = true;
	}

	public bool checkBillingSupported()
	{
		return true;
	}

	public void requestProductDetails(string a_idCsv)
	{
		var products = a_idCsv.Split(',').Where(id => id.Length > 0).Select(id => new { identifier = id, useExoset = true });
		Answer("OnAppStoreDetailsResponse", new { productList = products });
	}

	public void requestPurchase(string a_id)
	{
		object transaction = m_payNext ? new { identifier = a_id, state = "Purchased" } : new { identifier = a_id, state = "Failed", error = "The purchase was not completed" };
		m_payNext = false;
		Answer("OnAppStoreTransactionResponse", new { transactionList = new[] { transaction } });
	}

	public void restorePurchases(string a_idCsv)
	{
		Answer("OnAppStoreEntryRestoreResponse", new { transactionList = new object[0] });
	}

	static void Answer(string a_method, object a_reply)
	{
		StandIns.SendMessage("AppStoreReceiver", a_method, System.Text.Json.JsonSerializer.Serialize(a_reply));
	}
}
