// The start's one call into the stand-ins for the device's outside code: it registers the Java-class
// stand-ins (stubs/Java) and hands the CloudBuilder plug-in's shim the cloud stand-in (stubs/Cloud).
using System.Collections;
using System.Linq;
using UnityEngine;

internal static class StandIns
{
	internal static BillingStandIn billing { get; private set; }

	internal static void Start(string a_dataFolder, string a_cloudFolder, string a_user)
	{
		billing = new BillingStandIn();
		AndroidJavaObject.Register("com.unity3d.player.UnityPlayer", new UnityPlayerStandIn());
		AndroidJavaObject.Register("com.lannelor.ctl.util.ZalvaRa", new DeviceStandIn(a_dataFolder));
		AndroidJavaObject.Register("com.lannelor.mijnlieff.AWUnityPlayerNativeActivity", new InviteDialogStandIn());
		AndroidJavaObject.Register("com.lannelor.ctl.AWInAppBillingActivity", billing);
		CloudServer.Start(a_cloudFolder, a_user);
	}

	/// <summary>
	/// The scene's behaviour of the type of that name, or of a type derived from it.
	/// </summary>
	internal static MonoBehaviour Find(string a_typeName)
	{
		foreach (GameObject go in Engine.AllSceneObjects())
		{
			foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>())
			{
				for (System.Type t = behaviour.GetType(); t != null; t = t.BaseType)
				{
					if (t.Name == a_typeName && !behaviour.destroyed)
					{
						return behaviour;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// A message from Java to the object holding that behaviour, arriving on the next frame as the
	/// engine's UnitySendMessage does.
	/// </summary>
	internal static void SendMessage(string a_typeName, string a_method, string a_value)
	{
		MonoBehaviour target = Find(a_typeName);
		if (target == null)
		{
			Debug.LogWarning("No " + a_typeName + " to receive " + a_method);
			return;
		}
		target.StartCoroutine(Later(target.gameObject, a_method, a_value));
	}

	static IEnumerator Later(GameObject a_target, string a_method, string a_value)
	{
		yield return null;
		a_target.SendMessage(a_method, a_value);
	}
}
