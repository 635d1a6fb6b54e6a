// Stand-in for the cloud service behind the native CloudBuilder plug-in (the game's server and its
// sign-in). The C shim (native/CloudBuilder.c) hands every call here; users, matches and each
// user's incoming messages are JSON files in the --cloud folder, so every run of the program that
// names that folder is one more device of the same cloud. Replies, and what other devices did,
// reach the client on CloudBuilder_PopCallback by SendMessage, in the shapes CloudClientBehaviour
// reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

internal static class CloudServer
{
	delegate int Handler(IntPtr a_name, int a_count, IntPtr a_args);

	[DllImport("CloudBuilder")]
	static extern void CloudBuilderStandIn_SetHandler(Handler a_handler);

	static readonly Handler s_handler = OnCall;
	static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static readonly Queue<(string handler, string data)> s_replies = new Queue<(string, string)>();
	static string s_folder, s_user, s_pseudo;
	static bool s_setUp, s_suspended;
	static MonoBehaviour s_client;
	static int s_sent;

	internal static void Start(string a_folder, string a_user)
	{
		s_folder = a_folder;
		s_user = a_user;
		Initialize();
		s_suspended = false;
		CloudBuilderStandIn_SetHandler(s_handler);
	}

	static void Initialize()
	{
		s_pseudo = null;
		s_setUp = false;
		s_replies.Clear();
	}

	static int OnCall(IntPtr a_name, int a_count, IntPtr a_args)
	{
		try
		{
			string[] args = new string[a_count];
			for (int i = 0; i < a_count; i++)
			{
				args[i] = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(a_args, i * IntPtr.Size));
			}
			return Call(Marshal.PtrToStringUTF8(a_name), args);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return -1;
		}
	}

	/// <summary>
	/// One call of the plug-in, a_name without its "CloudBuilder_" prefix. Requests are answered
	/// at once into the queue that PopCallback empties.
	/// </summary>
	internal static int Call(string a_name, params string[] a)
	{
		switch (a_name)
		{
			case "Initialize":
				Initialize();
				return 0;
			case "Suspend":
			case "Resume":
				s_suspended = a_name == "Suspend";
				return 0;
			case "PopCallback":
				Deliver();
				return 0;
			case "Logout":
				Initialize();
				Reply("didLogout", Ok());
				return 0;
		}
		string handler = "did" + (a_name == "User_Read" || a_name == "User_Write" ? "User" : "") + a_name.Substring(a_name.IndexOf('_') + 1);
		JsonObject reply;
		try
		{
			reply = Answer(a_name, a);
		}
		catch (Exception e)
		{
			reply = Error("1", e.Message);
		}
		Reply(handler, reply);
		return 0;
	}

	static JsonObject Answer(string a_name, string[] a)
	{
		if (s_folder == null)
		{
			throw new IOException("no cloud folder");
		}
		Directory.CreateDirectory(Path.Combine(s_folder, "users"));
		Directory.CreateDirectory(Path.Combine(s_folder, "matches"));
		if (a_name == "Setup")
		{
			s_setUp = true;
			return Ok();
		}
		if (!s_setUp)
		{
			throw new InvalidOperationException("not set up");
		}
		if (a_name.StartsWith("LoginWith"))
		{
			return LogIn(a_name.Substring(9));
		}
		if (s_pseudo == null)
		{
			throw new InvalidOperationException("not logged in");
		}
		JsonObject me = ReadUser(s_pseudo);
		JsonObject m;
		switch (a_name)
		{
			case "User_LinkAccountWithGameCenter":
			case "User_LinkAccountWithGooglePlus":
				me[IdKey(a_name.Substring(20))] ??= IdOf(a_name.Substring(20));
				return Save(UserPath(s_pseudo), me, Ok());
			case "User_SetUserProfile":
				foreach (var pair in Parse(a[0]).AsObject())
				{
					me[pair.Key] = pair.Value?.DeepClone();
				}
				return Save(UserPath(s_pseudo), me, Ok());
			case "User_SetAvatarSource":
				me["avatarSource"] = a[0];
				return Save(UserPath(s_pseudo), me, Ok());
			case "User_Read":
				return Read(me, a[0]);
			case "User_Write":
				me["data"][a[0]] = a[1];
				return Save(UserPath(s_pseudo), me, Ok());
			case "Batch":
				foreach (var pair in Parse(a[0]).AsObject())
				{
					if (pair.Key == "FSRead")
					{
						foreach (JsonNode path in pair.Value.AsArray())
						{
							Reply("didUserRead", Read(me, ((string)path).Substring(((string)path).LastIndexOf('/') + 1)));
						}
					}
					else
					{
						Reply("did" + pair.Key, Answer((pair.Key == "ListMatch" ? "Match_" : "Tribe_") + pair.Key, a));
					}
				}
				return Ok();
			case "NotifyUser":
				ReadUser(a[0]);
				Send(a[0], "receivedNotifyUser", new JsonObject { ["fromUser"] = s_pseudo, ["data"] = new JsonObject { ["message"] = a[1], ["reference"] = a[2] }.ToJsonString(s_json) });
				return Ok();
			case "Tribe_ListFriends":
				return Ok(new JsonObject { ["friends"] = new JsonArray(Others().Select(u => (JsonNode)new JsonObject { ["pseudo"] = (string)u["pseudo"], ["displayname"] = (string)u["displayname"] }).ToArray()) });
			case "Tribe_ListFacebookFriends":
				return Ok(new JsonObject { ["friends"] = new JsonArray(Others().Where(u => u["facebookID"] != null).Select(u => (JsonNode)new JsonObject { ["ingame"] = true, ["name"] = (string)u["displayname"], ["id"] = (string)u["facebookID"], ["pseudo"] = (string)u["pseudo"] }).ToArray()) });
			case "Tribe_ChangeRelationshipStatus":
				ReadUser(a[0]);
				Send(a[0], "relationshipHasChanged", new JsonObject { ["fromUser"] = s_pseudo, ["state"] = a[1] });
				return Ok();
			case "Match_ListMatch":
				return Ok(new JsonObject { ["arrayMatch"] = new JsonArray(Matches().Where(x => IsMember(x, s_pseudo)).Select(Summary).ToArray()) });
			case "Match_GetMatchData":
				return Ok(new JsonObject { ["matchData"] = Summary(ReadMatch(a[0])) });
			case "Match_CreateMatch":
				JsonObject options = string.IsNullOrEmpty(a[2]) ? new JsonObject() : Parse(a[2]).AsObject();
				string id = Guid.NewGuid().ToString("N");
				m = new JsonObject
				{
					["matchID"] = id, ["owner"] = s_pseudo, ["name"] = a[0], ["created"] = DateTime.UtcNow.Ticks, ["data"] = Parse(a[1]),
					["state"] = null, ["members"] = new JsonArray(s_pseudo), ["finished"] = false,
					["maxplayers"] = options["maxplayers"]?.DeepClone(), ["properties"] = options["properties"]?.DeepClone() ?? new JsonObject(),
				};
				return Save(MatchPath(id), m, Ok(new JsonObject { ["matchID"] = id }));
			case "Match_InviteFriends":
				m = ReadMatch(a[0]);
				foreach (JsonNode pseudo in Parse(a[1]).AsArray())
				{
					if (!IsMember(m, (string)pseudo))
					{
						ReadUser((string)pseudo);
						m["members"].AsArray().Add((string)pseudo);
					}
				}
				return Save(MatchPath(a[0]), m, Ok());
			case "Match_FindMatch":
				JsonObject wanted = Parse(a[0]) as JsonObject ?? new JsonObject();
				return Ok(new JsonObject { ["matches"] = new JsonArray(Matches()
					.Where(x => !IsMember(x, s_pseudo) && !IsFull(x) && x["maxplayers"] != null && wanted.All(w => x["properties"][w.Key]?.ToJsonString() == w.Value?.ToJsonString()))
					.OrderBy(x => (long)x["created"]).Select(x => (JsonNode)new JsonObject { ["matchid"] = (string)x["matchID"] }).ToArray()) });
			case "Match_JoinMatch":
				m = ReadMatch(a[0]);
				if (a[1] == "0" || IsMember(m, s_pseudo))
				{
					return Ok();
				}
				if (IsFull(m))
				{
					return Error("47", "match complete");
				}
				m["members"].AsArray().Add(s_pseudo);
				return Save(MatchPath(a[0]), m, Ok());
			case "Match_MatchMove":
				return Move(ReadMatch(a[1]), a[0], Parse(a[2]).AsObject());
		}
		throw new NotSupportedException(a_name);
	}

	/// <summary>
	/// Signs in as the --user name, making the account on its first sign-in and telling every
	/// other user of their new friend.
	/// </summary>
	static JsonObject LogIn(string a_network)
	{
		if (string.IsNullOrEmpty(s_user))
		{
			throw new InvalidOperationException("no user to sign in");
		}
		string path = UserPath(s_user);
		bool isNew = !File.Exists(path);
		JsonObject me = isNew ? new JsonObject { ["pseudo"] = s_user, ["displayname"] = s_user, ["lang"] = null, ["data"] = new JsonObject() } : ReadUser(s_user);
		me[IdKey(a_network)] ??= IdOf(a_network);
		Save(path, me, null);
		s_pseudo = s_user;
		if (isNew)
		{
			foreach (JsonObject other in Others())
			{
				Send((string)other["pseudo"], "relationshipHasChanged", new JsonObject { ["fromUser"] = s_pseudo, ["state"] = "1" });
			}
		}
		JsonObject infos = (JsonObject)me.DeepClone();
		infos.Remove("data");
		return Ok(new JsonObject { ["pseudo"] = s_pseudo, ["email"] = null, ["infos"] = infos });
	}

	static string IdKey(string a_network)
	{
		return a_network.ToLowerInvariant() + "ID";
	}

	static string IdOf(string a_network)
	{
		return a_network.ToLowerInvariant() + "-" + s_user;
	}

	static JsonObject Read(JsonObject a_user, string a_key)
	{
		string value = (string)a_user["data"][a_key];
		return value == null ? Error("32", "no such key") : Ok(new JsonObject { ["key"] = a_key, ["value"] = value });
	}

	/// <summary>
	/// Phase 1 is a move, 2 the sender leaving a finished match, 3 the match destroyed. Every
	/// other player of the match receives it, with the last state when the move carries none.
	/// </summary>
	static JsonObject Move(JsonObject a_match, string a_phase, JsonObject a_matchState)
	{
		if (!IsMember(a_match, s_pseudo))
		{
			throw new InvalidOperationException("not a player of this match");
		}
		string id = (string)a_match["matchID"];
		if (a_matchState["state"] != null)
		{
			a_match["state"] = a_matchState["state"].DeepClone();
		}
		a_matchState["state"] = (a_match["state"] ?? a_match["data"]).DeepClone();
		JsonArray members = a_match["members"].AsArray();
		foreach (JsonNode pseudo in members.Where(p => (string)p != s_pseudo))
		{
			Send((string)pseudo, "matchReceiveData", new JsonObject { ["matchID"] = id, ["fromPseudoID"] = s_pseudo, ["matchState"] = a_matchState.DeepClone(), ["phase"] = a_phase });
		}
		if (a_phase == "2")
		{
			a_match["finished"] = true;
			members.Remove(members.First(p => (string)p == s_pseudo));
		}
		if (a_phase == "3" || members.Count == 0)
		{
			File.Delete(MatchPath(id));
			return Ok();
		}
		return Save(MatchPath(id), a_match, Ok());
	}

	static JsonNode Summary(JsonObject a_match)
	{
		return new JsonObject { ["matchID"] = (string)a_match["matchID"], ["owner"] = (string)a_match["owner"], ["data"] = a_match["data"].DeepClone(), ["state"] = a_match["state"]?.DeepClone() };
	}

	static bool IsMember(JsonObject a_match, string a_pseudo)
	{
		return a_match["members"].AsArray().Any(p => (string)p == a_pseudo);
	}

	static bool IsFull(JsonObject a_match)
	{
		return (bool)a_match["finished"] || (a_match["maxplayers"] != null && a_match["members"].AsArray().Count - 1 >= (int)a_match["maxplayers"]);
	}

	#region Files

	static string UserPath(string a_pseudo)
	{
		return Path.Combine(s_folder, "users", a_pseudo + ".json");
	}

	static string MatchPath(string a_id)
	{
		return Path.Combine(s_folder, "matches", a_id + ".json");
	}

	static JsonNode Parse(string a_json)
	{
		return JsonNode.Parse(a_json);
	}

	static JsonObject Load(string a_path, string a_what)
	{
		if (!File.Exists(a_path))
		{
			throw new FileNotFoundException("no such " + a_what);
		}
		return Parse(File.ReadAllText(a_path)).AsObject();
	}

	static JsonObject ReadUser(string a_pseudo)
	{
		return Load(UserPath(a_pseudo), "user");
	}

	static JsonObject ReadMatch(string a_id)
	{
		return Load(MatchPath(a_id), "match");
	}

	static IEnumerable<JsonObject> Others()
	{
		return Directory.GetFiles(Path.Combine(s_folder, "users"), "*.json").Select(f => Load(f, "user")).Where(u => (string)u["pseudo"] != s_pseudo);
	}

	static IEnumerable<JsonObject> Matches()
	{
		return Directory.GetFiles(Path.Combine(s_folder, "matches"), "*.json").Select(f => Load(f, "match"));
	}

	/// <summary>
	/// Writes whole files under a temporary name first, so another device never reads half of one.
	/// </summary>
	static JsonObject Save(string a_path, JsonNode a_node, JsonObject a_reply)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(a_path));
		string temp = a_path + "." + Environment.ProcessId + ".tmp";
		File.WriteAllText(temp, a_node.ToJsonString(s_json));
		File.Move(temp, a_path, true);
		return a_reply;
	}

	#endregion

	#region Delivery

	static JsonObject Ok(JsonObject a_reply = null)
	{
		a_reply = a_reply ?? new JsonObject();
		a_reply["code"] = "0";
		return a_reply;
	}

	static JsonObject Error(string a_code, string a_message)
	{
		return new JsonObject { ["code"] = a_code, ["data"] = a_message, ["error"] = a_message };
	}

	static void Reply(string a_handler, JsonObject a_reply)
	{
		s_replies.Enqueue((a_handler, a_reply.ToJsonString(s_json)));
	}

	/// <summary>
	/// A message for another user's devices, left in that user's inbox folder.
	/// </summary>
	static void Send(string a_pseudo, string a_handler, JsonObject a_data)
	{
		string name = DateTime.UtcNow.Ticks.ToString("D19") + "-" + Environment.ProcessId + "-" + (++s_sent).ToString("D6") + ".json";
		Save(Path.Combine(s_folder, "inbox", a_pseudo, name), new JsonObject { ["handler"] = a_handler, ["data"] = a_data.ToJsonString(s_json) }, null);
	}

	/// <summary>
	/// Hands the client the queued replies and the messages in the signed-in user's inbox, unless
	/// suspended.
	/// </summary>
	static void Deliver()
	{
		if (s_suspended)
		{
			return;
		}
		if (s_client == null || s_client.destroyed)
		{
			s_client = StandIns.Find("CloudBuilder");
			if (s_client == null)
			{
				return;
			}
		}
		if (s_pseudo != null)
		{
			try
			{
				string inbox = Path.Combine(s_folder, "inbox", s_pseudo);
				foreach (string file in Directory.Exists(inbox) ? Directory.GetFiles(inbox).Where(f => f.EndsWith(".json")).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
				{
					JsonObject message = Load(file, "message");
					File.Delete(file);
					s_replies.Enqueue(((string)message["handler"], (string)message["data"]));
				}
			}
			catch (IOException)
			{
			}
		}
		while (s_replies.Count > 0 && !s_suspended)
		{
			var reply = s_replies.Dequeue();
			s_client.gameObject.SendMessage(reply.handler, reply.data);
		}
	}

	#endregion
}
