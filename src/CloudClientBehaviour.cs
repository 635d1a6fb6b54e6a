/*
 * Drives every cloud-backend exchange through one queue of Request objects held in requestList.
 * Action methods build a request and call PushRequest, and only the request at index 0 is executed
 * and ticked. Each Execute override calls one CloudBuilder_* entry point, and the matching did...
 * callback parses the JSON reply, updates the game controller, local player, friend set or saved
 * data, then calls PopRequest, which runs the request's callback and starts the next one. On a
 * failure code the callback calls ReportError instead, which leaves the failed request at the head
 * with its error recorded until a retry, PopFailedRequest or ClearRequestList. Login runs as
 * Setup, then Facebook and/or Game Center, then a BatchRequest whose partial results arrive
 * through the list and read callbacks while the batch stays at the head. Pushed backend events
 * such as incoming moves, relationship changes and notifications are handled without popping the
 * head.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using SELROZA;

/// <summary>
/// Subclasses CloudBuilder and overrides its Update, Connect and did... callbacks. The nested
/// requests call the CloudBuilder_* methods without an instance, so those are static members that
/// the nested classes reach through the outer class.
/// </summary>
public class CloudClientBehaviour : CloudBuilder
{
	
	//-------------------------------------------------------------------------

	abstract public class Request
	{
		/// <summary>
		/// Back-reference to the owning behaviour. ReportError uses it to hand failures over, and
		/// some Execute overrides use it to read gameController state.
		/// </summary>
		public CloudClientBehaviour client;
		/// <summary>
		/// Set true by ExecuteFirstRequest before Execute runs, and again by most Execute
		/// overrides. Nothing here resets it, so a failed head still counts as executing, and
		/// PushRequest will not start anything until that head is retried or removed.
		/// </summary>
		public bool isExecuting;
		/// <summary>
		/// IsBlocking checks this flag across the whole queue. ReportError checks it too: only
		/// blocking Setup or login failures raise the login-failure alert.
		/// </summary>
		public bool  isBlocking;
		/// <summary>
		/// Optional. PopRequest runs it while the request is still at the head. PopFailedRequest,
		/// RemoveRequest and ClearRequestList discard requests without running it.
		/// </summary>
		public System.Action<Request> callback;
		/// <summary>
		/// Seconds since execution began. Update adds to it only while this request is the head,
		/// and OnNetworkNoResponseButtonPressed resets it to zero.
		/// </summary>
		public float timeSinceRequest;
		/// <summary>
		/// Zero means no error. IsBusy and HadError read the head's value, and the Execute
		/// overrides reset it so that a retry starts clean.
		/// </summary>
		public int errorCode;
		public string errorString;
		/// <summary>
		/// Makes sure the SlowRequest event is logged at most once per request object.
		/// </summary>
		private bool sentFlurryEvent;
		
		public Request(CloudClientBehaviour a_client, bool a_isBlocking)
		{
			client = a_client;
			isBlocking = a_isBlocking;
		}
		
		public void SetCallback(System.Action<Request> a_callback)
		{
			callback = a_callback;
		}
		
		public void RunCallback()
		{
			if (callback != null)
				callback(this);
		}
		
		/// <summary>
		/// Only the head's Update is called, from the behaviour's Update. For example, at 60 frames
		/// per second timeSinceRequest passes 20 after about 1200 frames. The event then names the
		/// concrete request type once.
		/// </summary>
		virtual public void Update()
		{
			if (isExecuting)
			{
				timeSinceRequest += Time.deltaTime;
				if (timeSinceRequest > 20.0f && !sentFlurryEvent)
				{
					SELROZA.Flurry.logEventWithParameters("SlowRequest", new Dictionary<string, string>() { {"requested", this.GetType().Name} }, false);
					sentFlurryEvent = true;
				}
			}
		}
		
		/// <summary>
		/// Starts the backend call. The reply arrives later through the matching did... callback on
		/// the outer class, which either pops this request or reports its error. Every override
		/// shown returns true.
		/// </summary>
		abstract public bool Execute();
		
		/// <summary>
		/// Keeps only the text after the first '+' in the type name. When there is no '+', IndexOf
		/// gives -1, so Substring(0) keeps the whole name, e.g. "SetupRequest". The result is used
		/// for analytics and in the login-failure alert.
		/// </summary>
		public string GetClassName()
		{
			System.Type type = GetType();
			string str = type.Name;
			str = str.Substring(str.IndexOf("+")+1);
			return str;
		}
		
		/// <summary>
		/// Records the error on this request, then defers to the outer ReportError. That method
		/// chooses between dropping the error, showing a login alert, or passing it to the game
		/// controller.
		/// </summary>
		public void ReportError(int a_errorCode, string a_details)
		{
			errorCode = a_errorCode;
			errorString = a_details;
			client.ReportError(this);
		}
		
		/// <summary>
		/// Reads the reply's "code" and "data" entries, so both keys must be present as strings or
		/// the indexer or cast throws. For example, a reply with code "47" ends with errorCode 47
		/// and errorString set to its data text.
		/// </summary>
		public void ReportError(Dictionary<string,object> a_dataDict)
		{
			errorString = (string)a_dataDict["data"];
			string codeString = (string)a_dataDict["code"];
			errorCode = 1;
			int.TryParse(codeString, out errorCode);
			
			ZalvaRa.Log("Request.ReportError");
			
			client.ReportError(this);
		}
	}
	
	public class SetupRequest : Request
	{
		public SetupRequest(CloudClientBehaviour a_client, bool a_isBlocking) : base(a_client, a_isBlocking) {}
		
		/// <summary>
		/// Serializes the setup options into JSON for CloudBuilder_Setup: credentials, environment,
		/// app version, and the Facebook and Game Center flags. didSetup pops this request on code
		/// "0".
		/// </summary>
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// Timed event; didSetup ends it on success.
			SELROZA.Flurry.logEvent("CloudBuilder_Setup", true);
			
			// Setup call and wait for callback
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["key"] = "YOUR_CLOUDBUILDER_KEY";
			dict["secret"] = "YOUR_CLOUDBUILDER_SECRET";
			dict["env"] = "PROD";
			dict["appVersion"] = "1.0.0";
			dict["facebook"] = true;
			dict["gamecenter"] = true;
			string dataJson = Json.Serialize(dict);
			ZalvaRa.LogInfo("About to call CloudBuilder_Setup");
			CloudBuilder_Setup(dataJson);
			isExecuting = true;
			return true;
		}
	}

	public class LoginWithFacebookRequest : Request
	{
		public LoginWithFacebookRequest(CloudClientBehaviour a_client, bool a_isBlocking) : base(a_client, a_isBlocking) {}
		
		
		/// <summary>
		/// Passes an empty string to the Facebook login. The reply is handled by
		/// didLoginWithFacebook, which may also drop a queued Game Center login.
		/// </summary>
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			ZalvaRa.LogInfo("About to call CloudBuilder_LoginWithFacebook");
			CloudBuilder_LoginWithFacebook(string.Empty);
			isExecuting = true;
			return true;
		}
	}
	
	public class LoginWithGooglePlusRequest : Request
	{
		public LoginWithGooglePlusRequest(CloudClientBehaviour a_client, bool a_isBlocking) : base(a_client, a_isBlocking) {}
		
		
		/// <summary>
		/// If the local player already has a pseudo, this links the existing account to Google
		/// Plus; otherwise it logs in fresh. didLoginWithGooglePlus and
		/// didLinkAccountWithGooglePlus both pop this request without checking the reply.
		/// </summary>
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			ZalvaRa.LogInfo("About to call CloudBuilder_LoginWithGooglePlus");
			ZalvaRa.LogInfo("About to call CloudBuilder_LoginWithGooglePlus");
			if (!string.IsNullOrEmpty(client.gameController.localPlayer.pseudo))
			{
				ZalvaRa.LogInfo("Linking existing CotC account with GooglePlus");
				CloudBuilder_User_LinkAccountWithGooglePlus();
			}
			else
			{
				ZalvaRa.LogInfo("Logging CotC into GooglePlus");
				CloudBuilder_LoginWithGooglePlus(null);
			}
			return true;
		}
	}

	public class LoginWithGameCenterRequest : Request
	{
		public LoginWithGameCenterRequest(CloudClientBehaviour a_client, bool a_isBlocking) : base(a_client, a_isBlocking) {}
		
		
		/// <summary>
		/// Links instead of logging in only when a pseudo exists and userRequestedFacebookLogin is
		/// set. For example, LogIn with both services in forward order runs the Facebook login
		/// first, which sets the pseudo, so this request then links Game Center to that account. A
		/// link reply goes to didLinkAccountWithGameCenter, a login reply to
		/// didLoginWithGameCenter.
		/// </summary>
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			ZalvaRa.LogInfo("About to call CloudBuilder_LoginWithGameCenter");
			if (!string.IsNullOrEmpty(client.gameController.localPlayer.pseudo) && client.userRequestedFacebookLogin == true)
			{
				ZalvaRa.LogInfo("Linking existing CotC account with Game Center");
				CloudBuilder_User_LinkAccountWithGameCenter();
			}
			else
			{
				ZalvaRa.LogInfo("Logging CotC into Game Center");
				CloudBuilder_LoginWithGameCenter();
			}
			isExecuting = true;
			return true;
		}
	}
	
	public class ListFriendsRequest : Request
	{
		public ListFriendsRequest(CloudClientBehaviour a_client, bool a_isBlocking) : base(a_client, a_isBlocking) {}
		
		
		/// <summary>
		/// didListFriends handles the reply. It pops this request only when no BatchRequest is at
		/// the head.
		/// </summary>
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			CloudBuilder_Tribe_ListFriends();
			isExecuting = true;
			return true;
		}
	}
	
	public class ListFacebookFriendsRequest : Request
	{
		public ListFacebookFriendsRequest(CloudClientBehaviour a_client, bool a_isBlocking) : base(a_client, a_isBlocking) {}
		
		
		/// <summary>
		/// Without a Facebook ID this request pops itself at once. PopRequest then runs the
		/// callback and starts the next request from inside this Execute, before
		/// ExecuteFirstRequest logs its analytics event for this one.
		/// </summary>
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			if (string.IsNullOrEmpty(client.gameController.localPlayer.facebookID))
			{
				ZalvaRa.LogInfo("Skipping ListFacebookFriendsRequest as not logged into Facebook");
				client.PopRequest(typeof(ListFacebookFriendsRequest));
				return true;
			}
			else
			{
				CloudBuilder_Tribe_ListFacebookFriends();
				isExecuting = true;
				return true;
			}
		}
	}

	public class ListMatchRequest : Request
	{
		public ListMatchRequest(CloudClientBehaviour a_client, bool a_isBlocking) : base(a_client, a_isBlocking) {}
		
		
		/// <summary>
		/// didListMatch handles the reply and refreshes every local game from the returned list.
		/// </summary>
		public override bool Execute()
		{
			CloudBuilder_Match_ListMatch(-1);
			isExecuting = true;
			return true;
		}
	}

	public class GetMatchDataRequest : Request
	{
		public string matchID;
		
		public GetMatchDataRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_matchID) : base(a_client, a_isBlocking) { matchID = a_matchID;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// The reply goes through didGetMatchData into HandleMatch, the same path used for
			// listed matches.
			CloudBuilder_Match_GetMatchData(matchID);
			isExecuting = true;
			return true;
		}
	}
	
	public class SetUserProfileRequest : Request
	{
		public Dictionary<string, string> data;
		
		public SetUserProfileRequest(CloudClientBehaviour a_client, bool a_isBlocking, Dictionary<string, string> a_data) : base(a_client, a_isBlocking) { data = a_data;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// The string dictionary is sent as JSON, e.g. {"lang":"fr"} from didLoginWithFacebook.
			// didSetUserProfile pops without checking the reply code.
			CloudBuilder_User_SetUserProfile(Json.Serialize(data));
			isExecuting = true;
			return true;
		}
	}
	
	public class InviteFriendsRequest : Request
	{
		public string matchID;
		public List<string> friendList;
		
		public InviteFriendsRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_matchID, List<string> a_friendList) : base(a_client, a_isBlocking) { matchID = a_matchID; friendList = a_friendList;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// friendList is sent as a JSON array, e.g. ["p1","p2"] as built in didCreateMatch.
			// didInviteFriends handles the reply.
			CloudBuilder_Match_InviteFriends(matchID, Json.Serialize(friendList), -1, null);
			isExecuting = true;
			return true;
		}
	}
	
	public class JoinMatchRequest : Request
	{
		public string matchID;
		public bool accept;
		/// <summary>
		/// Carried so that didJoinMatch can report the joined match ID, or null, back to the panel
		/// that started the search.
		/// </summary>
		public ChallengeFriendPanelBehaviour challengePanel;
		
		public JoinMatchRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_matchID, bool a_accept,
			ChallengeFriendPanelBehaviour a_challengePanel) : base(a_client, a_isBlocking)
		{
			matchID = a_matchID; accept = a_accept; challengePanel = a_challengePanel;
		}
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// didJoinMatch handles three cases: success, code "47" (try the next candidate), and
			// any other error.
			CloudBuilder_Match_JoinMatch(matchID, accept, null);
			isExecuting = true;
			return true;
		}
	}
	
	public class CreateMatchRequest : Request
	{
		public string matchName;
		public string matchData;
		public string matchOptions;
		/// <summary>
		/// Held by reference so that didCreateMatch can find the same entry in gameSummaryList with
		/// ReferenceEquals, wherever it sits in that list.
		/// </summary>
		public Mijnlieff.Model.GameSummary gameSummary;
		
		public CreateMatchRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_matchName, string a_matchData, string a_matchOptions, Mijnlieff.Model.GameSummary a_summary) : base(a_client, a_isBlocking) { matchName = a_matchName; matchData = a_matchData; matchOptions = a_matchOptions; gameSummary = a_summary;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			ZalvaRa.LogInfo("About to execute CreateMatchRequest('" + matchName + "','" + matchData + "','" + matchOptions + "')");
			CloudBuilder_Match_CreateMatch(matchName, matchData, matchOptions);
			isExecuting = true;
			return true;
		}
	}

	public class MatchMoveRequest : Request
	{
		/// <summary>
		/// Callers pass 1 from sendMoves and 2 from DeclareMatchDeleted for online games. They pass
		/// 3 from DestroyMatch, DestroyAllCloudGames and offline DeclareMatchDeleted.
		/// </summary>
		int phase;
		string matchID;
		string matchState;
		/// <summary>
		/// JSON of localized notification text keyed by language code, plus sound and matchID
		/// entries, or null when no text is sent.
		/// </summary>
		string apnMessage;
		
		public MatchMoveRequest(CloudClientBehaviour a_client, bool a_isBlocking, int a_phase, string a_matchID, string a_matchState, string a_apnMessage) : base(a_client, a_isBlocking) { phase = a_phase; matchID = a_matchID; matchState = a_matchState; apnMessage = a_apnMessage;}
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// didMatchMove handles the reply and updates the sync state of the game selected by
			// currentGameIndex.
			CloudBuilder_Match_MatchMove(phase, matchID, matchState, apnMessage);
			isExecuting = true;
			return true;
		}
	}

	public class UserWriteRequest : Request
	{
		public string keyString;
		public string valueString;
		
		public UserWriteRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_key, string a_value) : base(a_client, a_isBlocking) { keyString = a_key; valueString = a_value;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// didUserWrite pops this request on code "0" and reports any other code against the
			// head.
			CloudBuilder_User_Write(keyString, valueString);
			isExecuting = true;
			return true;
		}
	}
	
	public class UserReadRequest : Request
	{
		public string keyString;
		
		public UserReadRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_key) : base(a_client, a_isBlocking) { keyString = a_key;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// didUserRead merges the returned value through ParseCloudPlayerData, then pops unless
			// a BatchRequest is at the head.
			CloudBuilder_User_Read(keyString);
			isExecuting = true;
			return true;
		}
	}
	
	public class SetAvatarSourceRequest : Request
	{
		public int network;
		
		public SetAvatarSourceRequest(CloudClientBehaviour a_client, bool a_isBlocking, int a_network) : base(a_client, a_isBlocking) { network = a_network;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// The network number is sent as its decimal string; didLoginWithFacebook pushes 0,
			// which becomes "0".
			CloudBuilder_User_SetAvatarSource(network.ToString());
			isExecuting = true;
			return true;
		}
	}
	
	public class ChangeRelationshipStatusRequest : Request
	{
		public string pseudo;
		public int newState;
		
		/// <summary>
		/// newState defaults to 1, the value the Facebook and Game Center friend-list callbacks
		/// pass when they find a new in-game friend.
		/// </summary>
		public ChangeRelationshipStatusRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_pseudo, int a_newState = 1) : base(a_client, a_isBlocking) { pseudo = a_pseudo; newState = a_newState;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			int result = CloudBuilder_Tribe_ChangeRelationshipStatus(pseudo, newState.ToString());
			isExecuting = true;
			return true;
		}
	}
	
	public class FindMatchRequest : Request
	{
		public string matchProperties;
		public ChallengeFriendPanelBehaviour challengePanel;
		
		public FindMatchRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_matchProperties, ChallengeFriendPanelBehaviour a_challengePanel) : base(a_client, a_isBlocking) { matchProperties = a_matchProperties; challengePanel = a_challengePanel;}
		
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			ZalvaRa.LogInfo("About to execute FindMatchRequest('" + matchProperties + "')");
			// didFindMatch pops this request and starts joining the first match returned.
			CloudBuilder_Match_FindMatch(matchProperties);
			isExecuting = true;
			return true;
		}
	}
	
	public class BatchRequest : Request
	{
		public string userDataKeyString;
		public bool listFacebookFriends;
		/// <summary>
		/// Set by didListFriends. Until it is set, didListFacebookFriends parks its data in
		/// storedListFacebookFriendsData, so the plain friend list is merged before the Facebook
		/// one.
		/// </summary>
		public bool haveReceivedListFriends;
		public string storedListFacebookFriendsData;
		
		public BatchRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_userDataKey, bool a_listFacebookFriends) : base(a_client, a_isBlocking) { userDataKeyString = a_userDataKey; listFacebookFriends = a_listFacebookFriends;}
		
		/// <summary>
		/// Builds one JSON command with the keys ListMatch, ListFriends, optionally
		/// ListFacebookFriends, and FSRead, e.g. "FSRead":["user/me/playerData"]. While this
		/// request is at the head, the list and read callbacks skip their own pops, and only
		/// didBatch removes it.
		/// </summary>
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["ListMatch"] = new Dictionary<string, object>();
			dict["ListFriends"] = new Dictionary<string, object>();
			if (listFacebookFriends) dict["ListFacebookFriends"] = new Dictionary<string, object>();
			dict["FSRead"] = new List<object>{userDataKeyString};
			string str = Json.Serialize(dict);
			ZalvaRa.LogInfo("BatchRequest: sending '" + str + "'");
			CloudBuilder_Batch(str);
			isExecuting = true;
			return true;
		}
	}
	
	public class NotifyUserRequest : Request
	{
		public string pseudo;
		public string data;
		public string reference;
		public string apnMessage;
		
		public NotifyUserRequest(CloudClientBehaviour a_client, bool a_isBlocking, string a_pseudo, string a_data, string a_apnMessage) : base(a_client, a_isBlocking)
		{
			pseudo = a_pseudo;
			data = a_data;
			// The object's hash code, as a decimal string, becomes the reference passed to
			// CloudBuilder_NotifyUser.
			reference = this.GetHashCode().ToString();
			apnMessage = a_apnMessage;
		}
		
		public override bool Execute()
		{
			errorCode = 0;
			errorString = null;
			
			// didNotifyUser pops this request on code "0" and reports any other code.
			CloudBuilder_NotifyUser(pseudo, data, reference, apnMessage);
			isExecuting = true;
			return true;
		}
	}
	
	//-------------------------------------------------------------------------
	
    public GameController gameController;
    /// <summary>
    /// The queue. Index 0 is the only request that executes, gets Update calls, and is examined by
    /// IsBusy and HadError. Many did... methods pop by type, cast requestList[0] or call
    /// CurrentRequest().ReportError, so they rely on their own request being at the head when the
    /// reply arrives.
    /// </summary>
    public List<Request> requestList = new List<Request>();
	
	/// <summary>
	/// Known friends, merged from the plain, Facebook and Game Center friend lists and persisted by
	/// SaveFriendSet. GetFriend searches it by pseudo.
	/// </summary>
	public HashSet<Mijnlieff.Model.Identity> friendSet = new HashSet<Mijnlieff.Model.Identity>();
	/// <summary>
	/// Match IDs from the last successful didListMatch. DestroyAllCloudGames iterates this list, so
	/// it needs a list result first.
	/// </summary>
	List<string> cloudMatchIDList;
	
	/// <summary>
	/// Set by LogIn. The login callbacks use these flags to drop the other queued login when the
	/// reply shows that both accounts are already linked.
	/// </summary>
	bool userRequestedFacebookLogin;
	bool userRequestedGameCenterLogin;
	/// <summary>
	/// Set true by the login callbacks when the reply carries the matching ID, and set false by
	/// LogOutFromFacebook.
	/// </summary>
	public bool  cloudConnectedToFacebook;
	public bool cloudConnectedToGameCenter;
	/// <summary>
	/// The "infos" dictionary from the most recent successful Facebook or Game Center login reply.
	/// </summary>
	Dictionary<string, object>playerInfosDict;
	/// <summary>
	/// Candidates left over from didFindMatch. didJoinMatch takes the next one each time a join
	/// returns code "47".
	/// </summary>
	List<string> possibleRandomMatchList;
	/// <summary>
	/// UTC time of the last pause, compared on resume to decide whether a refresh is needed.
	/// </summary>
	System.DateTime backgroundTime = System.DateTime.UtcNow;
	/// <summary>
	/// Set by didLoginWithFacebook and cleared by the next Update, which performs the image load
	/// there instead of inside the callback.
	/// </summary>
	static bool AndroidFudge_LoadFacebookImage = false;
	
	/// <summary>
	/// Does nothing, not even the base pause handling, until the local player has a pseudo. On
	/// pause it stamps the UTC time. On resume, a gap of at least 175 seconds flags all games out
	/// of date and queues a blocking match list and a player-data read. For example, 200 s away
	/// triggers the refresh, while 100 s does not.
	/// </summary>
	public void OnApplicationPause(bool aPaused)
	{
		if (gameController.localPlayer == null || string.IsNullOrEmpty(gameController.localPlayer.pseudo))
		{
			return;
		}
		
		base.onApplicationPause(aPaused);
		
		if (aPaused)
		{
			backgroundTime = System.DateTime.UtcNow;
		}
		else
		{
			System.TimeSpan timeInBackground = System.DateTime.UtcNow.Subtract(backgroundTime);
			if (timeInBackground.TotalSeconds >= 175)
			{
				gameController.SetAllGamesOutOfDateFlag(true);
				PushRequest(new ListMatchRequest(this, true));
				PushRequest(new UserReadRequest(this, false, "playerData"));
			}
			// Check for having had an error during background because the most likely one is that we've been asked to update
			if (HadError())
			{
				// Retries the failed head, which resets its error in Execute. An open games window
				// is reloaded so it reflects the retried state.
				ExecuteFirstRequest();
				if (gameController.gamesWindowBehaviour.IsOpen)
				{
					gameController.gamesWindowBehaviour.ReloadList();
				}
			}
		}
	}
	
	public override void Update()
	{
		// The base class update runs first. Then come the deferred Facebook image load and the
		// head's slow-request timer.
		base.Update();
		
		if (AndroidFudge_LoadFacebookImage)
		{
			SELROZA.FacebookPictureMap.LoadImage(gameController.localPlayer);
			AndroidFudge_LoadFacebookImage = false;
		}
		
		if (requestList.Count > 0)
		{
			requestList[0].Update();
		}
	}
	
	/// <summary>
	/// Appends first, so requestList[0] exists even when the list was empty; a push onto an empty
	/// queue therefore runs the new request at once. A push behind a running or failed head waits
	/// its turn. With a_startExecuting false, the request is only queued, even when the head is
	/// idle.
	/// </summary>
	public void PushRequest(Request a_req, bool a_startExecuting = true)
	{
		requestList.Add(a_req);
		if (a_startExecuting && !requestList[0].isExecuting)
		{
			ExecuteFirstRequest();
		}
	}
	
	/// <summary>
	/// Serves both the first run and retries; Execute overrides reset errorCode, so a retry clears
	/// HadError. It logs a timed CloudRequest event that PopRequest, PopFailedRequest or
	/// ClearRequestList ends.
	/// </summary>
	public void ExecuteFirstRequest()
	{
		if (requestList.Count > 0)
		{
			Request req = requestList[0];
			req.isExecuting = true;
			ZalvaRa.LogInfo("CloudClientBehaviour: Executing " + req.GetType());
			// Execute may pop this very request (ListFacebookFriendsRequest without a Facebook
			// ID), so req is kept in a local rather than read back from the list.
			req.Execute();

			SELROZA.Flurry.logEventWithParameters("CloudRequest", new Dictionary<string, string>() { { "class", req.GetClassName() } }, true);
		}
	}
	
	/// <summary>
	/// Removes the head only when its exact runtime type equals a_requestType; subclasses do not
	/// match. On a mismatch or an empty queue it logs and throws. The callback runs before removal,
	/// so it still sees itself as CurrentRequest. The removed request is returned so that
	/// didFindMatch and didJoinMatch can read its fields.
	/// </summary>
	public Request PopRequest(System.Type a_requestType, bool a_executeNext = true)
	{
		if (requestList.Count == 0)
		{
			SELROZA.Flurry.logEventWithParameters("FailedPopRequest", new Dictionary<string, string>() { {"requested", a_requestType.Name}, {"top", "none"} }, false);
			ZalvaRa.LogError("Attempt to pop request of type " + a_requestType + " when stack was empty");
			throw new System.Exception("Attempt to pop request of type " + a_requestType + " when stack was empty");
		}
		if (a_requestType != requestList[0].GetType())
		{
			SELROZA.Flurry.logEventWithParameters("FailedPopRequest", new Dictionary<string, string>() { {"requested", a_requestType.Name}, {"top", requestList[0].GetType().Name} }, false);
			ZalvaRa.LogError("Attempt to pop request of type " + a_requestType + " when top of stack was " + requestList[0].GetType());
			throw new System.Exception("Attempt to pop request of type " + a_requestType + " when top of stack was " + requestList[0].GetType());
		}
		SELROZA.Flurry.endTimedEvent("CloudRequest");
		requestList[0].RunCallback();
		ZalvaRa.LogInfo("CloudClientBehaviour: Popping " + requestList[0]);
		Request oldRequest = requestList[0];
		requestList.RemoveAt(0);
		if (a_executeNext)
		{
			ExecuteFirstRequest();
		}
		return oldRequest;
	}
	
	/// <summary>
	/// Discards the head without running its callback. Used for the ignored Facebook error and for
	/// the give-up choice in the no-response dialog.
	/// </summary>
	public void PopFailedRequest(bool a_executeNext = true)
	{
		if (requestList.Count == 0)
		{
			ZalvaRa.LogError("Attempt to pop request when stack was empty");
			throw new System.Exception("Attempt to pop request when stack was empty");
		}
		SELROZA.Flurry.endTimedEvent("CloudRequest");
		ZalvaRa.LogInfo("CloudClientBehaviour: Popping " + requestList[0]);
		requestList.RemoveAt(0);
		if (a_executeNext)
		{
			ExecuteFirstRequest();
		}
	}
	
	/// <summary>
	/// Removes only the first request of that type, wherever it sits in the queue. It runs no
	/// callback and starts nothing.
	/// </summary>
	public void RemoveRequest(System.Type a_requestType)
	{
		int index = requestList.FindIndex(r => r.GetType() == a_requestType);
		if (index >= 0)
		{
			ZalvaRa.LogInfo("CloudClientBehaviour: Removing " + requestList[index] + " from index " + index);
			requestList.RemoveAt(index);
		}
	}
	
	/// <summary>
	/// Drops every request without running callbacks. The timed event is ended only when there was
	/// a request to end it for.
	/// </summary>
	public void ClearRequestList()
	{
		if (requestList.Count > 0)
		{
			SELROZA.Flurry.endTimedEvent("CloudRequest");
		}
		requestList.Clear();
	}
	
	/// <summary>
	/// Removes every request of that type that has not started; a started one, including a failed
	/// head, is kept.
	/// </summary>
	public void DeleteQueuedRequests(System.Type a_requestType)
	{
		requestList.RemoveAll(r => r.isExecuting == false && r.GetType() == a_requestType);
	}

	/// <summary>
	/// True while the head has no recorded error; once the head records an error, HadError is true
	/// instead. Both are false on an empty queue.
	/// </summary>
	public bool IsBusy()
	{
		return (requestList.Count > 0) && (requestList[0].errorCode == 0);
	}
	
	public bool  HadError()
	{
		return (requestList.Count > 0) && (requestList[0].errorCode > 0);
	}
	
	/// <summary>
	/// Scans the whole queue, so a blocking request waiting behind others still counts.
	/// </summary>
	public bool IsBlocking()
	{
		foreach (Request r in requestList)
		{
			if (r.isBlocking)
				return true;
		}
		return false;
	}
	
	public Request CurrentRequest()
	{
		return (requestList.Count > 0) ? requestList[0] : null;
	}
	
	/// <summary>
	/// Returns null on an empty queue. The callbacks compare this value with typeof(BatchRequest)
	/// to decide whether to pop their own request.
	/// </summary>
	System.Type GetCurrentRequestType()
	{
		return (requestList.Count > 0) ? requestList[0].GetType() : null;
	}
	
	//
	// Action methods
	//
	
	public override void Connect()
	{
		// Acts only for a player with a stored pseudo. With a Facebook or Game Center ID, it
		// restores the cached friend set and images, then logs in to each service whose ID is
		// non-null. With neither ID, it calls LogOutFromFacebook, which also clears the pseudo.
		if (gameController.localPlayer != null && !string.IsNullOrEmpty(gameController.localPlayer.pseudo))
		{
			// Login with Facebook IF we have a stored Facebook ID, OR GameCenter IF we have a store GameCenter ID, OTHERWISE just standard login
			if (gameController.localPlayer.facebookID != null || gameController.localPlayer.gamecenterID != null)
			{
				LoadFriendSet();
				SELROZA.FacebookPictureMap.LoadFacebookImages(friendSet);
				LogIn(gameController.localPlayer.facebookID != null, gameController.localPlayer.gamecenterID != null);
			}
			else
			{
				LogOutFromFacebook();
			}
		}
	}
	
	/// <summary>
	/// Queues Setup, the requested logins and a non-blocking BatchRequest. Only the head runs, so
	/// each waits for the previous pop. a_firstTime makes Setup and the logins blocking, which lets
	/// their failures raise the login alert. The batch lists Facebook friends only when Facebook
	/// login was requested.
	/// </summary>
	public void LogIn(bool a_loginFacebook, bool a_loginGameCenter, bool a_firstTime = false)
	{
		userRequestedFacebookLogin = a_loginFacebook;
		userRequestedGameCenterLogin = a_loginGameCenter;
		
		PushRequest(new SetupRequest(this, a_firstTime));
		// A pseudo matching ^g\d+$, e.g. "g123", queues Game Center before Facebook; any other
		// pseudo, e.g. "ab12", queues Facebook first. Whichever login is queued later runs last.
		if (gameController.localPlayer.pseudo != null && System.Text.RegularExpressions.Regex.IsMatch(gameController.localPlayer.pseudo, @"^g\d+$"))
		{
			// If they have a Google+ pseudo, go in reverse order so the user ends up with the one they last logged in with
			if (userRequestedGameCenterLogin)
			{
				PushRequest(new LoginWithGameCenterRequest(this, a_firstTime));
			}
			if (userRequestedFacebookLogin)
			{
				PushRequest(new LoginWithFacebookRequest(this, a_firstTime));
			}
		}
		else
		{
			// Else go in forward order so user ends up with Facebook account details
			if (userRequestedFacebookLogin)
			{
				PushRequest(new LoginWithFacebookRequest(this, a_firstTime));
			}
			if (userRequestedGameCenterLogin)
			{
				PushRequest(new LoginWithGameCenterRequest(this, a_firstTime));
			}
		}
		// The FSRead key "user/me/playerData" reads the stored player data; its value reaches
		// didUserRead, which merges it.
		PushRequest(new BatchRequest(this, false, "user/me/playerData", userRequestedFacebookLogin));
	}
	
	//
	// Callback methods
	//
	
	public override void didSetup(string aDataString)
	{
		// Success pops Setup and starts the first login. Failure leaves SetupRequest at the head
		// with its error, and ReportError then decides whether to show the alert. The reply must
		// carry "code" as a string.
		Dictionary<string, object> returnDict = (Dictionary<string, object>)Json.Deserialize(aDataString);
		
		if (((string)returnDict["code"]) == "0")
		{
			SELROZA.Flurry.endTimedEvent("CloudBuilder_Setup");
			ZalvaRa.LogInfo("Setup done in SampleCloudBuilder: success");
			PopRequest(typeof(SetupRequest));
		}
		else
		{
			ZalvaRa.LogInfo("Setup done in SampleCloudBuilder: failure code='" + (string)returnDict["code"] + "'; data='" + (string)returnDict["data"] + "'");
			CurrentRequest().ReportError(returnDict);
		}
	}
	
	/// <summary>
	/// Only this pop removes the BatchRequest; the list and read callbacks leave it at the head. A
	/// failure reports against the batch.
	/// </summary>
	public override void didBatch(string a_datastring)
	{
		ZalvaRa.LogInfo ("didBatch returned '" + a_datastring + "'");
		Dictionary<string, object> returnDict = (Dictionary<string, object>)Json.Deserialize(a_datastring);
		
		if (((string)returnDict["code"]) == "0")
		{
			PopRequest(typeof(BatchRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didBatch: failure code='" + (string)returnDict["code"] + "'; data='" + (string)returnDict["data"] + "'");
			SELROZA.Flurry.logEvent("Batch failed");
			CurrentRequest().ReportError(returnDict);
		}
	}
	
	public override void didLoginWithFacebook(string aDataString)
	{
		ZalvaRa.LogInfo ("didLoginWithFacebook returned '" + aDataString + "'");
		Dictionary<string, object> returnDict = (Dictionary<string, object>)Json.Deserialize(aDataString);
		
		if (((string)returnDict["code"]) == "0")
		{
			// The reply must hold "pseudo", "email" and an "infos" dictionary with "displayname".
			// The pseudo is also used as the icon name.
			string pseudo = (string)returnDict["pseudo"];
			string email = (string)returnDict["email"];
			
			gameController.localPlayer.pseudo = pseudo;
			gameController.localPlayer.iconName = pseudo;
			playerInfosDict = (Dictionary<string, object>)returnDict["infos"];
			gameController.localPlayer.name = (string)playerInfosDict["displayname"];
			// The reply's facebookID overwrites any stored one.
			if (playerInfosDict.ContainsKey("facebookID"))
			{
				gameController.localPlayer.facebookID = (string)playerInfosDict["facebookID"];
				
				cloudConnectedToFacebook = true;
			}
			// A stored gamecenterID wins over the reply's. If a Game Center login was requested,
			// its queued request is dropped, because this account already carries Game Center.
			if (playerInfosDict.ContainsKey("gamecenterID"))
			{
				if (gameController.localPlayer.gamecenterID == null)
				{
					gameController.localPlayer.gamecenterID = (string)playerInfosDict["gamecenterID"];
				}
				
				if (userRequestedGameCenterLogin)
				{
					RemoveRequest(typeof(LoginWithGameCenterRequest));
				}
				
				cloudConnectedToGameCenter = true;
			}
			if (playerInfosDict.ContainsKey("avatar"))
			{
				gameController.localPlayer.avatarURL = (string)playerInfosDict["avatar"];
				ZalvaRa.Log("Set avatar to " + gameController.localPlayer.avatarURL);
			}
			DataStorage.SaveLocalPlayer();
			
			// Ensure we have valid languages
			string appLanguage = Localization.instance.currentISOLanguage;
			// A missing or null "lang" counts as empty. Any non-empty app language then differs
			// and a profile update is queued: e.g. app "fr" against database "" pushes
			// {"lang":"fr"}.
			string dbLanguage = playerInfosDict.ContainsKey("lang") ? ((string)playerInfosDict["lang"] ?? string.Empty) : string.Empty;
			if (dbLanguage != appLanguage)
			{
				Dictionary<string, string> langDict = new Dictionary<string, string>()
				{
					{ "lang", appLanguage }
				};
				// Pushed while this login is the head, so it runs after everything already queued,
				// including the BatchRequest.
				PushRequest(new SetUserProfileRequest(this, false, langDict));
			}
			
			AndroidFudge_LoadFacebookImage = true;
			
			SELROZA.Flurry.setUserId(pseudo);
			
			// Also queued behind the rest; the pop below starts whatever comes next.
			PushRequest(new SetAvatarSourceRequest(this, false, 0));
			ZalvaRa.LogInfo("didLoginWithFacebook in SampleCloudBuilder: success; pseudo='" + pseudo + "'; email='" + email + "'");
			SELROZA.Flurry.logEvent("Facebook login succeeded");
			PopRequest(typeof(LoginWithFacebookRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didLoginWithFacebook in SampleCloudBuilder: failure code='" + (string)returnDict["code"] + "'; data='" + (string)returnDict["data"] + "'");
			SELROZA.Flurry.logEvent("Facebook login failed");
			CurrentRequest().ReportError(returnDict);
		}
	}

	/// <summary>
	/// Resets to a signed-out state. It runs the native logout, destroys networked games, deletes
	/// the friend set and picture cache, clears and saves the pseudo, turns both connection flags
	/// off, and empties the queue without callbacks. Connect also takes this path for a player with
	/// a pseudo but no service ID.
	/// </summary>
	public void LogOutFromFacebook()
	{
		ZalvaRa.LogInfo("LogOutFromFacebook");
		
		CloudBuilder.CloudBuilder_Logout();
		gameController.DestroyNetworkedGames();
		
		DeleteFriendSet();
		gameController.localPlayer.pseudo = null;
		DataStorage.SaveLocalPlayer();
		
		SELROZA.FacebookPictureMap.DeleteCacheFiles();
		
		cloudConnectedToFacebook = false;
		cloudConnectedToGameCenter = false;
		
		ClearRequestList();
	}
	
	public override void didLoginWithGameCenter(string aDataString)
	{
		ZalvaRa.LogInfo("didLoginWithGameCenter returned '" + aDataString + "'");
		Dictionary<string, object> returnDict = (Dictionary<string, object>)Json.Deserialize(aDataString);
		
		if (((string)returnDict["code"]) == "0")
		{
			string pseudo = (string)returnDict["pseudo"];
			
			gameController.localPlayer.pseudo = pseudo;
			gameController.localPlayer.iconName = pseudo;
			playerInfosDict = (Dictionary<string, object>)returnDict["infos"];
			gameController.localPlayer.name = (string)playerInfosDict["displayname"];
			// Unlike the Facebook path, a stored gamecenterID wins over the reply's.
			if (playerInfosDict.ContainsKey("gamecenterID"))
			{
				if (gameController.localPlayer.gamecenterID == null)
				{
					gameController.localPlayer.gamecenterID = (string)playerInfosDict["gamecenterID"];
				}
				
				cloudConnectedToGameCenter = true;
			}
			if (playerInfosDict.ContainsKey("facebookID"))
			{
				gameController.localPlayer.facebookID = (string)playerInfosDict["facebookID"];
				cloudConnectedToFacebook = true;
				
				// Drops a still-queued Facebook login when the account already carries Facebook.
				if (userRequestedFacebookLogin)
				{
					RemoveRequest(typeof(LoginWithFacebookRequest));
				}
			}
			if (playerInfosDict.ContainsKey("avatar"))
			{
				gameController.localPlayer.avatarURL = (string)playerInfosDict["avatar"];
				ZalvaRa.Log("Set avatar to " + gameController.localPlayer.avatarURL);
			}
			DataStorage.SaveLocalPlayer();
			
			// The local player's image is loaded directly here, not deferred to Update as after
			// Facebook login.
			SELROZA.FacebookPictureMap.LoadImage(gameController.localPlayer);

			SELROZA.Flurry.setUserId(pseudo);
			
			ZalvaRa.LogInfo("didLoginWithGameCenter in SampleCloudBuilder: success; pseudo='" + pseudo + "'");
			SELROZA.Flurry.logEvent("Game Center login succeeded");
			PopRequest(typeof(LoginWithGameCenterRequest));
			
			// Runs after the pop, so the next queued request has already started when achievements
			// load.
			gameController.achievementManager.LoadGameCenterAchievements();
		}
		else if (((string)returnDict["code"]) == "9")
		{
			// This amounts to a User Cancelled so... don't report an error
			if (CurrentRequest() != null && CurrentRequest().GetType() == typeof(LoginWithGameCenterRequest))
			{
				PopRequest(typeof(LoginWithGameCenterRequest));
			}
		}
		else
		{
			ZalvaRa.LogInfo("didLoginWithGameCenter in SampleCloudBuilder: failure code='" + (string)returnDict["code"] + "'; data='" + (string)returnDict["data"] + "'");
			SELROZA.Flurry.logEvent("Game Center login failed");
			CurrentRequest().ReportError(returnDict);
		}
	}
	
	public override void didLinkAccountWithGameCenter(string datastring)
	{
		ZalvaRa.LogInfo("didLinkAccountWithGameCenter returned '" + datastring + "'");
		Dictionary<string, object> returnDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		
		// Linking is carried out by LoginWithGameCenterRequest, so success pops that type.
		if (((string)returnDict["code"]) == "0")
		{
			ZalvaRa.LogInfo("didLinkAccountWithGameCenter in SampleCloudBuilder: success");
			SELROZA.Flurry.logEvent("Game Center link succeeded");
			PopRequest(typeof(LoginWithGameCenterRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didLinkAccountWithGameCenter in SampleCloudBuilder: failure code='" + (string)returnDict["code"] + "'; data='" + (string)returnDict["data"] + "'");
			SELROZA.Flurry.logEvent("Game Center link failed");
			CurrentRequest().ReportError(returnDict);
		}
	}
	
	public override void didLoginWithGooglePlus(string datastring)
	{
		ZalvaRa.LogInfo("didLoginWithGooglePlus returned '" + datastring + "'");
		// Pops without reading the reply, so success and failure both advance the queue.
		PopRequest(typeof(LoginWithGooglePlusRequest));
	}
	
	public override void didLinkAccountWithGooglePlus(string datastring)
	{
		ZalvaRa.LogInfo("didLinkAccountWithGooglePlus returned '" + datastring + "'");
		// Same as the login reply: the link result is not inspected.
		PopRequest(typeof(LoginWithGooglePlusRequest));
	}
	
	public override void didSetUserProfile(string datastring)
	{
		ZalvaRa.LogInfo("didSetUserProfile returned '" + datastring + "'");
		// Pops without checking the reply code.
		PopRequest(typeof(SetUserProfileRequest));
	}
	
	/// <summary>
	/// Success needs a "friends" key and no non-null "error". Each entry either creates an Identity
	/// for an unknown pseudo or fills a missing avatar on a known one. A malformed entry is caught
	/// and logged as "[!]" without stopping the loop. Any change saves the set and refreshes the
	/// games window.
	/// </summary>
	public override void didListFriends(string datastring)
	{
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		bool haveAddedNewFriends = false;
		
		if (jsonDict.ContainsKey("friends") && (!jsonDict.ContainsKey("error") || jsonDict["error"] == null))
		{
			List<object> friends = (List<object>)jsonDict["friends"];
			
			StringBuilder builder = new StringBuilder("CotC friends: ");
			foreach (object o in friends)
			{
				try
				{
					Dictionary<string, object> friendDict = (Dictionary<string, object>)o;
					string pseudo = (string)friendDict["pseudo"];
					// displayname falls back to the pseudo when it is absent.
					string dname = friendDict.ContainsKey("displayname")? (string)friendDict["displayname"] : pseudo;
					string avatarURL = friendDict.ContainsKey("avatar")? friendDict["avatar"] as string : null;
					
					Mijnlieff.Model.Identity p = GetFriend(pseudo);
					if (p == null)
					{
						Mijnlieff.Model.Identity newFriend = new Mijnlieff.Model.Identity(dname, "p", pseudo, pseudo, Mijnlieff.Model.PlayerType.Remote, 0);
						friendSet.Add(newFriend);
						haveAddedNewFriends = true;
						builder.Append(dname + "(" + pseudo + ")[new]" + "  ");
					}
					else
					{
						builder.Append(dname + "(" + pseudo + ")[existing]" + "  ");
						
						if (p.avatarURL == null && avatarURL != null)
						{
							p.avatarURL = avatarURL;
							haveAddedNewFriends = true;
						}
					}
				}
				catch (System.Exception)
				{
					builder.Append("[!]");
				}
			}
			ZalvaRa.LogInfo(builder.ToString());
			SELROZA.FacebookPictureMap.LoadFacebookImages(friendSet);
			
			if (haveAddedNewFriends)
			{
				SaveFriendSet();
				gameController.UpdateGamesWindowList();
			}
			// During a batch, marks the plain list as received and replays any Facebook data that
			// arrived first. Facebook names and IDs are therefore applied on top of the entries
			// created here.
			if (GetCurrentRequestType() == typeof(BatchRequest))
			{
				BatchRequest batch = requestList[0] as BatchRequest;
				batch.haveReceivedListFriends = true;
				if (batch.storedListFacebookFriendsData != null)
				{
					ZalvaRa.LogInfo("Running stored ListFacebookFriends");
					didListFacebookFriends(batch.storedListFacebookFriendsData);
				}
			}
			// Re-read after the replay; pops only when no batch is at the head.
			if (GetCurrentRequestType() != typeof(BatchRequest))
			{
				PopRequest(typeof(ListFriendsRequest));
			}
		}
		else
		{
			// Any failure empties the entire queue without callbacks, rather than reporting an
			// error on the head.
			ClearRequestList();
		}
	}
	
	/// <summary>
	/// During a batch, Facebook data that arrives before the plain list is parked and the method
	/// returns; didListFriends calls back with it later. Otherwise only friends flagged "ingame"
	/// are merged. New ones get an Identity with Facebook ID and avatar, and a
	/// ChangeRelationshipStatusRequest with state 1 is queued. Existing ones take the new name and
	/// ID and fill a missing avatar.
	/// </summary>
	public override void didListFacebookFriends(string datastring)
	{
		if (GetCurrentRequestType() == typeof(BatchRequest))
		{
			BatchRequest batch = requestList[0] as BatchRequest;
			if (batch.haveReceivedListFriends == false)
			{
				ZalvaRa.LogInfo("Storing ListFacebookFriends in batch");
				batch.storedListFacebookFriendsData = datastring;
				return;
			}
		}
		
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		bool haveAddedNewFriends = false;
		
		System.Text.StringBuilder builder = new System.Text.StringBuilder("Facebook friends: ");
		if (!jsonDict.ContainsKey("error") || jsonDict["error"] == null)
		{
			List<object> friends = (List<object>)jsonDict["friends"];
			foreach (object o in friends)
			{
				Dictionary<string, object> friendDict = (Dictionary<string, object>)o;
				// The cast needs "ingame" to be a JSON boolean; entries without it are skipped.
				if (friendDict.ContainsKey("ingame") && ((bool)friendDict["ingame"]) == true)
				{
					string name = (string)friendDict["name"];
					string facebookId = friendDict.ContainsKey("id")? (string)friendDict["id"] : null;
					string pseudo = (string)friendDict["pseudo"];
					
					string avatarURL = friendDict.ContainsKey("avatar")? friendDict["avatar"] as string : null;
					
					Mijnlieff.Model.Identity p = GetFriend(pseudo);
					if (p == null)
					{
						builder.Append(name + "(" + pseudo + ")[new]" + "  ");
						
						Mijnlieff.Model.Identity newFriend = new Mijnlieff.Model.Identity(name, "p", pseudo, pseudo, Mijnlieff.Model.PlayerType.Remote, 0);
						newFriend.facebookID = facebookId;
						newFriend.avatarURL = avatarURL;
						friendSet.Add(newFriend);
						haveAddedNewFriends = true;
						
						PushRequest(new ChangeRelationshipStatusRequest(this, false, pseudo, 1));
					}
					else
					{
						builder.Append(name + "(" + pseudo + ")[existing]" + "  ");
						
						if (p.name != name)
						{
							p.name = name;
							haveAddedNewFriends = true;
						}
						if (p.facebookID != facebookId)
						{
							p.facebookID = facebookId;
							haveAddedNewFriends = true;
						}
						if (p.avatarURL == null && avatarURL != null)
						{
							p.avatarURL = avatarURL;
							haveAddedNewFriends = true;
						}
					}
				}
			}
			ZalvaRa.LogInfo(builder.ToString());
			SELROZA.FacebookPictureMap.LoadFacebookImages(friendSet);
			
			// Pops before saving, so the next request is already started when SaveFriendSet runs.
			if (GetCurrentRequestType() != typeof(BatchRequest))
			{
				PopRequest(typeof(ListFacebookFriendsRequest));
			}
			
			if (haveAddedNewFriends)
			{
				SaveFriendSet();
				gameController.UpdateGamesWindowList();
			}
		}
		else
		{
			// Reports on whatever is at the head, which during a batch is the BatchRequest.
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	/// <summary>
	/// Applies the same merge as the Facebook list, but copies the "id" into gamecenterID. No
	/// request type is popped by this callback.
	/// </summary>
	public override void didListGameCenterFriends(string datastring)
	{
		ZalvaRa.LogInfo("didListGameCenterFriends returned '" + datastring + "'");
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		bool haveAddedNewFriends = false;
		
		System.Text.StringBuilder builder = new System.Text.StringBuilder("Game Center friends: ");
		if (!jsonDict.ContainsKey("error") || jsonDict["error"] == null)
		{
			List<object> friends = (List<object>)jsonDict["friends"];
			foreach (object o in friends)
			{
				Dictionary<string, object> friendDict = (Dictionary<string, object>)o;
				if (friendDict.ContainsKey("ingame") && ((bool)friendDict["ingame"]) == true)
				{
					string name = (string)friendDict["name"];
					string gameCenterID = friendDict.ContainsKey("id")? (string)friendDict["id"] : null;
					string pseudo = (string)friendDict["pseudo"];
					string avatarURL = friendDict.ContainsKey("avatar")? friendDict["avatar"] as string : null;
					
					Mijnlieff.Model.Identity p = GetFriend(pseudo);
					
					if (p == null)
					{
						builder.Append(name + "(" + pseudo + ")[new]" + "  ");
						
						Mijnlieff.Model.Identity newFriend = new Mijnlieff.Model.Identity(name, "p", pseudo, pseudo, Mijnlieff.Model.PlayerType.Remote, 0);
						newFriend.gamecenterID = gameCenterID;
						newFriend.avatarURL = avatarURL;
						friendSet.Add(newFriend);
						haveAddedNewFriends = true;
						
						PushRequest(new ChangeRelationshipStatusRequest(this, false, pseudo, 1));
					}
					else
					{
						builder.Append(name + "(" + pseudo + ")[existing]" + "  ");
						if (p.name != name)
						{
							p.name = name;
							haveAddedNewFriends = true;
						}
						if (p.gamecenterID != gameCenterID)
						{
							p.gamecenterID = gameCenterID;
							haveAddedNewFriends = true;
						}
						if (p.avatarURL == null && avatarURL != null)
						{
							p.avatarURL = avatarURL;
							haveAddedNewFriends = true;
						}
					}
				}
			}
			ZalvaRa.LogInfo(builder.ToString());
			SELROZA.FacebookPictureMap.LoadFacebookImages(friendSet);
			
			if (haveAddedNewFriends)
			{
				SaveFriendSet();
				gameController.UpdateGamesWindowList();
			}
		}
		else
		{
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public override void didInviteFriendByFBID(string datastring)
	{
	}
	
	public override void didChangeRelationshipStatus(string datastring)
	{
		// Pops whatever the reply says; the raw JSON is logged as an event parameter.
		Flurry.logEventWithParameters("CloudBuilder.didChangeRelationshipStatus", new Dictionary<string, string>() { {"json", datastring} }, false);
		PopRequest(typeof(ChangeRelationshipStatusRequest));
	}
	
	public override void relationshipHasChanged(string datastring)
	{
		// The payload must contain "fromUser" and "state". A non-empty fromUser queues a refresh
		// of the plain friend list; the state is only logged.
		Dictionary<string, object> dict = (Dictionary<string, object>)Json.Deserialize(datastring);
		string userPseudo = (string)dict["fromUser"];
		string state = (string)dict["state"];
		
		if (!string.IsNullOrEmpty(userPseudo))
		{
			ZalvaRa.Log("relationshipHasChanged: from=" + userPseudo + "; state=" + state);
			PushRequest(new ListFriendsRequest(this, false));
			
			Flurry.logEventWithParameters("CloudBuilder.relationshipHasChanged", new Dictionary<string, string>() { {"json", datastring} }, false);
		}
	}

	
	public void SaveFriendSet()
	{
		// Stores each identity's serialized form as one JSON array in PlayerPrefs under
		// "friendSet". needToSavePrefs marks that DataStorage still has a prefs save pending.
		List<object> idenList = new List<object>();
		
		foreach (Mijnlieff.Model.Identity i in friendSet)
		{
			idenList.Add(i.SerializeIdentity());
		}
		string friendSetString = Json.Serialize(idenList);
		PlayerPrefs.SetString("friendSet", friendSetString);
		DataStorage.needToSavePrefs = true;
	}
	
	public bool LoadFriendSet()
	{
		// PlayerPrefs returns an empty string for a missing key, so an absent set takes the "not
		// found" branch and returns false.
		string friendSetString = PlayerPrefs.GetString ("friendSet");
		if (friendSetString != null && friendSetString != string.Empty)
		{
			try
			{
				// Builds into a fresh set and assigns friendSet only after every entry
				// deserializes. A bad entry or an exception leaves the current set as it was and
				// returns false.
				HashSet<Mijnlieff.Model.Identity> fs = new HashSet<Mijnlieff.Model.Identity>();
				List<object> idenList = ((List<object>)Json.Deserialize(friendSetString));
				
				foreach (object o in idenList)
				{
					Mijnlieff.Model.Identity i = new Mijnlieff.Model.Identity();
					if (!i.DeserializeIdentity(o)) return false;
					fs.Add(i);
				}
				friendSet = fs;
				return true;
			}
			catch (System.Exception exc)
			{
				print ("Exception whilst loading serialized friend set: " + exc);
			}
		}
		else
		{
			print ("No saved friendSet found");
		}
		return false;
	}
	
	public void DeleteFriendSet()
	{
		// Clears memory and the stored key together, so a later LoadFriendSet in Connect cannot
		// restore old friends.
		friendSet.Clear();
		PlayerPrefs.DeleteKey("friendSet");
		DataStorage.needToSavePrefs = true;
	}
	
	public void CreateNewGame(Dictionary<string, object> a_optionsDict)
	{
		// The state is set before serializing, so the created match carries ChallengeSent.
		gameController.gameModel.state = Mijnlieff.Model.GameState.ChallengeSent;
		
		Dictionary<string, object> dict;
		dict = gameController.gameModel.Serialize(gameController.localPlayer);
		string jsonString = Json.Serialize(dict);
		
		// Null options become an empty string, not an empty JSON object.
		string jsonOptionsString = (a_optionsDict != null) ? Json.Serialize(a_optionsDict) : string.Empty;
		
		// The request holds the current game's summary, so didCreateMatch can attach the new match
		// ID even if another game is current by the time it replies.
		PushRequest(new CreateMatchRequest(this, false, "Match", jsonString, jsonOptionsString, gameController.gameSummaryList[gameController.currentGameIndex]));
	}
	
	public override void didFindMatch(string datastring)
	{
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if(((string)jsonDict["code"])== "0")
		{
			// Pops first to recover the challenge panel from the request.
			Request req = PopRequest(typeof(FindMatchRequest));
			ChallengeFriendPanelBehaviour cfp = ((FindMatchRequest)req).challengePanel;
			
			//list of matches
			List<object> matches = (List<object>)jsonDict["matches"];
			// With candidates, joins the first and keeps the rest. For example, for matches A, B,
			// C it joins A, and the list keeps B and C. Each code "47" from didJoinMatch tries the
			// next, and an empty list sends null to the panel. With no matches, the panel gets
			// null at once.
			if(matches.Count>0)
			{
				possibleRandomMatchList = new List<string>();
				string matchId;
				foreach(object matchObject in matches)
				{
					Dictionary<string, object> m = (Dictionary<string, object>)matchObject;
					matchId = (string)m["matchid"];
					possibleRandomMatchList.Add(matchId);
				}
				matchId = possibleRandomMatchList[0];
				possibleRandomMatchList.RemoveAt(0);
				PushRequest(new JoinMatchRequest(this, true, matchId, true, cfp));
			}
			else
			{
				cfp.OnReceivedRequestResponse(null); // No match available, open the NewGame
			}
		}
		else
		{
			ZalvaRa.LogInfo("didFindMatch: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}

	public override void didJoinMatch(string datastring)
	{
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if(((string)jsonDict["code"])== "0")
		{
			ZalvaRa.LogInfo("didJoinMatch: success: JSON '" + datastring + "'");
			// Success hands the joined match ID to the panel that started the search.
			Request req = PopRequest(typeof(JoinMatchRequest));
			ChallengeFriendPanelBehaviour cfp = ((JoinMatchRequest)req).challengePanel;
			string matchId = ((JoinMatchRequest)req).matchID;
			cfp.OnReceivedRequestResponse(matchId);
		}
		else if (((string)jsonDict["code"])== "47")
		{
			ZalvaRa.LogInfo("didJoinMatch: enMatchComplete: JSON '" + datastring + "'");
			
			Request req = PopRequest(typeof(JoinMatchRequest));
			ChallengeFriendPanelBehaviour cfp = ((JoinMatchRequest)req).challengePanel;
			// Relies on possibleRandomMatchList from didFindMatch. Each retry is another blocking
			// join at the back of the queue.
			if(possibleRandomMatchList.Count>0)
			{
				string matchId = possibleRandomMatchList[0];
				possibleRandomMatchList.RemoveAt(0);
				PushRequest(new JoinMatchRequest(this, true, matchId, true, cfp));
			}
			else
			{
				cfp.OnReceivedRequestResponse(null); // No match available, open the NewGame
			}
		}
		else
		{
			ZalvaRa.LogInfo("didJoinMatch: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public override void didCreateMatch(string datastring)
	{
		Dictionary<string, object> resultDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if (((string)resultDict["code"])== "0")
		{
			string matchID = (string)resultDict["matchID"];
			
			// The head is expected to be the CreateMatchRequest. If it is another type, the cast
			// yields null and only an error is logged.
			CreateMatchRequest request = requestList[0] as CreateMatchRequest;
			if (request != null)
			{
				// The summary is found by identity, so the new match ID goes to the right game
				// even if currentGameIndex has changed.
				int foundIndex = gameController.gameSummaryList.FindIndex(s => object.ReferenceEquals(s, request.gameSummary));
				if (foundIndex >= 0)
				{
					request.gameSummary.matchID = matchID;
					DataStorage.needToSaveSummaries = true;
					if (foundIndex == gameController.currentGameIndex)
					{
						// The current game is updated in memory and saved. Any other index is read
						// from storage, patched and written back.
						gameController.gameModel.matchID = matchID;
						DataStorage.SaveModel();
						ZalvaRa.LogInfo("Successfully created match " + matchID + " for current game");
					}
					else
					{
						Mijnlieff.Model.GameModel model = DataStorage.ReadModel(foundIndex);
						model.matchID = matchID;
						DataStorage.SaveModel(foundIndex, model);
						ZalvaRa.LogInfo("Successfully created match " + matchID + " for offscreen game " + foundIndex);
					}
					
					string opponentPseudo = request.gameSummary.opponent.pseudo;
					// Invites the local player and, when known, the opponent; a null opponent
					// pseudo gives a one-element list.
					List<string> invitationList = new List<string>();
					invitationList.Add(gameController.localPlayer.pseudo);
					if (opponentPseudo != null) invitationList.Add(opponentPseudo);
					ZalvaRa.LogInfo("Inviting " + string.Join(",", invitationList.ToArray()));
					
					// Queued before the pop, so it waits behind any requests already in the queue.
					PushRequest(new InviteFriendsRequest(this, false, matchID, invitationList));
				}
				else
				{
					ZalvaRa.LogError("Successfully created match " + matchID + " for unknown game " + request.gameSummary);
				}
			}
			else
			{
				ZalvaRa.LogError("Successfully created match " + matchID + " but unable to retrieve summary from request");
			}
			// Pops even when the summary could not be matched, so the queue keeps moving.
			PopRequest(typeof(CreateMatchRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didCreateMatch: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(resultDict);
		}
	}
	
	public override void didInviteFriends(string datastring)
	{
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if(((string)jsonDict["code"])== "0")
		{
			ZalvaRa.LogInfo("Successfully invited opponent");
			
			string opponentPseudo = (gameController.gameModel.CurrentPlayer != null) ? gameController.gameModel.CurrentPlayer.pseudo : null;
			
			// sendMoves(false) queues a MatchMoveRequest for the current game with the
			// "Notification_InvitedYou" text, before this request is popped.
			sendMoves(false);
			
			PopRequest(typeof(InviteFriendsRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didInviteFriends: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public override void didListMatch(string datastring)
	{
		ZalvaRa.LogInfo("Received didListMatch: " + datastring);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if(((string)jsonDict["code"])== "0")
		{
			// The reply's list is "arrayMatch"; each entry is applied through HandleMatch, and its
			// ID is collected.
			List<object> matches = (List<object>)jsonDict["arrayMatch"];
			List<string> possibleMatchList = new List<string>();
			foreach(object matchObject in matches)
			{
				Dictionary<string, object> m = (Dictionary<string, object>)matchObject;
				string matchID = (string)m["matchID"];
				string owner = (string)m["owner"];
				ZalvaRa.LogInfo("Match: " + matchID + " vs. " + owner);
				
				HandleMatch(m);
				possibleMatchList.Add(matchID);
			}
			
			// Local games that are missing from the list, or duplicated, are culled by
			// gameController using these IDs.
			gameController.CullDeletedCloudMatches(possibleMatchList);
			gameController.CullDuplicateMatches(possibleMatchList);
			
			gameController.UpdateGamesWindowList();
			if(GetCurrentRequestType() != typeof(BatchRequest))
			{
				PopRequest(typeof(ListMatchRequest));
			}
			
			// Set after the pop, so the next request has already started with the old list in
			// place.
			cloudMatchIDList = possibleMatchList;
			
			gameController.SetAllGamesOutOfDateFlag(false);
		}
		else
		{
			ZalvaRa.LogInfo("didListMatch: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public void HandleMatch(Dictionary<string, object> a_matchDict)
	{
		// Requires "owner", "matchID" and "data". When "state" exists and is non-null, it replaces
		// "data" as the payload.
		string owner = (string)a_matchDict["owner"];
		string matchID = (string)a_matchDict["matchID"];
		object matchData = a_matchDict["data"];
		if (a_matchDict.ContainsKey("state") && a_matchDict["state"] != null)
		{
			matchData = a_matchDict["state"];
		}
		gameController.ReceiveCloudMatchData(matchID, owner, matchData, 2); // We're at the list matches stage so it MUST be our turn
	}

	public override void didGetMatchData(string datastring)
	{
		ZalvaRa.LogInfo("Received didGetMatchData: " + datastring);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if(((string)jsonDict["code"]) == "0")
		{
			// The reply's "matchData" goes through the same HandleMatch path as listed matches.
			Dictionary<string, object> matchDict = (Dictionary<string, object>)jsonDict["matchData"];
			HandleMatch(matchDict);
			PopRequest(typeof(GetMatchDataRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didGetMatchData: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	//Handling Match moves
	
	public void sendMoves(bool a_notify)
	{
		// Without a match ID for the current game, only an error event is logged and nothing is
		// queued.
		if (gameController.gameModel.matchID == null)
		{
			SELROZA.Flurry.logError("CloudClientBehaviour.sendMoves", "gameController.gameModel.matchID is null");
			return;
		}
		
		Dictionary<string, object> matchStateDict = new Dictionary<string, object>();
		
		matchStateDict["state"] = gameController.gameModel.Serialize(gameController.localPlayer);
		// PlayersSet holds the Opponent's pseudo, or the CurrentPlayer's when there is no
		// Opponent, or stays empty when neither exists.
		string opponentPseudo = (gameController.gameModel.Opponent != null) ? gameController.gameModel.Opponent.pseudo : (gameController.gameModel.CurrentPlayer != null) ? gameController.gameModel.CurrentPlayer.pseudo : null;
		List<string> opponentList = new List<string>();
		if (opponentPseudo != null) opponentList.Add(opponentPseudo);
		matchStateDict["PlayersSet"] = opponentList;
		string matchStateString = Json.Serialize(matchStateDict);
		
		ZalvaRa.LogInfo("CloudBuilder_Match_MatchMove: '" + matchStateString + "'");
		
		Dictionary<string, object> localizedDict = null;
		string valueName = null;
		
		
		if (a_notify)
		{
			// With a_notify true, the text is picked by whether the game is over. With false, as
			// after an invite, the invite text is used.
			valueName = (Mijnlieff.Model.GameStateExtensions.IsGameOver(gameController.gameModel.state)) ? "Notification_Finished" : "Notification_MadeAMove";
		}
		else
		{
			valueName = "Notification_InvitedYou";
		}
		
		localizedDict = new Dictionary<string, object>();
		// One entry per language in Localization.isoMap, with "#N" replaced by the local Player's
		// name. Languages that fail to localize, or all of them when there is no Player, are
		// skipped with a warning. The dictionary may then hold only sound and matchID.
		foreach (KeyValuePair<string, string> pair in Localization.isoMap)
		{
			string localised = Localization.Localize(valueName, pair.Value);
			if (localised != null && gameController.gameModel.Player != null)
			{
				localised = localised.Replace("#N", gameController.gameModel.Player.name);
				localizedDict[pair.Key] = localised;
			}
			else
			{
				ZalvaRa.LogWarning("Could not localise '" + valueName + "' into '" + pair.Value);
			}
		}
		localizedDict["sound"] = "notify_move.wav";
		localizedDict["matchID"] = gameController.gameModel.matchID;
		
		string matchStateMessageString = Json.Serialize(localizedDict);
		
		PushRequest(new MatchMoveRequest(this, false, 1, gameController.gameModel.matchID, matchStateString, matchStateMessageString));
	}
	
	public override void didMatchMove(string dataString)
	{
		ZalvaRa.LogInfo("Received didMatchMove: " + dataString);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(dataString);
		if(((string)jsonDict["code"])== "0")
		{
			// Success marks the turns of the game at currentGameIndex as synced and clears its
			// network-error flag, reloading an open games window. A negative index skips this
			// bookkeeping.
			if (gameController.currentGameIndex >= 0)
			{
				gameController.gameModel.SetTurnsSynced();
				DataStorage.SaveModel();
				
				if (gameController.gameSummaryList[gameController.currentGameIndex].hadNetworkError)
				{
					gameController.gameSummaryList[gameController.currentGameIndex].hadNetworkError = false;
					DataStorage.needToSaveSummaries = true;
					
					if (gameController.gamesWindowBehaviour.IsOpen)
					{
						gameController.gamesWindowBehaviour.ReloadList();
					}
				}
			}
			PopRequest(typeof(MatchMoveRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didMatchMove: error: JSON '" + dataString + "'");
			// On failure the same game is flagged with a network error before the head reports.
			if (gameController.currentGameIndex >= 0)
			{
				gameController.gameSummaryList[gameController.currentGameIndex].hadNetworkError = true;
				DataStorage.needToSaveSummaries = true;
			}
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public override void playerDidChangeState(string datastring)
	{
		ZalvaRa.LogInfo("playerDidChangeState: " + datastring);
	}
	
	public override void matchReceiveData(string datastring)
	{
		ZalvaRa.LogInfo("matchReceiveData: " + datastring);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		// A move pushed by the backend, not tied to any queued request. "phase" parses as 0 when
		// it is not a number, and matchState's "state" dictionary is forwarded.
		string matchID = (string)jsonDict["matchID"];
		string fromPseudoID = (string)jsonDict["fromPseudoID"];
		Dictionary<string, object> matchState = (Dictionary<string, object>)jsonDict["matchState"];
		int phase = 0;
		int.TryParse((string)jsonDict["phase"], out phase);

		Dictionary<string, object> gameDict = (Dictionary<string, object>)matchState["state"];
		gameController.ReceiveCloudMatchData(matchID, fromPseudoID, gameDict, phase);
		
		gameController.UpdateGamesWindowList();
	}
	
	public override void didUserWrite(string datastring)
	{
		ZalvaRa.LogInfo("Received didUserWrite: " + datastring);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if (((string)jsonDict["code"])== "0")
		{
			// Success pops the write; other codes report against the head.
			PopRequest(typeof(UserWriteRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didUserWrite: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public override void didUserRead(string datastring)
	{
		ZalvaRa.LogInfo("Received didUserRead: " + datastring);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if (((string)jsonDict["code"])== "0")
		{
			// Unlike other methods which take the next request off the stack, UserRead is used during login
			// where we need to save some data from the server before proceeding. This means that the headless
			// login request will take it off the stack when it's done -- however in the case of a Batch, only
			// have the first UserRead have been completed and we need to be hit again.
			ParseCloudPlayerData((string)jsonDict["value"]);

			if (GetCurrentRequestType() != typeof(BatchRequest))
			{
				PopRequest(typeof(UserReadRequest));
			}
		}
		else if (((string)jsonDict["code"]) == "32")
		{
			// This just means there's no such key for this user yet
			if (GetCurrentRequestType() != typeof(BatchRequest))
			{
				PopRequest(typeof(UserReadRequest));
			}
		}
		else
		{
			ZalvaRa.LogInfo("didUserWrite: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public override void didSetAvatarSource(string datastring)
	{
		ZalvaRa.LogInfo("Received didSetAvatarSource: " + datastring);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if (((string)jsonDict["code"])== "0")
		{
			// Success pops; other codes report against the head.
			PopRequest(typeof(SetAvatarSourceRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didSetAvatarSource: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public override void didNotifyUser(string datastring)
	{
		ZalvaRa.LogInfo("Received didNotifyUser: " + datastring);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		if (((string)jsonDict["code"])== "0")
		{
			// Success pops; other codes report against the head.
			PopRequest(typeof(NotifyUserRequest));
		}
		else
		{
			ZalvaRa.LogInfo("didNotifyUser: error: JSON '" + datastring + "'");
			CurrentRequest().ReportError(jsonDict);
		}
	}
	
	public override void receivedNotifyUser(string datastring)
	{
		ZalvaRa.LogInfo("Received receivedNotifyUser: " + datastring);
		Dictionary<string, object> jsonDict = (Dictionary<string, object>)Json.Deserialize(datastring);
		string fromUser = jsonDict["fromUser"] as string;
		string data = jsonDict["data"] as string;
		// "data" is itself JSON, and its "message" is JSON again, so the payload is decoded three
		// times.
		Dictionary<string, object> dataDict = (Dictionary<string, object>)Json.Deserialize(data);
		string dataMessage = dataDict.ContainsKey("message") ? dataDict["message"] as string : null;
		if (dataMessage != null)
		{
			Dictionary<string, object> messageDict = (Dictionary<string, object>)Json.Deserialize(dataMessage);
			
			// Record capabilities of other client
			if (messageDict.ContainsKey("cap"))
			{
				// Capabilities are stored only for a sender who is already in the friend set, and
				// the set is saved right away.
				Mijnlieff.Model.Identity p = GetFriend(fromUser);
				if (p != null)
				{
					p.capabilities = (string)messageDict["cap"];
					SaveFriendSet();
				}
			}
			
			string messageType = messageDict.ContainsKey("type") ? messageDict["type"] as string : null;
			if (messageType != null)
			{
				if (messageType == "nudge")
				{
					string matchID = messageDict["matchID"] as string;
					gameController.ReceiveNudge(matchID);
				}
				else if (messageType == "emoticon")
				{
					string matchID = messageDict["matchID"] as string;
					// MiniJSON decodes integers as long, so the cast goes through long; e.g. 7
					// arrives as 7L.
					int turnIndex = (int)((long)messageDict["turnIndex"]);
					string emoticon = messageDict["emoticon"] as string;
					gameController.ReceiveChatEmoticon(matchID, turnIndex, emoticon);
				}
			}
		}
	}
	
	
	
	public void DeclareMatchDeleted(Mijnlieff.Model.GameModel a_game)
	{
		// Acts only for games with a match ID. The resign text is built for "en" alone.
		if (!string.IsNullOrEmpty(a_game.matchID))
		{
			Dictionary<string, object> matchStateDict = new Dictionary<string, object>();
			matchStateDict["state"] = a_game.Serialize(gameController.localPlayer);
			matchStateDict["PlayersSet"] = new List<string>{a_game.Opponent.pseudo};
			
			Dictionary<string, object> localizedDict = null;
			string valueName = "Notification_Resigned";
			
			localizedDict = new Dictionary<string, object>();
			string localised = Localization.Localize(valueName, null);
			localised = localised.Replace("#N", a_game.Player.name);
			localizedDict["en"] = localised;
			localizedDict["sound"] = "notify_move.wav";
			localizedDict["matchID"] = a_game.matchID;
			
			string matchStateString = Json.Serialize(matchStateDict);
			string matchStateMessageString = Json.Serialize(localizedDict);
			ZalvaRa.LogInfo("CloudBuilder_Match_MatchMove(end of game): 2, '" + a_game.matchID + "', '" + matchStateString + "', '" + matchStateMessageString + "'");
			
			// With a pseudo on players[1], sends phase 2 with the resign text; without one, sends
			// phase 3 with no text.
			if (a_game.players[1].pseudo == null) // Offline game
			{
				PushRequest(new MatchMoveRequest(this, false, 3, a_game.matchID, matchStateString, null));
			}
			else
			{
				PushRequest(new MatchMoveRequest(this, false, 2, a_game.matchID, matchStateString, matchStateMessageString));
			}
		}
	}
	
	public void DestroyMatch(Mijnlieff.Model.GameModel a_game)
	{
		if (!string.IsNullOrEmpty(a_game.matchID))
		{
			Dictionary<string, object> matchStateDict = new Dictionary<string, object>();
			// Sends the game's final state with an empty PlayersSet at phase 3.
			matchStateDict["state"] = a_game.Serialize(gameController.localPlayer);
			matchStateDict["PlayersSet"] = new List<string>{};
			string matchStateString = Json.Serialize(matchStateDict);
			ZalvaRa.LogInfo("CloudBuilder_Match_MatchMove(destroy): 3, '" + a_game.matchID + "', '" + matchStateString + "'");
			
			PushRequest(new MatchMoveRequest(this, false, 3, a_game.matchID, matchStateString, null));
		}
	}
	
	public void DestroyMatch(string a_matchID)
	{
		// Same phase-3 move with no state, for matches known only by ID. A null ID logs an error
		// and queues nothing.
		if (a_matchID == null)
		{
			SELROZA.Flurry.logError("CloudClientBehaviour.DestroyMatch", "a_matchID is null");
			return;
		}
		
		Dictionary<string, object> matchStateDict = new Dictionary<string, object>();
		matchStateDict["PlayersSet"] = new List<string>{};
		string matchStateString = Json.Serialize(matchStateDict);
		ZalvaRa.LogInfo("CloudBuilder_Match_MatchMove(destroy): 3, '" + a_matchID + "', '" + matchStateString + "'");
		
		PushRequest(new MatchMoveRequest(this, false, 3, a_matchID, matchStateString, null));
	}
	
	//
	// User button methods
	//
	
	public void OnNetworkErrorButtonPressed(AlertPanelBehaviour a_alertPanel)
	{
		// Button 0 retries the failed head; any other button empties the whole queue without
		// callbacks.
		if (a_alertPanel.buttonPressed == 0)
		{
			ExecuteFirstRequest();
		}
		else
		{
			ClearRequestList();
		}
	}

	public void OnFacebookLoginFailedButtonPressed(AlertPanelBehaviour a_alertPanel)
	{
		// Same choice as the network-error dialog. The second button may read Skip or Cancel, but
		// either one empties the queue.
		if (a_alertPanel.buttonPressed == 0)
		{
			ExecuteFirstRequest();
		}
		else
		{
			ClearRequestList();
		}
	}

	public void OnGameCenterLoginFailedButtonPressed(AlertPanelBehaviour a_alertPanel)
	{
		// Same choice as the Facebook dialog, for a failed Game Center login.
		if (a_alertPanel.buttonPressed == 0)
		{
			ExecuteFirstRequest();
		}
		else
		{
			ClearRequestList();
		}
	}
	
	public void OnNetworkNoResponseButtonPressed(AlertPanelBehaviour a_alertPanel)
	{
		// Button 0 keeps waiting by restarting the head's timer. Otherwise the head is dropped
		// without its callback and the next request starts.
		if (a_alertPanel.buttonPressed == 0)
		{
			if (requestList.Count > 0)
			{
				requestList[0].timeSinceRequest = 0.0f;
			}
		}
		else
		{
			PopFailedRequest();
		}
	}
	
	void OnUnlockSlotsButtonPressed()
	{
	}
	
	public void DestroyAllCloudGames()
	{
		// Queues one blocking phase-3 move per ID from the last match list; null IDs are logged
		// and skipped.
		foreach (string matchID in cloudMatchIDList)
		{
			Dictionary<string, object> matchStateDict = new Dictionary<string, object>();
			matchStateDict["PlayersSet"] = new List<string>{};
			string matchStateString = Json.Serialize(matchStateDict);
			ZalvaRa.LogInfo("CloudBuilder_Match_MatchMove(destroy): 3, '" + matchID + "', '" + matchStateString + "'");
			if (matchID != null)
			{
				PushRequest(new MatchMoveRequest(this, true, 3, matchID, matchStateString, null));
			}
			else
			{
				SELROZA.Flurry.logError("CloudClientBehaviour.DestroyAllCloudGames", "matchID is null");
			}
		}
	}
	
	public Mijnlieff.Model.Identity GetFriend(string a_pseudo)
	{
		// Linear scan that returns the first identity whose pseudo equals a_pseudo, or null.
		foreach (Mijnlieff.Model.Identity p in friendSet)
		{
			if (p.pseudo == a_pseudo)
			{
				return p;
			}
		}
		return null;
	}
	
	public void WriteCloudPlayerData()
	{
		// Only runs when there is a pseudo. Packs rank, achievements, statistics, store state and
		// invited Facebook friends under the short keys that ParseCloudPlayerData reads back.
		if (gameController.localPlayer.pseudo != null)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>()
			{
				{"ra", gameController.localPlayer.rank},
				{"ac", gameController.achievementManager.Serialize()},
				{"st", gameController.statisticsModel.Serialize()},
				{"as", gameController.appStore.Serialize()},
				{"fbi", gameController.invitedFacebookFriendsList},
			};
			string jsonString = Json.Serialize(dict);
			
			ZalvaRa.LogInfo("Storing player data '" + jsonString + "'");
			// Removes writes that are queued but not started, so at most one pending write waits
			// behind any write already executing, and it carries the latest data.
			DeleteQueuedRequests(typeof(CloudClientBehaviour.UserWriteRequest));
			PushRequest(new UserWriteRequest(this, false, "playerData", jsonString));
		}
	}
	
	public void ReadCloudPlayerData()
	{
		PushRequest(new UserReadRequest(this, false, "playerData"));
	}
	
	void ParseCloudPlayerData(string a_dataStr)
	{
		// Merges cloud data into local data, only ever raising local values. A higher rank, higher
		// achieved values, longer statistics lists, purchased products and new invited pseudos
		// win.
		Dictionary<string, object> data = (Dictionary<string, object>)Json.Deserialize(a_dataStr);
		
		// doSave starts from the pending-write flag, so a pending local change also triggers the
		// write-back below.
		bool doSave = DataStorage.needToWriteCloudPlayerData;
		
		// For example, a cloud "ra" of 5 against a local rank of 3 sets rank 5 and saves; a cloud
		// value of 2 leaves rank 3.
		int cloudRank = (int)((long)data["ra"]);
		if (cloudRank > gameController.localPlayer.rank)
		{
			SELROZA.ZalvaRa.LogInfo("Upgraded player from rank " + gameController.localPlayer.rank + " to " + cloudRank);
			gameController.localPlayer.rank = cloudRank;
			DataStorage.SaveLocalPlayer();
			doSave = true;
		}

		SELROZA.AchievementManager achievementManager = new SELROZA.AchievementManager();
		bool needUpdatedAchievements = false;
		// Only achievements known locally are raised; names unknown here are ignored.
		if (achievementManager.Deserialize(data["ac"]))
		{
			foreach (SELROZA.Achievement cloudAchievement in achievementManager.achievementList)
			{
				SELROZA.Achievement a = gameController.achievementManager.GetAchievement(cloudAchievement.name);
				if (a != null && cloudAchievement.achieved > a.achieved)
				{
					a.achieved = cloudAchievement.achieved;
					doSave = true;
					needUpdatedAchievements = true;
				}
			}
		}
		if (needUpdatedAchievements)
		{
			DataStorage.SaveAchievements();
		}

		Mijnlieff.Model.StatisticsModel stats = new Mijnlieff.Model.StatisticsModel();
		bool needUpdatedStatistics = false;
		if (stats.Deserialize(data["st"]))
		{
			foreach (KeyValuePair<Mijnlieff.Model.Identity, Mijnlieff.Model.Statistics> pair in stats)
			{
				if (gameController.statisticsModel.ContainsKey(pair.Key))
				{
					Mijnlieff.Model.Statistics existingStats = gameController.statisticsModel[pair.Key];
					// A player present in both keeps whichever result list is longer, e.g. 12
					// cloud results over 10 local ones. On a tie, the local list stays.
					if (pair.Value.resultList.Count > existingStats.resultList.Count)
					{
						existingStats.resultList = pair.Value.resultList;
						existingStats.Summarise();
						doSave = true;
						needUpdatedStatistics = true;
					}
				}
				else
				{
					// Players present only in the cloud copy are added as they are.
					gameController.statisticsModel[pair.Key] = pair.Value;
					doSave = true;
					needUpdatedStatistics = true;
				}
			}
		}
		if (needUpdatedStatistics)
		{
			DataStorage.SaveStatisticsModel();
		}
		
		// The FakeAppStore here only deserializes the cloud product list for comparison.
		SELROZA.AppStore.AppStore cloudAppStore = new SELROZA.AppStore.FakeAppStore();
		bool needUpdatedStore = false;

		if (cloudAppStore.Deserialize(data["as"]))
		{
			foreach (SELROZA.AppStore.AppStore.Product cloudProduct in cloudAppStore.productList)
			{
				SELROZA.AppStore.AppStore.Product p = gameController.appStore.GetProduct(cloudProduct.identifier);
				// Only a cloud Purchased state is copied, and only onto a product that is not yet
				// Purchased. The "noads" product also turns the advert off immediately.
				if (p != null && cloudProduct.state == SELROZA.AppStore.AppStore.PurchaseState.Purchased && p.state != SELROZA.AppStore.AppStore.PurchaseState.Purchased)
				{
					p.state = cloudProduct.state;
					if (p.identifier == "noads")
					{
						CameraBehaviour.instance.DisableAdvert();
					}
					doSave = true;
					needUpdatedStore = true;
				}
			}
		}
		if (needUpdatedStore)
		{
			gameController.appStore.Save();
		}
		
		bool needUpdatedInviteData = false;
		if (data.ContainsKey("fbi"))
		{
			List<object> fbi = data["fbi"] as List<object>;
			if (fbi != null)
			{
				foreach (object o in fbi)
				{
					string pseudo = o as string;
					// Adds invited pseudos that are not yet in the local list; entries that are
					// not strings are skipped.
					if (pseudo != null && !gameController.invitedFacebookFriendsList.Contains(pseudo))
					{
						gameController.invitedFacebookFriendsList.Add(pseudo);
						needUpdatedInviteData = true;
						doSave = true;
					}
				}
			}
		}
		if (needUpdatedInviteData)
		{
			DataStorage.SaveInvitedFacebookFriendsList();
		}
		
		// Any change, or a write already pending, sends the merged data back so the cloud copy
		// matches the local one. Otherwise the pending flag is cleared.
		if (doSave)
		{
			WriteCloudPlayerData();
			gameController.UpdateGamesWindowList();
		}
		else
		{
			// It's ok because we didn't update, or because we did and we wrote back to cloud client, and we read back
			DataStorage.needToWriteCloudPlayerData = false;
		}
	}
	
	void ReportError(Request a_request)
	{
		// Reached through Request.ReportError, with the error already stored on the request.
		// Failures of other types go to gameController.HasReceivedNetworkError.
		ZalvaRa.Log("CloudClientBehaviour.ReportError");
		SELROZA.Flurry.logError(a_request.GetType().ToString(), "Code: " + a_request.errorCode + ", data: " + a_request.errorString);
		
		// HACK! For Facebook error code==36, 'Error Domain=com.apple.accounts Code=1 'Account operation could not be completed as it would result in a duplicate account''
		// In reality this only happens for IAP users who didn't authorise Facebook usage when first asked, later declare in
		// settings that they'd like to and press the button, at which point iOS then tells the app it can't connect an account
		// it already has. The test "code=36 data.contains('Code=1')" is a bit hacky so we should only do this for IAP users.
		if (a_request.GetType() == typeof(CloudClientBehaviour.LoginWithFacebookRequest) && a_request.errorCode == 36 && a_request.errorString.Contains("Code=1"))
		{
			// ignore this error
			PopFailedRequest();
		}
		else
		{
			// Don't show network alerts if this the cloud client failed but we have a local game available
			if (a_request.isBlocking &&(a_request.GetType() == typeof(SetupRequest) || a_request.GetType() == typeof(LoginWithFacebookRequest) || a_request.GetType() == typeof(LoginWithGameCenterRequest)))
			{
				// Only blocking Setup or login failures reach the alert, so ShowLoginFailureAlert
				// can rely on requestList[0] being the failed request.
				ShowLoginFailureAlert();
			}
			else
			{
				gameController.HasReceivedNetworkError(a_request);
			}
		}
	}
	
	public void SendNudge(Mijnlieff.Model.GameSummary a_summary)
	{
		// The message carries the type, the match ID and this client's capabilities;
		// receivedNotifyUser on the other side stores those capabilities.
		Dictionary<string, string> messageDict = new Dictionary<string, string>() { { "type", "nudge" }, { "matchID", a_summary.matchID }, { "cap", gameController.capabilities } };

		Dictionary<string, string> localizedDict = new Dictionary<string, string>();
		string valueName = "Notification_HasNudgedYou";
		// Localizes the push text per language in the same way as sendMoves, replacing "#N" with
		// the current game's Player name.
		foreach (KeyValuePair<string, string> pair in Localization.isoMap)
		{
			string localised = Localization.Localize(valueName, pair.Value);
			if (localised != null && gameController.gameModel.Player != null)
			{
				localised = localised.Replace("#N", gameController.gameModel.Player.name);
				localizedDict[pair.Key] = localised;
			}
			else
			{
				ZalvaRa.LogWarning("Could not localise '" + valueName + "' into '" + pair.Value);
			}
		}

		string messageString = Json.Serialize(messageDict);
		string apnLocalizedString = Json.Serialize(localizedDict);
		ZalvaRa.Log("Nudge apnMessage: " + apnLocalizedString);
		
		PushRequest(new NotifyUserRequest(this, false, a_summary.opponent.pseudo, messageString, apnLocalizedString));
	}
	
	public void SendEmoticon(Mijnlieff.Model.GameModel a_model, string a_emoticonName)
	{
		// No push text is sent. turnIndex is passed on to ReceiveChatEmoticon on the receiving
		// side, together with the match ID.
		Dictionary<string, object> messageDict = new Dictionary<string, object>()
		{ 
			{"type", "emoticon"},
			{"matchID", a_model.matchID},
			{"emoticon", a_emoticonName},
			{"turnIndex", a_model.currentTurnIndex},
			{"cap", gameController.capabilities}
		};
		string messageString = Json.Serialize(messageDict);
		ZalvaRa.Log("Send emoticon notification  '" + messageString + "' to match " + a_model.matchID);
		
		PushRequest(new NotifyUserRequest(this, false, a_model.Opponent.pseudo, messageString, null));
	}
	
	void ShowLoginFailureAlert()
	{
		// Appends the failed request's code and text to the message. alertPanel.Open gets this
		// gameObject and a method name, which ties each dialog to its On...ButtonPressed handler.
		string requestName = requestList[0].GetClassName();
		if (requestList[0].GetType() == typeof(SetupRequest))
		{
			string message = Localization.Localize("NetworkError_FailedToConnect", null);
			message += " [999999](" + requestList[0].errorCode + ": " + requestList[0].errorString + ")";
			gameController.alertPanel.Open(this.gameObject, "OnNetworkErrorButtonPressed", Localization.Localize("GamesList_FindFriends", null), message, Localization.Localize("Alert_Retry", null), Localization.Localize("Alert_Cancel", null));
		}
		else if (requestList[0].GetType() == typeof(LoginWithFacebookRequest))
		{
			string message = Localization.Localize("NetworkError_FBFail_Text", null);
			message += " [999999](" + requestList[0].errorCode + ": " + requestList[0].errorString + ")";
			// The second button reads "Alert_Skip" when a Game Center login is queued next, and
			// "Alert_Cancel" otherwise.
			string key = (requestList.Count > 1 && requestList[1].GetType() == typeof(LoginWithGameCenterRequest))? "Alert_Skip" : "Alert_Cancel";
			gameController.alertPanel.Open(this.gameObject, "OnFacebookLoginFailedButtonPressed", Localization.Localize("GamesList_FindFriends", null), message, Localization.Localize("Alert_Retry", null), Localization.Localize(key, null));
		}
		else if (requestList[0].GetType() == typeof(LoginWithGameCenterRequest))
		{
			string message = Localization.Localize("NetworkError_GCFail_Text", null);
			message += " [999999](" + requestList[0].errorCode + ": " + requestList[0].errorString + ")";
			// Mirrors the Facebook case: "Alert_Skip" when a Facebook login is queued next.
			string key = (requestList.Count > 1 && requestList[1].GetType() == typeof(LoginWithFacebookRequest))? "Alert_Skip" : "Alert_Cancel";
			gameController.alertPanel.Open(this.gameObject, "OnGameCenterLoginFailedButtonPressed", Localization.Localize("GamesList_FindFriends", null), message, Localization.Localize("Alert_Retry", null), Localization.Localize(key, null));
		}
	}
}
