using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cloud builder client.
/// </summary>
public abstract class CloudBuilder : MonoBehaviour {
	
	/// <summary>
	/// Every concrete client must supply this. Start calls it once, right after the native library
	/// is initialized.
	/// </summary>
	public abstract void Connect();

	#region DLL
	#region common
	/// <summary>
	/// Initialize the CloudBuilder library
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Initialize();

	/// <summary>
	/// Setup CloudBuilder with sandbox infos
	/// </summary>
	/// <param name='aJSONConfig'>
	/// A string representing JSON dictionnary { 'sb_name' : string, 'sb_host' : string, 'sb_key' : string, 'save_path', string }
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Setup (string aJSONConfig);

	/// <summary>
	/// Dispose CloudBuilder.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Dispose();
	#endregion
	
	#region authentification
	/// <summary>
	/// Register on user
	/// </summary>
	/// <param name='aEmail'>
	/// A valide email.
	/// </param>
	/// <param name='aPassword'>
	/// A password.
	/// </param>
	/// <param name='aPseudo'>
	/// An unique public name player.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_RegisterAndLogin (string aEmail, string aPassword, string aPseudo);

	/// <summary>
	/// Login with the platform
	/// </summary>
	/// <param name='aUsername'>
	/// A username that was registered in CloudBuilder
	/// </param>
	/// <param name='aPassword'>
	/// Password associated to the username.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Login (string aUsername, string aPassword);
	
	/// <summary>
	/// Handles the URL.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_HandleURL (string url, string sourceApplication);

	/// <summary>
	/// Logins with facebook.
	/// </summary>
	/// <returns>
	/// The with facebook.
	/// </returns>
	/// <param name='optionalPassword'>
	/// Optional password (useful for iOS users to use Hybrid connection scenario).
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_LoginWithFacebook (string optionalPassword);

	/// <summary>
	/// Logins the with google plus.
	/// </summary>
	/// <returns>
	/// The with google plus.
	/// </returns>
	/// <param name='optionalPassword'>
	/// Optional password (useful for iOS users to use Hybrid connection scenario).
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_LoginWithGooglePlus (string optionalPassword);

	/// <summary>
	/// Logins with game center.
	/// </summary>
	/// <returns>
	/// The with game center.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_LoginWithGameCenter ();

	/// <summary>
	/// Logout CloudBuilder
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Logout();
	#endregion
	
	#region batch
	/// <summary>
	/// Batch the specified aJson.
	/// </summary>
	/// <param name='aJson'>
	/// JSON list of objects => [{ 'Domain' : string, Type' : string, 'Action' : string, 'data' : array}]
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Batch (string aJson);
	#endregion

	#region notification
	/// <summary>
	/// All four arguments are passed as strings. The reply for this request comes back through
	/// didNotifyUser, while receivedNotifyUser is the handler for incoming notifications.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_NotifyUser(string aUserID, string datastring, string reference, string osmessage);
	#endregion
	
	#region notification apns

	/// <summary>
	/// Register player devices.
	/// This method register to CloudBuilder Cloud the user device.
	/// Once registered your player can receive push notification.
	/// </summary>
	/// <param name='aDeviceName'>
	/// The device name should be unique by user.
	/// </param>
	/// <param name='aDeviceToken'>
	/// APNS Device token
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_RegisterDevice(string aDeviceName, string aDeviceToken);

	/// <summary>
	/// Handles the remote notification.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_HandleRemoteNotification();
	#endregion

	#region application
	/// <summary>
	/// Suspend CloudBuilder [call it in Suspend method of the App Delegate]
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Suspend();
	
	/// <summary>
	/// Resume CloudBuilder [call it in Resume method of the App Delegate]
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Resume();
	
	/// <summary>
	/// Terminate CloudBuilder [call it in Terminate method of the App Delegate]
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Terminate();
	#endregion

	#region callbacks
	/// <summary>
	/// Takes nothing and returns nothing. Each call lets the native side deliver its queued replies
	/// through the handler methods below.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern void CloudBuilder_PopCallback ();
	#endregion

	#region user
	/// <summary>
	/// Publish a message on the user facebook wall.
	/// </summary>
	/// <returns>
	/// A error code .
	/// </returns>
	/// <param name='aMessage'>
	/// A message.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_PublishOnMyFacebookWall (string aMessage);

	/// <summary>
	/// Change cloud builder account password.
	/// </summary>
	/// <returns>
	/// A Error Code.
	/// </returns>
	/// <param name='aOldPassword'>
	/// Old password used to check that is the user itself that is bewing performing to request.
	/// </param>
	/// <param name='aNewPassword'>
	/// New password.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_ChangePassword (string aOldPassword, string aNewPassword);
	
	/// <summary>
	/// Mails the password.
	/// </summary>
	/// <returns>
	/// The password.
	/// </returns>
	/// <param name='aUserEmail'>
	/// User email.
	/// </param>
	/// <param name='aTitle'>
	/// Title.
	/// </param>
	/// <param name='aBody'>
	/// Body.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_MailPassword (string aUserEmail, string aTitle, string aBody);
	
	/// <summary>
	/// LinkAccountWithFacebook.
	/// </summary>
	/// <returns>
	/// A status code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_LinkAccountWithFacebook ();

	/// <summary>
	/// LinkAccountWithGooglePlus.
	/// </summary>
	/// <returns>
	/// A status code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_LinkAccountWithGooglePlus ();

	/// <summary>
	/// LinkAccountWithGameCenter.
	/// </summary>
	/// <returns>
	/// A status code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_LinkAccountWithGameCenter ();

	/// <summary>
	/// SetUserProfile.
	/// </summary>
	/// <returns>
	/// A status code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_SetUserProfile (string datastring);

	/// <summary>
	/// GetUserProfile.
	/// </summary>
	/// <returns>
	/// A status code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_GetUserProfile ();

	/// <summary>
	/// Return the value associated to the Key.
	/// </summary>
	/// <returns>
	/// A error code and a json string of the form { 'Key' : 'XXX', 'Value' : 'YYY' } .
	/// </returns>
	/// <param name='aKey'>
	/// A key.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_Read (string aKey);
	
	/// <summary>
	/// Write the value associated to the Key.
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	/// <param name='aKey'>
	/// A key.
	/// </param>
	/// <param name='aValue'>
	/// A value.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_Write (string aKey, string aValue);

	/// <summary>
	/// Set the value associated to the Key.
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	/// <param name='aCanBeFound'>
	/// A integer to indicate if user profile can be found (1) or not (2).
	/// </param>
	/// <param name='aProperties'>
	/// JSON dictionnary object of properties (Dictionnary<string, object>).
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_SetProperties (string aCanBeFound, string aProperties);

	/// <summary>
	/// Get the values associated to the Key.
	/// </summary>
	/// <returns>
	/// A error code .
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_GetProperties ();

	/// <summary>
	/// Set avatar source associated to user
	/// </summary>
	/// <param name='aSource'>
	/// info about avatar source => ['original', 'gravatar', 'facebook', 'googleplus']
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_SetAvatarSource (string aSource);

	/// <summary>
	/// Check a user.
	/// </summary>
	/// <param name='aIdent'>
	/// A user identifier.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_User_CheckUser (string aIdent);
	#endregion
	
	#region game	
	/// <summary>
	/// Return the value associated to the Key.
	/// </summary>
	/// <returns>
	/// A error code and a json string of the form { 'Key' : 'XXX', 'Value' : 'YYY' } .
	/// </returns>
	/// <param name='aKey'>
	/// A key.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Game_Read (string aKey);
	
	/// <summary>
	/// Write the value associated to the Key.
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	/// <param name='aKey'>
	/// A key.
	/// </param>
	/// <param name='aValue'>
	/// A value.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Game_Write (string aKey, string aValue);
	
	/// <summary>
	/// Creates a new high score
	/// </summary>
	/// <param name='aHighScore'>
	/// Stringified json array for Hig score 
	/// </param>
	/// <param name='aMode'>
	/// Game Mode
	/// </param>
	/// <param name='aScoreType'>
	/// Score Type
	/// </param>
	/// <param name='infoScore'>
	/// Info score xml string to parse. *Optional*
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Game_Score (
													  string aHighScore,
													  string aMode,
													  string aScoreType,
													  string infoScore);

	/// <summary>
	/// The score goes across as a string, not a number, together with the mode and score type. The
	/// result comes back through didGetRank.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Game_GetRank (string aScore, string aMode, string aScoreType);
	
	/// <summary>
	/// The result comes back through didBestHighScore for the given mode and score type.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Game_BestHighScore (string aMode, string aScoreType);
	
	/// <summary>
	/// This is the array form of GetRank, with the modes and scores packed into one string. The
	/// result comes back through didGetRankArray.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Game_GetRankArray (string aModeScoreArray, string aScoreType);
	
	/// <summary>
	/// This is the array form of BestHighScore, with several modes in one string. The result comes
	/// back through didBestHighScoreArray.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Game_BestHighScoreArray (string aModeArray, string aScoreType);
	#endregion
	
	#region tribe
	/// <summary>
	/// List users whose user.publicname contains aContainsString .
	/// </summary>
	/// <returns>
	/// A list of users as json dictionaries.
	/// </returns>
	/// <param name='aContainsString'>
	/// A string.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_ListUsers (string aContainsString);


	/// <summary>
	/// List friends of player.
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_ListFriends ();

	/// <summary>
	/// List friends of player (synchronize blacklist).
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_BlacklistFriends ();

	/// <summary>
	/// Change relationship status with a friend.
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	/// <param name='aFriendPseudo'>
	/// A String representing a Friend pseudo.
	/// </param>
	/// <param name='aNewState'>
	/// A integer (1 to be friend, 2 to be blocked).
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_ChangeRelationshipStatus (string aFriendPseudo, string aNewState);

	/// <summary>
	/// Fetch Facebook friends
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_ListFacebookFriends ();

	/// <summary>
	/// Fetch google plus friends
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_ListGooglePlusFriends ();

	/// <summary>
	/// Fetch Game Center friends
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_ListGameCenterFriends ();

	/// <summary>
	/// Invite a friend by mail
	/// </summary>
	/// <param name='aEmail'>
	/// A Email.
	/// </param>
	/// <param name='aSubject'>
	/// A Subject.
	/// </param>
	/// <param name='aBody'>
	/// A Body.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_InviteFriendByMail (string aEmail, string aSubject, string aBody);

	/// <summary>
	/// Invite a friend by Facebook ID.
	/// </summary>
	/// <param name='aFBFriendID'>
	/// Facebook id for facebook friend, or username for google friend.
	/// </param>
	/// <param name='aJson'>
	/// JSON dictionary containing your apn notification neeeded to alert your friend about this invitation from facebook
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_InviteFriendByFBID (string aFBFriendID, string aJson);

	/// <summary>
	/// Invite a friend by Google IDenfitication.
	/// </summary>
	/// <param name='aGooglePlusFriendID'>
	/// Google Id from @param friend struct.
	/// </param>
	/// <param name='aJson'>
	/// JSON dictionary containing your apn notification neeeded to alert your friend about this invitation from google plus
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_InviteFriendByGooglePlusID (string aGooglePlusFriendID, string aJson);

	/// <summary>
	/// Friends the best high score.
	/// </summary>
	/// <returns>
	/// The best high score.
	/// </returns>
	/// <param name='aMode'>
	/// A mode.
	/// </param>
	/// <param name='aScoreType'>
	/// A score type.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_FriendsBestHighScore (string aMode, string aScoreType);

	/// <summary>
	/// Friends the best high score.
	/// </summary>
	/// <returns>
	/// The best high score array.
	/// </returns>
	/// <param name='aArrayMode'>
	/// A mode array.
	/// </param>
	/// <param name='aScoreType'>
	/// A Score type.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_FriendsBestHighScoreArray (string aArrayMode, string aScoreType);

	/// <summary>
	/// List opponents using a filter.
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	/// <param name='aFilter'>
	/// An All filter (all / none / friend_only / facebook_friend_only / facebook_friend_and_friend / google_friend_only / google_friend_and_friend).
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Tribe_FindOpponents (string aFilter);
	#endregion
	
	#region match

	/// <summary>
	/// Get an existing match data
	/// </summary>
	/// <returns>
	/// A error code.
	/// </returns>
	/// <param name='aMatchID'>
	/// A Match ID.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_GetMatchData (string aMatchID);

	/// <summary>
	/// List the matches of the current player
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_ListMatch (int aIncludeAllData);

	/// <summary>
	/// List the pending matches of the current player (includes only the pending matches)
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_ListPendingMatch ();

	/// <summary>
	/// Create a new match
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_CreateMatch (string aName, string aJSONMatchData, string aJSONMacthOptions);

	/// <summary>
	/// Invite others players to a match
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_InviteFriends (string aMatchID, string aJSONArrayFriends, int aAutoAccept, string aJSONApnMessage);

	/// <summary>
	/// Find a match with some properties
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_FindMatch (string aJSONMatchPropertiesList);

	/// <summary>
	/// Join a match
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_JoinMatch (string aMatchID, bool aAccept, string aJSONApnMessage);

	/// <summary>
	/// Match move
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_MatchMove (int aPhase, string aMatchID, string aJSONMatchState, string aJSONApnMessage);

	/// <summary>
	/// Write a value to a player match properties
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_Write (string aMatchID, string aKey, string aValue);

	/// <summary>
	/// Read a value to a player match properties
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_Match_Read (string aMatchID, string aKey);
	#endregion
	
	#region Google Service
	/// <summary>
	/// Check if the user is logged with GPG
	/// </summary>
	/// <returns>
	/// 0 if connected.
	/// -1 if not.
	/// </returns>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_IsConnected ();

	/// <summary>
	/// Fire the default view to access all leaderboards stored in GPG.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_ShowAllLeaderboards ();

	/// <summary>
	/// Show only one leaderboard from GPG.
	/// </summary>
	/// <param name='aLeaderboardID'>
	/// A list of leaderboard id
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_ShowLeaderboard (string aLeaderboardID);
	
	/// <summary>
	/// Submit a score to GPG.
	/// </summary>
	/// <param name='aLeaderboardID'>
	/// A list of leaderboard id
	/// </param>
	/// <param name='aScore'>
	/// Score a long corresponding to score value
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_SubmitScore (string aLeaderboardID, string aScore);

	/// <summary>
	/// Async - Load Metadata of leaderboard.
	/// </summary>
	/// <param name='aLeaderboardID'>
	/// A leaderboard ID.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_LoadLeaderboardMetadata (string aLeaderboardID);
	
	/// <summary>
	/// Async - Load Metadatas of leaderboards.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_LoadLeaderboardsMetadata ();

	/// <summary>
	/// Async - Load score for the current player.
	/// </summary>
	/// <param name='aLeaderboardID'>
	/// A list of Leaderboard ID.
	/// </param>
	/// <param name='aSpan'>
	/// SpanAllTime = 0, SpanWeekly, and SpanDaily.
	/// </param>
	/// <param name='aLeaderboardCollection'>
	/// LeadboardCollectionTopScores = 0,
	/// LeadboardCollectionPlayerCentered,
	/// </param>
	/// <param name='maxResults'>
	/// Max results.
	/// </param>
	/// <param name='aForceReload'>
	/// A Force reload.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_LoadPlayerCenteredScores (string aLeaderboardID, int aSpan, int aLeaderboardCollection, int maxResults, int aForceReload);

	/// <summary>
	/// Async - Load top scores.
	/// </summary>
	/// <param name='aLeaderboardID'>
	/// A list of Leaderboard ID.
	/// </param>
	/// <param name='aSpan'>
	/// SpanAllTime = 0,
	/// SpanWeekly,
	/// SpanDaily,
	/// </param>
	/// <param name='aLeaderboardCollection'>
	/// LeadboardCollectionTopScores = 0,
	/// LeadboardCollectionPlayerCentered,
	/// </param>
	/// <param name='maxResults'>
	/// Max results.
	/// </param>
	/// <param name='aForceReload'>
	/// A Force reload.
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_LoadTopScores (string aLeaderboardID, int aSpan, int aLeaderboardCollection, int maxResults, int aForceReload);

	/// <summary>
	/// Show achievements.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_ShowAchievements ();

	/// <summary>
	/// Increment an achivement.
	/// </summary>
	/// <param name='aAchievementID'>
	/// A Achievement ID
	/// </param>
	/// <param name='aNumSteps'>
	/// Number of steps
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_IncrementAchievement (string aAchievementID, int aNumSteps);

	/// <summary>
	/// Async - Load achievements.
	/// </summary>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_LoadAchievements ();

	/// <summary>
	/// Reveal a hidden achievement
	/// </summary>
	/// <param name='aAchievementID'>
	/// A Achievement ID
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_RevealAchievement (string aAchievementID);

	/// <summary>
	/// Unlock an achivement.
	/// </summary>
	/// <param name='aAchievementID'>
	/// A Achievement ID
	/// </param>
	[DllImport ("CloudBuilder")]
	public static extern int CloudBuilder_GooglePlay_UnlockAchievement (string aAchievementID);
	#endregion
	
	/// <summary>
	/// Initialization order matters here. The native library is initialized before Connect, so any
	/// native call Connect makes finds the library ready.
	/// </summary>
	public virtual void Start()
	{
		/*
		 * Called when the Component is created
		 */
		Debug.Log("Initializing CloudBuilder");
		// The return code is ignored, so Connect runs even if initialization fails.
		CloudBuilder_Initialize();
		// Connect is the subclass hook for setup and sign-in, and it runs once per component
		// start.
		Connect();
		// Keeps this client alive across scene changes so Update keeps pumping callbacks.
		DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// Runs every frame. Replies from the native library are handed to the did.../received...
	/// handlers only when this polls them, so they arrive on Unity's main thread.
	/// </summary>
	public virtual void Update()
	{
		// If a subclass overrides Update without calling base.Update, nothing calls this, and no
		// handler in this class ever runs.
		CloudBuilder_PopCallback();
	}
	
	/// <summary>
	/// The lowercase name means Unity does not call this by itself the way it calls
	/// OnApplicationPause. Per its own comment, another class must forward the pause state to it.
	/// </summary>
	public virtual void onApplicationPause(bool aPaused)
	{
		/*
		 * Called from appController class in OnApplicationPause method
		 */
		if (aPaused) {
			// true suspends the native client and false resumes it. Each pause change maps to
			// exactly one of the two calls.
			CloudBuilder_Suspend();
		}
		else {
			CloudBuilder_Resume();
		}
	}
	
	/// <summary>
	/// Every handler below is virtual and empty, so a reply that a subclass does not override is
	/// dropped without notice. The payload is a JSON string.
	/// </summary>
	public virtual void didSetup(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didSetup messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_RegisterAndLogin.
	/// </summary>
	public virtual void didRegisterAndLogin(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didRegisterAndLogin messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Login.
	/// </summary>
	public virtual void didLogin(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLogin messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_LoginWithGooglePlus.
	/// </summary>
	public virtual void didLoginWithGooglePlus(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLoginWithGooglePlus messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_User_LinkAccountWithGooglePlus.
	/// </summary>
	public virtual void didLinkAccountWithGooglePlus(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLinkAccountWithGooglePlus messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_LoginWithFacebook.
	/// </summary>
	public virtual void didLoginWithFacebook(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLoginWithFacebook messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_LoginWithGameCenter.
	/// </summary>
	public virtual void didLoginWithGameCenter(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLoginWithGameCenter messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_User_LinkAccountWithFacebook.
	/// </summary>
	public virtual void didLinkAccountWithFacebook(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLinkAccountWithFacebook messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_User_LinkAccountWithGameCenter.
	/// </summary>
	public virtual void didLinkAccountWithGameCenter(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLinkAccountWithGameCenter messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_Logout.
	/// </summary>
	public virtual void didLogout(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLogout messages
		 */	
	}
	
	/// <summary>
	/// This handles notifications arriving for the player, not the reply to this client's own
	/// NotifyUser call, which goes to didNotifyUser.
	/// </summary>
	public virtual void receivedNotifyUser(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.receivedNotifyUser messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Batch, one payload for the whole list of requests.
	/// </summary>
	public virtual void didBatch(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didBatch messages
		 */	
	}
	
	public virtual void didNotifyUser(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didNotifyUser messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_RegisterDevice.
	/// </summary>
	public virtual void didRegisterDevice(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didRegisterDevice messages
		 */	
	}
	
	/// <summary>
	/// This is an unsolicited message with no matching request method in this class.
	/// </summary>
	public virtual void receivedMaintenanceNotification(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.receivedMaintenanceNotification messages
		 */	
	}
	
	/// <summary>
	/// This pairs with didEndLookingForNotification and has no matching request method in this
	/// class.
	/// </summary>
	public virtual void didBeginLookingForNotification(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didBeginLookingForNotification messages
		 */	
	}
	
	public virtual void didEndLookingForNotification(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didEndLookingForNotification messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_User_SetUserProfile.
	/// </summary>
	public virtual void didSetUserProfile(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didSetUserProfile messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_User_GetUserProfile.
	/// </summary>
	public virtual void didGetUserProfile(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didGetUserProfile messages
		 */	
	}
	
	public virtual void didPublishOnMyFacebookWall(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didPublishOnMyFacebookWall messages
		 */	
	}
	
	public virtual void didChangePassword(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didChangePassword messages
		 */	
	}
	
	public virtual void didMailPassword(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didMailPassword messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_User_Read. The per-user key store is kept separate from
	/// the game store handled by didGameRead.
	/// </summary>
	public virtual void didUserRead(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didUserRead messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_User_Write.
	/// </summary>
	public virtual void didUserWrite(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didUserWrite messages
		 */	
	}
	
	public virtual void didSetProperties(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didSetProperties messages
		 */	
	}

	public virtual void didSetAvatarSource(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didSetAvatarSource messages
		 */	
	}

	public virtual void didGetProperties(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didGetProperties messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_User_CheckUser.
	/// </summary>
	public virtual void didCheckUser(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didCheckUser messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Game_Read, from the game-wide key store.
	/// </summary>
	public virtual void didGameRead(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didGameRead messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Game_Write.
	/// </summary>
	public virtual void didGameWrite(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didGameWrite messages
		 */	
	}
	
	public virtual void didGetRank(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didGetRank messages
		 */	
	}
	
	public virtual void didBestHighScore(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didBestHighScore messages
		 */	
	}
	
	public virtual void didGetRankArray(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didGetRankArray messages
		 */	
	}
	
	public virtual void didBestHighScoreArray(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didBestHighScoreArray messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Game_Score.
	/// </summary>
	public virtual void didScore(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didScore messages
		 */	
	}
	
	public virtual void didListFriends(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didListFriends messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Tribe_BlacklistFriends, which is kept separate from
	/// didListFriends.
	/// </summary>
	public virtual void didBlacklistFriends(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didBlacklistFriends messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Tribe_ListUsers.
	/// </summary>
	public virtual void didListUsers(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didListUsers messages
		 */	
	}
	
	/// <summary>
	/// This is the reply to this client's own status change. Changes made by others arrive in
	/// relationshipHasChanged.
	/// </summary>
	public virtual void didChangeRelationshipStatus(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didChangeRelationshipStatus messages
		 */	
	}

	public virtual void didListFacebookFriends(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didListFacebookFriends messages
		 */	
	}

	public virtual void didListGooglePlusFriends(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didListGooglePlusFriends messages
		 */	
	}

	public virtual void didListGameCenterFriends(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didListGameCenterFriends messages
		 */	
	}

	public virtual void didInviteFriendByMail(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didInviteFriendByMail messages
		 */	
	}
	
	public virtual void didInviteFriendByFBID(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didInviteFriendByFBID messages
		 */	
	}

	public virtual void didInviteFriendByGooglePlusID(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didInviteFriendByGooglePlusID messages
		 */	
	}

	public virtual void didFriendsBestHighScore(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didFriendsBestHighScore messages
		 */	
	}
	
	public virtual void didFriendsBestHighScoreArray(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didFriendsBestHighScoreArray messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Tribe_FindOpponents.
	/// </summary>
	public virtual void didFindOpponents(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didFindOpponents messages
		 */	
	}
	
	/// <summary>
	/// This is an unsolicited message with no matching request method in this class.
	/// </summary>
	public virtual void relationshipHasChanged(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.relationshipHasChanged messages
		 */	
	}
	
	/// <summary>
	/// The match handlers name their parameter dataString, but the contract is the same JSON string
	/// as in the other handlers.
	/// </summary>
	public virtual void didGetMatchData(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didGetMatchData messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Match_ListMatch, for both values of its include-all-data
	/// flag.
	/// </summary>
	public virtual void didListMatch(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didListMatch messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Match_ListPendingMatch.
	/// </summary>
	public virtual void didListPendingMatch(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didListPendingMatch messages
		 */	
	}

	public virtual void didCreateMatch(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didCreateMatch messages
		 */	
	}

	public virtual void didFindMatch(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didFindMatch messages
		 */	
	}

	public virtual void didInviteFriends(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didInviteFriends messages
		 */	
	}

	public virtual void didJoinMatch(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didJoinMatch messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_Match_MatchMove.
	/// </summary>
	public virtual void didMatchMove(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didMatchMove messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_Match_Read. The per-match key store is kept separate from
	/// the user and game stores.
	/// </summary>
	public virtual void didMatchRead(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didMatchRead messages
		 */	
	}

	public virtual void didMatchWrite(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didMatchWrite messages
		 */	
	}
	
	/// <summary>
	/// This is an unsolicited match message with no matching request method in this class.
	/// </summary>
	public virtual void playerDidChangeState(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.playerDidChangeState messages
		 */	
	}
	
	/// <summary>
	/// This is an unsolicited match message with no matching request method in this class.
	/// </summary>
	public virtual void matchReceiveData(String datastring)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.matchReceiveData messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_GooglePlay_SubmitScore.
	/// </summary>
	public virtual void didSubmitScore(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didSubmitScore messages
		 */	
	}

	/// <summary>
	/// This is the single-leaderboard reply. The call that loads all leaderboards answers through
	/// didLoadLeaderboardsMetadata.
	/// </summary>
	public virtual void didLoadLeaderboardMetadata(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLoadLeaderboardMetadata messages
		 */	
	}

	public virtual void didLoadLeaderboardsMetadata(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLoadLeaderboardsMetadata messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_GooglePlay_LoadPlayerCenteredScores.
	/// </summary>
	public virtual void didLoadPlayerCenteredScores(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLoadPlayerCenteredScores messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_GooglePlay_LoadTopScores.
	/// </summary>
	public virtual void didLoadTopScores(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLoadTopScores messages
		 */	
	}
	
	/// <summary>
	/// Receives the reply to CloudBuilder_GooglePlay_IncrementAchievement.
	/// </summary>
	public virtual void didIncrementAchievement(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didIncrementAchievement messages
		 */	
	}

	public virtual void didLoadAchievements(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didLoadAchievements messages
		 */	
	}
	
	public virtual void didRevealAchievement(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didRevealAchievement messages
		 */	
	}

	/// <summary>
	/// Receives the reply to CloudBuilder_GooglePlay_UnlockAchievement.
	/// </summary>
	public virtual void didUnlockAchievement(String dataString)
	{
		/*
		 * Callback called from objective-C : datastring in json format 
		 * You should implement this method if you intend to use CloudBuilder.didUnlockAchievement messages
		 */	
	}

	/// <summary>
	/// Static cache behind instance. It stays null until the first read of instance and is never
	/// cleared here.
	/// </summary>
	private static CloudBuilder mInstance = null;
	/// <summary>
	/// Shared access point for the one client. The first read looks for a CloudBuilder already in
	/// the scene, and after that the cached reference is returned without searching again.
	/// </summary>
	public static CloudBuilder instance
  	{
    	get 
		{ 
      		if(mInstance == null) 
			{
			   // FindObjectOfType with typeof(CloudBuilder) also matches subclasses, so a concrete
			   // client placed in the scene is the one returned here.
			   mInstance = FindObjectOfType(typeof(CloudBuilder)) as CloudBuilder;
			   // A new GameObject is made only when no client exists in the scene at all.
			   if (mInstance == null) 
			   { 
			   		GameObject go = new GameObject("CloudBuilder");
					// The created object outlives scene loads, just as Start does for a client
					// placed by hand, so the cached reference stays valid.
					DontDestroyOnLoad(go);
			   		mInstance = go.AddComponent<CloudClientBehaviour>(); 
			   }
      		} 	
    		return mInstance;
    	}
	}
	#endregion
}
