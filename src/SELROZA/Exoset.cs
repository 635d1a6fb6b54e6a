using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;

namespace SELROZA
{
/// <summary>
/// The game's layered JSON config: the base with the platform overlay laid over it, and later the
/// network layer, fetched once a run from the address in the "Exoset" branch and kept in the
/// documents folder, where the next run's Load lays it over again.
/// </summary>
public static class Exoset
{
	/// <summary>
	/// When set, the network layer is fetched from here instead of from the config's address.
	/// </summary>
	public static string networkURL;

	private static TextAsset baseTextAsset;
	private static TextAsset overlayTextAsset;
	private static Dictionary<string, object> root;
	private static Dictionary<string, object> pendingNetworkParameters;
	private static bool fetchStarted = false;

	public static void SetBaseTextAsset(TextAsset a_textAsset)
	{
		baseTextAsset = a_textAsset;
	}

	public static void SetOverlayTextAsset(TextAsset a_textAsset)
	{
		overlayTextAsset = a_textAsset;
	}

	public static void Load()
	{
		root = (Dictionary<string, object>)Json.Deserialize(baseTextAsset.text);
		if (overlayTextAsset != null)
		{
			LayOver(root, (Dictionary<string, object>)Json.Deserialize(overlayTextAsset.text));
		}
		string storedLayerPath = StoredLayerPath();
		if (File.Exists(storedLayerPath))
		{
			LayOver(root, (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(storedLayerPath)));
		}
	}

	private static string StoredLayerPath()
	{
		return Path.Combine(ZalvaRa.GetDocumentsPath(), "exoset.json");
	}

	// The layer's objects merge into the same-named objects key by key; other values replace.
	private static void LayOver(Dictionary<string, object> a_branch, Dictionary<string, object> a_layer)
	{
		foreach (KeyValuePair<string, object> pair in a_layer)
		{
			object value;
			if (pair.Value is Dictionary<string, object> && a_branch.TryGetValue(pair.Key, out value) && value is Dictionary<string, object>)
			{
				LayOver((Dictionary<string, object>)value, (Dictionary<string, object>)pair.Value);
			}
			else
			{
				a_branch[pair.Key] = pair.Value;
			}
		}
	}

	public static Dictionary<string, object> GetRoot()
	{
		return root;
	}

	public static Dictionary<string, object> GetBranchAsDictionary(string a_name)
	{
		object branch;
		return root.TryGetValue(a_name, out branch) ? branch as Dictionary<string, object> : null;
	}

	public static string GetBranchAsString(string a_name)
	{
		object branch;
		return root.TryGetValue(a_name, out branch) ? Json.Serialize(branch) : null;
	}

	public static void Update(MonoBehaviour a_behaviour)
	{
		if (fetchStarted)
		{
			return;
		}
		fetchStarted = true;

		object url = networkURL;
		Dictionary<string, object> branch = GetBranchAsDictionary("Exoset");
		if (url != null || (branch != null && branch.TryGetValue("url", out url)))
		{
			a_behaviour.StartCoroutine(FetchNetworkParameters((string)url));
		}
	}

	private static IEnumerator FetchNetworkParameters(string a_url)
	{
		WWW www = new WWW(a_url);
		yield return www;

		if (www.error != null)
		{
			ZalvaRa.LogWarning("Exoset: no network parameters from " + a_url + ": " + www.error);
			yield break;
		}
		pendingNetworkParameters = Json.Deserialize(www.text) as Dictionary<string, object>;
		if (pendingNetworkParameters == null)
		{
			ZalvaRa.LogWarning("Exoset: network parameters from " + a_url + " are not a JSON object");
			yield break;
		}
		File.WriteAllText(StoredLayerPath(), www.text);
	}

	public static bool HasPendingNetworkParameters()
	{
		return pendingNetworkParameters != null;
	}

	public static void EnableNetworkParameters()
	{
		LayOver(root, pendingNetworkParameters);
		pendingNetworkParameters = null;
	}
}
}
