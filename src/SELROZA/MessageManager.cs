using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;

namespace SELROZA
{
/// <summary>
/// The studio's messages to the player: the last list fetched, kept as JSON in the documents
/// folder between runs.
/// </summary>
public class MessageManager
{
	private string filePath;
	private List<object> messageList = new List<object>();

	public void Start(string a_documentsPath)
	{
		filePath = Path.Combine(a_documentsPath, "messages.json");
		if (File.Exists(filePath))
		{
			messageList = (List<object>)Json.Deserialize(File.ReadAllText(filePath));
		}
		ZalvaRa.Log("MessageManager: " + messageList.Count + " messages");
	}

	internal void SetMessages(List<object> a_messageList)
	{
		messageList = a_messageList;
		File.WriteAllText(filePath, Json.Serialize(messageList));
	}
}

/// <summary>
/// Fetches the message list once a run from the address in the config's "Messages" branch.
/// </summary>
public static class MessageFetcher
{
	private static bool fetchStarted = false;

	public static void Update(GameController a_gameController)
	{
		if (fetchStarted || a_gameController.messageManager == null)
		{
			return;
		}
		fetchStarted = true;

		object url;
		Dictionary<string, object> branch = Exoset.GetBranchAsDictionary("Messages");
		if (branch != null && branch.TryGetValue("url", out url))
		{
			a_gameController.StartCoroutine(FetchMessages(a_gameController.messageManager, (string)url));
		}
	}

	private static IEnumerator FetchMessages(MessageManager a_messageManager, string a_url)
	{
		WWW www = new WWW(a_url);
		yield return www;

		List<object> messageList = (www.error == null) ? Json.Deserialize(www.text) as List<object> : null;
		if (messageList == null)
		{
			ZalvaRa.LogWarning("MessageFetcher: no messages from " + a_url + ": " + (www.error ?? "not a JSON list"));
			yield break;
		}
		a_messageManager.SetMessages(messageList);
	}
}
}
