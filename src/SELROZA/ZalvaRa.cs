/*
 * Static helpers that connect the game to Android. They log to the Unity console and to a
 * timestamped trace file, call Java classes through JNI for the device ID, the app version, web
 * views and invite dialogs, and drive a native ad banner plugin. Leveled logging goes through
 * Log(TraceLevel, string), which picks the matching Unity log call and copies every non-Debug line
 * into the trace file; that file is opened on first use. Each Java-bridge method attaches the
 * current thread to the Java VM before it touches Java classes. Other helpers build query strings,
 * pack the version string into one integer and run delayed callbacks.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO;

namespace SELROZA
{
public class ZalvaRa
{
	/// <summary>
	/// Stays open once created; it remains null if creation failed, and then trace writes do
	/// nothing.
	/// </summary>
	private static FileStream traceStream;
	/// <summary>
	/// Set after the first creation attempt whether or not it worked, so a failure is not retried
	/// on every log call.
	/// </summary>
	private static bool attemptedToCreateTraceStream = false;

	/// <summary>
	/// Native plugin entry points; ShowIADBanner calls them in start-then-show order and
	/// hide-then-stop order.
	/// </summary>
	[DllImport ("libawunityplugin")]
	public static extern bool awAdManagerStart(string a_json);

	[DllImport ("libawunityplugin")]
	public static extern void awAdManagerStop();

	[DllImport ("libawunityplugin")]
	public static extern void awAdManagerSetAdBannerVisible(bool a_visible);

	public enum TraceLevel
	{
		Debug,
		Info,
		Warning,
		Error,
		Fatal
	};

	/// <summary>
	/// Goes straight to the Unity console and never reaches the trace file, unlike the leveled
	/// overload.
	/// </summary>
	public static void Log(string a_text)
	{
		Debug.Log(a_text);
	}

	public static void LogDebug(string a_text)
	{
		Log(TraceLevel.Debug, a_text);
	}
	public static void LogInfo(string a_text)
	{
		Log(TraceLevel.Info, a_text);
	}
	public static void LogWarning(string a_text)
	{
		Log(TraceLevel.Warning, a_text);
	}
	public static void LogError(string a_text)
	{
		Log(TraceLevel.Error, a_text);
	}

	public static void Log(TraceLevel a_level, string a_text)
	{
		switch(a_level)
		{
		case TraceLevel.Debug:
			Debug.Log(a_text);
			break;
		case TraceLevel.Info:
			Debug.Log(a_text);
			break;
		case TraceLevel.Warning:
			Debug.LogWarning(a_text);
			break;
		case TraceLevel.Error:
			Debug.LogError(a_text);
			break;
		case TraceLevel.Fatal:
			Debug.LogError(a_text);
			break;
		}

		// Don't write Debug statements to the trace file
		if ((int)a_level != (int)TraceLevel.Debug)
		{
			LogToTraceFile(a_level.ToString() + ": " + a_text);
		}
	}

	private static void LogToTraceFile(string a_text)
	{
		if(!attemptedToCreateTraceStream)
		{
			// The file is named by UTC time to the second, so each run gets its own file in the
			// temporary cache folder.
			string timeStamp = System.DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
			string logFilePath = Application.temporaryCachePath + "/log_" + timeStamp + ".txt";

			// Create a new file...
			try
			{
				traceStream = File.Create(logFilePath);
				Debug.Log("Writing trace output to " + logFilePath);
			}
			catch (System.Exception e)
			{
				Debug.Log(e.Message);
			}

			attemptedToCreateTraceStream = true;
		}

		if (traceStream != null)
		{
			string timeStamp = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			// Each line gets a UTC timestamp prefix and the platform default encoding; flushing
			// after every write keeps the file current if the app dies.
			byte[] info = System.Text.Encoding.Default.GetBytes(timeStamp + ": " + a_text + "\n");
			traceStream.Write(info, 0, info.Length);
			traceStream.Flush();
		}
	}

	public static void Write(string a_text)
	{
		Debug.Log(a_text);
	}

	public static void OpenURL(string a_url)
	{
		Application.OpenURL(a_url);
	}

	public static string GetPlatformName()
	{
		return "android";
	}

	public static string GetUserID()
	{
		return "TODO";
	}

	public static string EncodeURL(string a_url, Dictionary<string, string> a_paramList)
	{
		// Null or empty parameters return the URL unchanged, with no question mark added.
		if (a_paramList == null || a_paramList.Count == 0)
		{
			return a_url;
		}

		// Encode our URL params
		StringBuilder encodedUrl = new StringBuilder(a_url);
		// Each pair is added with a trailing ampersand and the last one is trimmed below, so "a"
		// with {x:1, y:2} gives "a?x=1&y=2". Only values are escaped, keys go in as given, and
		// pair order follows the dictionary's enumeration.
		encodedUrl.Append("?");
		foreach (var param in a_paramList)
		{
			encodedUrl.Append(param.Key);
			encodedUrl.Append("=");
			encodedUrl.Append(WWW.EscapeURL(param.Value));
			encodedUrl.Append("&");
		}
		
		// Remove the last ampersand
		encodedUrl.Remove(encodedUrl.Length-1, 1);
		
		return encodedUrl.ToString();
	}

	public static int GetEncodedApplicationVersion()
	{
		// Packs major.minor.patch into major*100000 + minor*1000 + patch, so "2.5.13" gives
		// 205013.
		string[] versions = GetApplicationVersion().Split('.');

		int[] encoding = new int[3];

		for (int i = 0; i < 3; i++)
		{
			// Missing or non-numeric parts count as 0, so "3" gives 300000 and "1.x.2" gives
			// 100002.
			if (i >= versions.Length)
			{
				encoding[i] = 0;
			}
			else if (!Int32.TryParse(versions[i], out encoding[i]))
			{
				encoding[i] = 0;
			}
		}

		// Patch is clamped to 0..999 and minor to 0..99 so neither spills into the next field, so
		// "1.200.1500" gives 199999; major is not clamped.
		if (encoding[2] > 999)
		{
			encoding[2] = 999;
		}
		else if (encoding[2] < 0)
		{
			encoding[2] = 0;
		}

		if (encoding[1] > 99)
		{
			encoding[1] = 99;
		}
		else if (encoding[1] < 0)
		{
			encoding[1] = 0;
		}

		return (encoding[0]*100000) + (encoding[1]*1000) + encoding[2];
	}

	public static void SetApplicationBadge(int a_count)
	{
	}

	public static string GetApplicationVersion()
	{
		// JNI calls fail on a thread that is not attached to the Java VM, so each Java-bridge
		// method attaches first.
		AndroidJNI.AttachCurrentThread();
		using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using( AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using AndroidJavaClass cls_ZalvaRa = new AndroidJavaClass("com.lannelor.ctl.util.ZalvaRa");
				//Get the version, put it in a string
				string version = cls_ZalvaRa.CallStatic<string>("getApplicationVersion");
				return version;
			}
		}
	}

	public static void TestFlightTakeOff(string a_appToken)
	{
	}

	public static void ShowFacebookRequestDialog(List<string> a_fbidExcludeList, string a_title, string a_message, List<string> a_platformList)
	{
		// Both lists must be non-null; they are sent to Java as comma-joined strings, and an empty
		// list becomes an empty string.
		string excludeFbidCsv = string.Join(",", a_fbidExcludeList.ToArray());
		string platformCsv = string.Join (",", a_platformList.ToArray());
		LogInfo ("ShowFacebookRequestDialog: excludeList is '" + excludeFbidCsv + "'");

		AndroidJNI.AttachCurrentThread();
		using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using( AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				AndroidJavaClass cls_AWUnityPlayerNativeActivity = new AndroidJavaClass("com.lannelor.mijnlieff.AWUnityPlayerNativeActivity");
				cls_AWUnityPlayerNativeActivity.CallStatic("inviteFriendsRequestDialog", excludeFbidCsv, a_title, a_message, platformCsv);
			}
		}
	}

	public static void AuthenticateGameCenterUser()
	{
	}

	public static bool IsGameCenterUserAuthenticated()
	{
		return false;
	}

	public static string GetGameCenterLocalUserID()
	{
		return null;
	}

	public static string GetUniqueDeviceIDString()
	{
		AndroidJNI.AttachCurrentThread();
		using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using( AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				AndroidJavaClass cls_ZalvaRa = new AndroidJavaClass("com.lannelor.ctl.util.ZalvaRa");
				// The ID is whatever string the Java helper's getDeviceUniqueID returns.
				string deviceID = cls_ZalvaRa.CallStatic<string>("getDeviceUniqueID");
				return deviceID;
			}
		}
	}

	public static void ShowIADBanner(bool a_show)
	{
		if(a_show == true)
		{
			// Banner settings are read as JSON from the AWAdManager branch; a missing branch is
			// sent as an empty string instead of null.
			string json = Exoset.GetBranchAsString("AWAdManager");
			string jsonOrEmptyString = String.Empty;
			if (json != null)
			{
				jsonOrEmptyString = json;
			}
			LogDebug("admanager json = " + jsonOrEmptyString);
			awAdManagerStart(jsonOrEmptyString);
			awAdManagerSetAdBannerVisible(a_show);
		}
		else
		{
			// The banner is hidden before the ad manager stops, the reverse of the show path.
			awAdManagerSetAdBannerVisible(a_show);
			awAdManagerStop();
		}
	}
	
	public static void ShowWebView(string a_url)
	{
		AndroidJNI.AttachCurrentThread();
		using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using( AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				AndroidJavaClass cls_ZalvaRa = new AndroidJavaClass("com.lannelor.ctl.util.ZalvaRa");
				cls_ZalvaRa.CallStatic("AWShowWebViewForm", a_url);
			}
		}
	}

	public static void ShowRateAppNook(string a_EAN)
	{
		AndroidJNI.AttachCurrentThread();
		using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using( AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				AndroidJavaClass cls_ZalvaRa = new AndroidJavaClass("com.lannelor.ctl.util.ZalvaRa");
				cls_ZalvaRa.CallStatic("AWShowRateAppNook", a_EAN);
			}
		}
	}

	/// <summary>
	/// The callback runs once, a_delay seconds later (0.5 by default), as a coroutine owned by
	/// a_behaviour; if that behaviour is disabled or destroyed first, the coroutine stops and the
	/// callback never runs.
	/// </summary>
	public static void WaitThenCall(MonoBehaviour a_behaviour, Action a_callback, float a_delay=0.5f)
	{
		a_behaviour.StartCoroutine(doWaitThenCall(a_callback, a_delay));
	}
	
	protected static IEnumerator doWaitThenCall(Action a_callback, float a_delay)
	{
		yield return new WaitForSeconds(a_delay);
		a_callback();
	}

	/// <summary>
	/// Returns the temporary cache folder, which is the same folder the trace file is written to.
	/// </summary>
	public static string GetDocumentsPath()
	{
		return UnityEngine.Application.temporaryCachePath;
	}
}
}
