/*
 * Pictures are fetched by coroutines started on the game controller, so SetGameController must run
 * before the first LoadImage. A pseudo enters the map with a null texture when its fetch starts
 * and gets the texture when the fetch ends, so GetTexture gives null both before and during a
 * fetch. A file on disk is read in preference to the avatar address. DeleteCacheFiles empties the
 * map along with the folder.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Mijnlieff.Model;

namespace SELROZA
{
/// <summary>
/// Players' pictures by pseudo. Each is fetched once from the identity's avatar address and kept
/// as a file in the documents folder; when it is ready, OnSocialTextureAvailable(pseudo) goes to
/// every object under the UI root.
/// </summary>
public static class FacebookPictureMap
{
	private static GameController gameController;
	// A null texture marks a picture being fetched.
	private static Dictionary<string, Texture2D> textureMap = new Dictionary<string, Texture2D>();

	private static string CacheFolder
	{
		get { return Path.Combine(ZalvaRa.GetDocumentsPath(), "pictures"); }
	}

	public static void SetGameController(GameController a_gameController)
	{
		gameController = a_gameController;
	}

	public static void LoadImage(Identity a_identity)
	{
		// A pseudo already in the map is not fetched again, whether its fetch is still running or
		// done.
		if (a_identity.pseudo == null || textureMap.ContainsKey(a_identity.pseudo))
		{
			return;
		}
		string path = Path.Combine(CacheFolder, a_identity.pseudo + ".png");
		// With no file and no address the pseudo stays out of the map, so a later call that brings
		// an address can still fetch it.
		if (File.Exists(path) || a_identity.avatarURL != null)
		{
			textureMap[a_identity.pseudo] = null;
			gameController.StartCoroutine(FetchImage(a_identity.pseudo, a_identity.avatarURL, path));
		}
	}

	public static void LoadFacebookImages(HashSet<Identity> a_identitySet)
	{
		foreach (Identity identity in a_identitySet)
		{
			LoadImage(identity);
		}
	}

	private static IEnumerator FetchImage(string a_pseudo, string a_url, string a_path)
	{
		bool cached = File.Exists(a_path);
		WWW www = new WWW(cached ? "file://" + a_path : a_url);
		yield return www;

		if (www.error != null)
		{
			ZalvaRa.LogWarning("FacebookPictureMap: no picture for '" + a_pseudo + "' from " + www.url + ": " + www.error);
			// Dropping the null entry lets a later LoadImage try again.
			textureMap.Remove(a_pseudo);
			yield break;
		}
		// A picture read from the cache file is not written back to it.
		if (!cached)
		{
			Directory.CreateDirectory(CacheFolder);
			File.WriteAllBytes(a_path, www.bytes);
		}
		textureMap[a_pseudo] = www.texture;
		gameController.gamesWindowBehaviour.transform.root.BroadcastMessage("OnSocialTextureAvailable", a_pseudo, SendMessageOptions.DontRequireReceiver);
	}

	public static Texture2D GetTexture(Identity a_identity)
	{
		return a_identity.pseudo == null ? null : GetTexture(a_identity.pseudo);
	}

	public static Texture2D GetTexture(string a_pseudo)
	{
		Texture2D texture;
		return textureMap.TryGetValue(a_pseudo, out texture) ? texture : null;
	}

	public static void DeleteCacheFiles()
	{
		textureMap.Clear();
		if (Directory.Exists(CacheFolder))
		{
			Directory.Delete(CacheFolder, true);
		}
	}
}
}
