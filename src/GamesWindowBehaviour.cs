/*
 * Drives a slide-in list of games, opponents and account actions, plus the small network and
 * update indicators shown while it is closed. Update mirrors the cloud client's busy and error
 * state onto spinners and sprites every frame. The people button calls SlideIn or SlideOut, which
 * tween four panels; panelState moves Closed, Opening, Open, Closing and back, with the last step
 * set by tween callbacks. ReloadList asks GetGamesList for grouped GameSummary lists and
 * PopulateList turns them into table rows. It reuses rows parked under gameEntryCache, keyed by
 * the text in parentheses in each row's name. Row buttons message handlers here that start, load
 * or challenge games, open the store or the invite dialog, and usually slide the panel out.
 */
using System.Collections.Generic;

using Mijnlieff.Model;

using UnityEngine;

public class GamesWindowBehaviour : MonoBehaviour {

	public GameController gameController;
	public CloudClientBehaviour cloudClient;

	public UIPanel backgroundPanel;
	public UISprite backgroundSprite;
	public MenuDismissButtonBehaviour outsideButton;
	public UIPanel titlePanel;
	public UIImageButton peopleButton;

	public NetworkSpinnerBehaviour miniSpinner;
	public NetworkSpinnerBehaviour maxiSpinner;
	public UISprite miniNetworkErrorSprite;
	public UISprite miniUpdatesStarSprite;


	public GameObject clippedPanelSlider;
	public UIPanel clippedPanel;
	public UITable table;

	public GameObject menuTitlePanel;

	/// <summary>
	/// Parked rows keyed by cache name, such as "title:Friends" or "game:" plus an icon name. A key
	/// is removed when its row is reused, and if two parked rows share a key the map keeps only the
	/// last one.
	/// </summary>
	private Dictionary<string, GameObject> gameEntryCacheMap = new Dictionary<string, GameObject>();
	/// <summary>
	/// Parent object for rows taken out of the table until the next rebuild reuses or ignores them.
	/// </summary>
	public GameObject gameEntryCache;
	public GameObject gameEntryPrefab;
	public GameObject personEntryPrefab;
	public GameObject titlePrefab;
	public GameObject findFriendsPrefab;
	public GameObject logOutPrefab;
	public GameObject inviteFriendsPrefab;
	public GameObject unlockSlotsPrefab;
	public GameObject networkErrorPrefab;
	public GameObject challengeFriendsPhonePanelPrefab;
	public GameObject challengeFriendsTabletPanelPrefab;
	public AudioClip notifySound;

	/// <summary>
	/// Result of the latest GetGamesList call; PopulateList walks it in the dictionary's
	/// enumeration order to lay out the sections.
	/// </summary>
	private Dictionary<GamesListGroup, List<GameSummary>> groupList;

	/// <summary>
	/// Captured in Awake; SlideOut tweens the title panel back to this position.
	/// </summary>
	public Vector3 initialTitlePanelPosition;
	/// <summary>
	/// One background-sprite width to the right of the origin; the background and the list slider
	/// start here and return here on SlideOut.
	/// </summary>
	private Vector3 initialGamesPanelPosition;
	private Vector3 menuTitlePanelStart;
	private int backgroundSpriteWidth;
	public UIButton inviteButton;

	/// <summary>
	/// SlideIn sets Opening, OnSlideInFinished sets Open, SlideOut sets Closing and
	/// OnSlideOutFinished sets Closed; the button handlers act only on Open or Closed, so presses
	/// during a tween are ignored.
	/// </summary>
	public PanelState panelState;

	/// <summary>
	/// Written by CheckForUpdates and read every frame by Update to show the star sprite.
	/// </summary>
	public bool hasUpdates;

	/// <summary>
	/// Set in Start only when the FacebookRequests config branch has a non-empty platformList;
	/// GetGamesList needs it to offer the invite row.
	/// </summary>
	private bool inviteFriendsEnabled;

	private void Awake ()
	{
		// Positions are captured before anything moves, so SlideOut can restore them exactly.
		initialTitlePanelPosition = titlePanel.transform.localPosition;

		this.backgroundSpriteWidth = this.backgroundSprite.width;
		initialGamesPanelPosition = new Vector3( this.backgroundSpriteWidth, 0, 0);

		// The tweens are switched off before the panels are placed off screen, so a tween left
		// enabled in the scene does not move them on the first frames; SlideIn and SlideOut enable
		// them again before each Begin.
		titlePanel.GetComponent<TweenPosition>().enabled = false;
		backgroundPanel.GetComponent<TweenPosition>().enabled = false;
		clippedPanelSlider.GetComponent<TweenPosition>().enabled = false;

		backgroundPanel.transform.localPosition = initialGamesPanelPosition;
		clippedPanelSlider.transform.localPosition = initialGamesPanelPosition;

		// The spinners are looked up by child name under the title panel and replace whatever was
		// assigned in the inspector.
		this.miniSpinner = this.titlePanel.transform.Find("Mini Spinner").GetComponent<NetworkSpinnerBehaviour>();
		this.maxiSpinner = this.titlePanel.transform.Find("Maxi Spinner").GetComponent<NetworkSpinnerBehaviour>();

	}

	// Use this for initialization
	void Start () {
		// Sizes the list's clip area to the root's active height minus 50 and hangs it below the
		// panel origin. For an active height of 1024: 974 high, centre y = -487 after integer
		// halving, so it spans 0 to -974.
		UIRoot parent = NGUITools.FindInParents<UIRoot>( this.clippedPanel.gameObject );
		Vector4 clipRange = this.clippedPanel.clipRange;
		int TABLET_HEIGHT_OFFSET = 50;
		int TABLET_HEIGHT_DIFFERENCE = parent.activeHeight - TABLET_HEIGHT_OFFSET;
		clipRange.y = -( TABLET_HEIGHT_DIFFERENCE / 2 );
		clipRange.w = TABLET_HEIGHT_DIFFERENCE;
		this.clippedPanel.clipRange = clipRange;
		Vector3 pos = this.clippedPanel.transform.localPosition;
		// A fixed horizontal offset, applied whatever the screen width.
		pos.x = -310;
		this.clippedPanel.transform.localPosition = pos;

		// Saved so SlideOut can return the menu title panel to its start; SlideIn keeps only its
		// y.
		this.menuTitlePanelStart = this.menuTitlePanel.transform.localPosition;

		Dictionary<string, object> dic = SELROZA.Exoset.GetBranchAsDictionary( "FacebookRequests" );
		if (dic.ContainsKey("platformList")) {
			List<object> list = dic["platformList"] as List<object>;
			// A missing key, a value that is not a list, or an empty list all leave
			// inviteFriendsEnabled false.
			if (list!=null && list.Count>0) {
				inviteFriendsEnabled = true;
			}
		}
	}

	// Update is called once per frame
	void Update () {

		// Only non-blocking work counts as busy. The large spinner shows whenever busy, while the
		// mini spinner, error sprite and star show only while the panel is fully closed. The star
		// is also hidden while there is an error.
		bool busy = this.cloudClient.IsBusy() && !this.cloudClient.IsBlocking();
		bool error = this.cloudClient.HadError();
		this.miniSpinner.gameObject.SetActive( busy && !this.IsOpen );
		this.maxiSpinner.gameObject.SetActive( busy );
		this.miniNetworkErrorSprite.gameObject.SetActive( error && !this.IsOpen );
		this.miniUpdatesStarSprite.gameObject.SetActive( !error && this.hasUpdates && !this.IsOpen );

	}


	public bool IsOpen {
		get {
			// True during Opening and Closing as well as Open, so the mini indicators stay hidden
			// throughout both tweens.
			return ( this.panelState != PanelState.Closed );
		}
	}

	private void OnPeopleButtonPressed ()
	{
		// Toggles the panel. Opening also needs the menu window closed, and nothing happens while
		// either window is mid-tween.
		if ( this.panelState == PanelState.Open ) {
			SlideOut ();
		}
		else if ( this.panelState == PanelState.Closed
				  && this.gameController.menuWindowBehaviour.panelState == PanelState.Closed
			) {
			// open
			this.gameController.notificationPanel.DismissAllTutorialNotifications ();
			this.gameController.statusLabel.Clear ();

			GameModel currentGame = this.gameController.gameModel;
			if ( currentGame != null
				 && currentGame.Opponent != null
				 && currentGame.Opponent.type == PlayerType.AI
				 && currentGame.state.IsGameOver()
				) {
				// A finished game against an AI is deleted before SlideIn, so ReloadList builds
				// the list without it.
				this.gameController.DeleteGame( this.gameController.currentGameIndex, false, false, true );
			}


			// dismiss rematch panel if visible, closing with no action
			if ( this.gameController.rematchPanel != null ) {
				this.gameController.rematchPanel.Close();
			}

			// Comes after the notification, status and rematch clean-up, so those are gone before
			// the panel starts moving.
			SlideIn ();
		}
	}

	public void OnOutsideButtonPressed ()
	{
		// Acts only when fully open and re-enables the people button, as the entry handlers do
		// after their own SlideOut.
		if ( this.panelState == PanelState.Open ) {
			SlideOut ();
			this.peopleButton.isEnabled = true;
		}
	}

	public void SlideIn ()
	{
		// The slider and both panels are activated before ReloadList, because OnSlideOutFinished
		// deactivated them and the rows are built under the table inside them.
		this.clippedPanelSlider.SetActive( true );
		this.panelState = PanelState.Opening;

		// show outside button
		this.backgroundPanel.gameObject.SetActive( true );
		this.clippedPanel.gameObject.SetActive( true );

		ReloadList ();

		this.titlePanel.GetComponent<TweenPosition>().enabled = true;
		// The title starts 0.12 s late and runs 0.4 s, so it lands at 0.52 s, together with the
		// background tween that started at 0.02 s and runs 0.5 s.
		TweenPosition tp = TweenPosition.Begin( this.titlePanel.gameObject, 0.4f, new Vector3(0,0,-2) );
		tp.method = UITweener.Method.EaseOut;
		tp.delay = 0.12f;

		this.backgroundPanel.GetComponent<TweenPosition>().enabled = true;

		tp = TweenPosition.Begin( this.backgroundPanel.gameObject, 0.5f, new Vector3(0,0,-1.5f) );
		tp.method = UITweener.Method.EaseOut;
		// Only the background tween reports back, so panelState becomes Open when the background
		// has arrived.
		tp.eventReceiver = this.gameObject;
		tp.callWhenFinished = "OnSlideInFinished";
		tp.delay = 0.02f;

		this.clippedPanelSlider.GetComponent<TweenPosition>().enabled = true;

		tp = TweenPosition.Begin( this.clippedPanelSlider.gameObject, 0.5f, new Vector3(0,0,-2) );
		tp.method = UITweener.Method.EaseOut;
		tp.delay = 0.02f;

		this.menuTitlePanel.GetComponent<TweenPosition>().enabled = true;

		// The menu title slides to x = -60 and keeps its saved y.
		tp = TweenPosition.Begin( this.menuTitlePanel.gameObject, 0.5f,  new Vector3( -60, this.menuTitlePanelStart.y, 0 ) );
		tp.method = UITweener.Method.EaseOut;
		tp.delay = 0.01f;

		// The menu badge stays hidden while this panel is open; SlideOut shows it again.
		this.gameController.menuWindowBehaviour.menuNotificationBadge.GetComponent<NotificationBadgeScript>().HideBadge();

		// The profile picture is shown only for a player with a non-empty pseudo, the same test
		// GetGamesList uses for being logged in.
		if ( !string.IsNullOrEmpty(this.gameController.localPlayer.pseudo) ) {
			this.FadeInPlayerProfile();
		}
	}

	void OnSlideInFinished ()
	{
		this.panelState = PanelState.Open;
	}

	public void SlideOut ()
	{
		// Set at once, so a button press during the closing tween matches neither Open nor Closed
		// and is ignored.
		this.panelState = PanelState.Closing;

		this.titlePanel.GetComponent<TweenPosition>().enabled = true;
		TweenPosition tp = TweenPosition.Begin( this.titlePanel.gameObject, 0.4f, initialTitlePanelPosition );
		tp.method = UITweener.Method.EaseOut;
		tp.delay = 0.0f;

		this.backgroundPanel.GetComponent<TweenPosition>().enabled = true;
		// As in SlideIn, the background tween's callback ends the transition, here by calling
		// OnSlideOutFinished.
		tp = TweenPosition.Begin( this.backgroundPanel.gameObject, 0.5f, initialGamesPanelPosition );
		tp.method = UITweener.Method.EaseOut;
		tp.eventReceiver = this.gameObject;
		tp.callWhenFinished = "OnSlideOutFinished";
		tp.delay = 0.0f;

		// The slider goes back to the start x but keeps its current y, so it moves only sideways;
		// the scroll view is reset after it is hidden.
		Vector3 pos = initialGamesPanelPosition;
		pos.y = this.clippedPanelSlider.transform.localPosition.y;

		this.clippedPanelSlider.GetComponent<TweenPosition>().enabled = true;
		tp = TweenPosition.Begin( this.clippedPanelSlider.gameObject, 0.5f, pos );
		tp.method = UITweener.Method.EaseOut;
		tp.delay = 0.0f;

		this.menuTitlePanel.GetComponent<TweenPosition>().enabled = true;
		tp = TweenPosition.Begin( this.menuTitlePanel.gameObject, 0.5f, this.menuTitlePanelStart );
		tp.method = UITweener.Method.EaseOut;
		tp.delay = 0.02f;

		this.gameController.menuWindowBehaviour.menuNotificationBadge.GetComponent<NotificationBadgeScript>().ShowBadge();

		// Turns every row collider back on before the rows are parked by OnSlideOutFinished.
		EnableEntries();

		ProfileTextureBehaviour profile = this.peopleButton.transform.Find("Profile").GetComponent<ProfileTextureBehaviour>();
		// The fade-out runs only if the profile is showing; its callback deactivates the profile
		// afterwards.
		if ( profile.gameObject.activeSelf ) {
			this.FadeOutPlayerProfile();
		}
	}

	void OnSlideOutFinished ()
	{
		// Rows are parked, the emptied table is laid out and the scroll offset cleared before the
		// panels are deactivated, so the next SlideIn starts from the top.
		this.panelState = PanelState.Closed;

		RemoveEntries();
		this.table.Reposition();
		this.clippedPanel.GetComponent<UIScrollView>().ResetPosition();


		this.backgroundPanel.gameObject.SetActive( false );
		this.clippedPanel.gameObject.SetActive( false );

		// The status label is restored only while the controller's tray is not sliding.
		if ( !this.gameController.trayIsSliding ) {
			this.gameController.SetStatusLabel();
		}
	}

	/// <summary>
	/// Activates the profile, loads the local player into it, then over 0.5 s after a 0.04 s delay
	/// fades the plain background sprite out and the profile in.
	/// </summary>
	private void FadeInPlayerProfile ()
	{
		UISprite bgSprite = this.peopleButton.transform.Find("Background").GetComponent<UISprite>();
		ProfileTextureBehaviour profileBehaviour = this.peopleButton.transform.Find("Profile").GetComponent<ProfileTextureBehaviour>();
		profileBehaviour.gameObject.SetActive( true );
		profileBehaviour.Load( this.gameController.localPlayer, this );

		TweenAlpha ta = TweenAlpha.Begin( bgSprite.gameObject, 0.5f, 0 );
		ta.method = UITweener.Method.EaseInOut;
		ta.delay = 0.04f;


		ta = TweenAlpha.Begin( profileBehaviour.gameObject, 0.5f, 1 );
		ta.method = UITweener.Method.EaseInOut;
		ta.delay = 0.04f;
	}

	/// <summary>
	/// Reverses FadeInPlayerProfile over 0.3 s with no delay. The profile object stays active until
	/// OnProfileFadeOutFinished, so the fade stays visible.
	/// </summary>
	private void FadeOutPlayerProfile ()
	{
		UISprite bgSprite = this.peopleButton.transform.Find("Background").GetComponent<UISprite>();
		ProfileTextureBehaviour profileBehaviour = this.peopleButton.transform.Find("Profile").GetComponent<ProfileTextureBehaviour>();

		TweenAlpha ta = TweenAlpha.Begin( bgSprite.gameObject, 0.3f, 1 );
		ta.method = UITweener.Method.EaseInOut;

		ta = TweenAlpha.Begin( profileBehaviour.gameObject, 0.3f, 0 );
		ta.method = UITweener.Method.EaseInOut;
		ta.eventReceiver = this.gameObject;
		ta.callWhenFinished = "OnProfileFadeOutFinished";
	}

	private void OnProfileFadeOutFinished ()
	{
		ProfileTextureBehaviour profileBehaviour = this.peopleButton.transform.Find("Profile").GetComponent<ProfileTextureBehaviour>();
		profileBehaviour.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the entries' colliders to enabled.
	/// </summary>
	private void EnableEntries ()
	{
		// Rows without a collider are skipped.
		foreach ( Transform child in this.table.transform ) {
			if ( child.collider != null ) {
				child.collider.enabled = true;
			}
		}
	}

	/// <summary>
	/// Takes every row out of the table. A row whose name holds a cache key is parked under
	/// gameEntryCache, renamed to that key and recorded in gameEntryCacheMap. A row without one is
	/// destroyed at once.
	/// </summary>
	private void RemoveEntries ()
	{
		// The children are copied first because re-parenting while enumerating the table's
		// transform would change the collection being walked.
		List<Transform> children = new List<Transform>();
		foreach ( Transform child in this.table.transform ) {
			children.Add( child );
		}

		foreach ( Transform child in children ) {
			child.parent = this.gameEntryCache.transform;
			string cacheName = GetCacheName( child );
			if ( cacheName != null ) {
				child.name = cacheName;
				this.gameEntryCacheMap[cacheName] = child.gameObject;
			}
			else {
				DestroyImmediate( child.gameObject );
			}
		}
	}

	/// <summary>
	/// Returns the text between the first "(" and the next ")". For "Item 0001 (title:Friends)"
	/// that is "title:Friends". A name with no "(" or no later ")" gives null, and so does a parked
	/// row already renamed to its bare key.
	/// </summary>
	private string GetCacheName (Transform a_obj)
	{
		int openIndex = a_obj.name.IndexOf('(');
		// When there is no "(", openIndex is -1 and the search starts at 0, but the openIndex test
		// below still returns null.
		int closeIndex = a_obj.name.IndexOf(')', openIndex + 1);
		if ( openIndex >= 0 && closeIndex >= 0 ) {
			return a_obj.name.Substring( openIndex + 1, closeIndex - openIndex - 1 );
		}
		else {
			return null;
		}
	}

	public void CloseOtherGameEntries ( GameEntryBehaviour a_openEntry )
	{
		// Resets every other entry to x = 0, so at most one entry stays slid aside. Rows without a
		// GameEntryBehaviour, such as titles, are skipped.
		foreach ( Transform child in this.table.transform ) {
			GameEntryBehaviour entryBehaviour = child.GetComponent<GameEntryBehaviour>();
			if ( entryBehaviour != null && ! object.ReferenceEquals( entryBehaviour, a_openEntry ) ) {
				entryBehaviour.SetX(0);
			}
		}
	}

	public void ReloadList ()
	{
		List<string> oldCacheNameList = this.GetCurrentCacheNameList();

		// Rows are parked before the new lists are built, so PopulateList can take them back from
		// the cache instead of instantiating prefabs.
		this.RemoveEntries();
		this.groupList = this.GetGamesList();
		this.PopulateList();


		ProfileTextureBehaviour profileBehaviour = this.peopleButton.transform.Find("Profile").GetComponent<ProfileTextureBehaviour>();
		// Covers the profile picture for the case where the list is rebuilt without SlideIn, after
		// a log-in or log-out.
		if ( ! profileBehaviour.gameObject.activeSelf ) {
			if ( !string.IsNullOrEmpty(this.gameController.localPlayer.pseudo) ) {
				FadeInPlayerProfile();
			}
		}
	}

	private void PopulateList ()
	{
		// Numbers rows in build order. Each name is "Item " plus a four-digit number and the cache
		// key in parentheses, and RemoveEntries later reads that key back.
		int count = 0;

		// Cleared on every rebuild and set again only if an invite row is built.
		inviteButton=null;

		// The network error row comes first and is always newly instantiated rather than taken
		// from the cache.
		if (gameController.cloudClient.HadError()) {
			GameObject errorItem = NGUITools.AddChild( this.table.gameObject, networkErrorPrefab );
			errorItem.GetComponent<UIButtonMessage>().target = this.gameObject;
			errorItem.gameObject.name = "Item " + count++.ToString("D4") + " (networkerror)";

			CloudClientBehaviour.Request request = gameController.cloudClient.CurrentRequest();
			// A failed match-move request gets a more specific message key on the error row.
			if (request.GetType() == typeof(CloudClientBehaviour.MatchMoveRequest)) {
				errorItem.transform.Find("Name").GetComponent<UILocalize>().key = "GamesList_SendMoveFailed";
			}

		}

		foreach ( KeyValuePair<GamesListGroup, List<GameSummary>> section in groupList ) {
			string sectionTitle = null;
			// Each group key maps to its localized heading; LogOut gets an empty title. Any key
			// not listed leaves sectionTitle null.
			switch ( section.Key ) {
				case GamesListGroup.Playing:
					sectionTitle = Localization.Localize( "GamesList_Playing");
					break;
				case GamesListGroup.GameOver:
					sectionTitle = Localization.Localize( "GamesList_GameOver");
					break;
				case GamesListGroup.Challenges:
					sectionTitle = Localization.Localize( "GamesList_Challenges");
					break;
				case GamesListGroup.Friends:
					sectionTitle = Localization.Localize( "GamesList_Friends");
					break;
				case GamesListGroup.Vikings:
					sectionTitle = Localization.Localize( "GamesList_Vikings");
					break;
				case GamesListGroup.Local:
					sectionTitle = Localization.Localize( "GamesList_Local");
					break;
				case GamesListGroup.Tutorial:
					sectionTitle = Localization.Localize( "GamesList_Tutorial");
					break;
				case GamesListGroup.LogOut:
					sectionTitle = string.Empty;
					break;
			}

			// Every section begins with a title row cached under "title:" plus the group name,
			// such as "title:Vikings".
			GameObject titleItem = AddPrefabOrCacheEntry( this.titlePrefab, "title:"+section.Key );
			UILabel titleLabel = titleItem.transform.Find("Title").GetComponent<UILabel>();
			titleLabel.text = sectionTitle;
			titleItem.gameObject.name = "Item " + count++.ToString("D4") + " (title:" + section.Key + ")";

			foreach ( GameSummary summary in section.Value ) {
				// Summaries whose matchID starts with "_" are sentinels made by GetGamesList for
				// action rows; all others are real games or people.
				if ( summary.matchID == "_findfriends" ) {
					GameObject facebookItem = AddPrefabOrCacheEntry( this.findFriendsPrefab, "findfriends" );
					facebookItem.GetComponent<UIButtonMessage>().target = this.gameObject;
					facebookItem.gameObject.name = "Item " + count++.ToString("D4") + " (findfriends)";
					// With an empty deviceGameCenterID, only the first logo is shown, set to the
					// Facebook sprite.
					if (string.IsNullOrEmpty(gameController.deviceGameCenterID)) {
						facebookItem.transform.Find("Service Logo 1").GetComponent<UISprite>().spriteName = "social-facebook";
						facebookItem.transform.Find("Service Logo 2").gameObject.SetActive(false);
					}
				}
				else if ( summary.matchID == "_logout" ) {
					GameObject facebookItem = AddPrefabOrCacheEntry( this.logOutPrefab, "facebooklogout" );
					facebookItem.GetComponent<UIButtonMessage>().target = this.gameObject;
					facebookItem.gameObject.name = "Item " + count++.ToString("D4") + " (facebooklogout)";
					// The log-out and invite rows drag the scroll view on the table's parent; game
					// rows below use the clipped panel's scroll view.
					facebookItem.GetComponent<UIDragScrollView>().scrollView = this.table.transform.parent.GetComponent<UIScrollView>();
				}
				else if ( summary.matchID == "_invitefriends" ) {
					GameObject inviteItem = AddPrefabOrCacheEntry( this.inviteFriendsPrefab, "invitefriends" );
					inviteItem.GetComponent<UIButtonMessage>().target = this.gameObject;
					inviteItem.gameObject.name = "Item " + count++.ToString("D4") + " (invitefriends)";
					inviteItem.GetComponent<UIDragScrollView>().scrollView = this.table.transform.parent.GetComponent<UIScrollView>();

					// A "themes" purchase also counts as having backgrounds, so with themes owned
					// both invite messages are skipped.
					bool notheme = gameController.appStore.HasPurchasedProduct("themes");
					bool nobg = notheme || gameController.appStore.HasPurchasedProduct("backgrounds");
					int facebookCount = gameController.invitedFacebookFriendsList.Count;
					Dictionary<string, object> dic = SELROZA.Exoset.GetBranchAsDictionary("FacebookRequests");
					// The config values are boxed longs; unboxing needs the exact type, so they
					// are read as long and then narrowed to int.
					int backgroundsRequired = (int)(long)dic["ToUnlockBackgrounds"];
					int tileSetsRequired = (int)(long)dic["ToUnlockTileSets"];

					UILabel statusLabel = inviteItem.transform.Find("Status").GetComponent<UILabel>();

					// Shows how many more invites the next unlock needs. With 2 friends invited
					// and 5 needed for backgrounds, "#C" becomes 3. Once backgrounds are reached
					// or owned, the tile-set count is used. When neither applies, only a centred
					// name is shown.
					if (facebookCount<backgroundsRequired && !nobg) {
						string text = Localization.Localize("FacebookInvite_InviteToUnlockBackgrounds");
						text = text.Replace("#C", (backgroundsRequired-facebookCount).ToString());
						statusLabel.text = text;
					} else if (facebookCount<tileSetsRequired && !notheme) {
						string text = Localization.Localize("FacebookInvite_InviteToUnlockTileSets");
						text = text.Replace("#C", (tileSetsRequired-facebookCount).ToString());
						statusLabel.text = text;
					} else {
						inviteItem.transform.Find("Name").gameObject.SetActive(false);
						inviteItem.transform.Find("Name (centred)").gameObject.SetActive(true);
						statusLabel.gameObject.SetActive(false);
					}
					inviteButton = inviteItem.GetComponent<UIButton>();

				}
				else if ( summary.matchID == "_unlockSlots" ) {
					GameObject unlockSlotsItem = AddPrefabOrCacheEntry( this.unlockSlotsPrefab, "unlockSlots" );
					unlockSlotsItem.GetComponent<UIButtonMessage>().target = this.gameObject;
					unlockSlotsItem.gameObject.name = "Item " + count++.ToString("D4") + " (unlockSlots)";
				}
				else {
					// Game or Person
					string entryName = (summary.state == GameState.NotPlaying ? "person:" : "game:") + summary.opponent.iconName;
					GameObject entryItem = AddPrefabOrCacheEntry( this.gameEntryPrefab, entryName );
					entryItem.GetComponent<UIDragScrollView>().scrollView = this.clippedPanel.GetComponent<UIScrollView>();
					GameEntryBehaviour entryBehaviour = entryItem.GetComponent<GameEntryBehaviour>();
					entryBehaviour.SetSummary(summary);
					// Reused rows may still be slid aside from before, so each row is reset to x =
					// 0.
					entryBehaviour.SetX(0);
					if ( summary.state == GameState.NotPlaying ) {
						// People rows (NotPlaying) have no game to remove, so that button is taken
						// off.
						entryBehaviour.RemoveRemoveButton();
					}
					entryItem.GetComponent<UIButtonMessage>().target = this.gameObject;
					entryItem.gameObject.name = "Item " + count++.ToString("D4") + " (" + entryName + ") ";

					if ( summary.state == GameState.Locked ) {
						// Locked friend rows send OnDisabledFriendPressed, which offers the store.
						entryItem.GetComponent<UIButtonMessage>().functionName = "OnDisabledFriendPressed";
					}
				}
			}
		}

		// Lays out the table once, after all rows have been added or reused.
		this.table.Reposition();
	}

	private GameObject AddPrefabOrCacheEntry ( GameObject a_prefab, string a_cacheKey )
	{
		// On a cache hit the entry leaves the map, so one parked row is handed out at most once
		// per rebuild. A second request for the same key instantiates the prefab.
		if ( this.gameEntryCacheMap.ContainsKey( a_cacheKey ) ) {
			// cache hit
			GameObject gameObj = this.gameEntryCacheMap[a_cacheKey];
			gameObj.transform.parent = this.table.transform;
			this.gameEntryCacheMap.Remove( a_cacheKey );
			return gameObj;
		}
		else {
			// create new one
			return NGUITools.AddChild( this.table.gameObject, a_prefab );
		}
	}


	private List<string> GetCurrentCacheNameList ()
	{
		// A row without a cache key adds null here.
		List<string> cacheNameList = new List<string>();
		foreach( Transform child in this.table.transform ) {
			cacheNameList.Add( GetCacheName( child ) );
		}

		return cacheNameList;
	}


	/// <summary>
	/// Builds the sections of the list. For each opponent key from GetOpponentSummaryMap, one
	/// summary is chosen: the newest finished remote game with unseen moves, else the newest
	/// current unfinished game, both for Playing, else the newest finished remote game for
	/// GameOver. Chosen opponents go into opponentList so later sections skip them. Ties on
	/// lastUpdate keep the first one scanned because the tests use a strict greater-than.
	/// </summary>
	private Dictionary<GamesListGroup, List<GameSummary>> GetGamesList ()
	{
		Dictionary<GamesListGroup, List<GameSummary>> dict = new Dictionary<GamesListGroup, List<GameSummary>>();
		List<Identity> opponentList = new List<Identity>();
		bool noMoreOpponents = false;
		int numberOfRemoteGames = 0;
		Dictionary<string, List<int>> opponentMap = gameController.GetOpponentSummaryMap( true );


		List<GameSummary> playingList = new List<GameSummary>();
		List<GameSummary> gameOverList = new List<GameSummary>();
		foreach ( string opponentIconKey in opponentMap.Keys ) {
			GameSummary latestGameOverWithUpdates = null;
			foreach ( int gameSummaryIndex in opponentMap[opponentIconKey] ) {
				GameSummary summary = gameController.gameSummaryList[ gameSummaryIndex ];
				if ( summary.state.IsGameOver() && summary.hasUnseenMoves && summary.opponent.type == PlayerType.Remote ) {
					if ( latestGameOverWithUpdates == null || summary.lastUpdate > latestGameOverWithUpdates.lastUpdate ) {
						latestGameOverWithUpdates = summary;
						// "unknown" is the icon of the find-opponent placeholder built below. Once
						// any candidate has it at the moment it becomes the newest, the
						// find-opponent row is not offered.
						if ( summary.opponent.iconName=="unknown" ) {
							noMoreOpponents = true;
						}
					}
				}
			}

			if ( latestGameOverWithUpdates != null ) {
				playingList.Add( latestGameOverWithUpdates );
				opponentList.Add( latestGameOverWithUpdates.opponent );
			}
			else {
				GameSummary latestCurrentGame = null;
				foreach ( int gameSummaryIndex in opponentMap[opponentIconKey] ) {
					GameSummary summary = gameController.gameSummaryList[ gameSummaryIndex ];
					if ( summary.state.IsCurrent() && ! summary.state.IsGameOver() ) {
						if ( latestCurrentGame == null || summary.lastUpdate > latestCurrentGame.lastUpdate ) {
							latestCurrentGame = summary;
							if ( summary.opponent.iconName=="unknown" ) {
								noMoreOpponents = true;
							}
						}
					}
				}

				if ( latestCurrentGame != null ) {
					playingList.Add( latestCurrentGame );
					opponentList.Add( latestCurrentGame.opponent );
				}
				else {
					// find lastest game over with NO updates
					foreach ( int gameSummaryIndex in opponentMap[opponentIconKey] ) {
						GameSummary summary = gameController.gameSummaryList[ gameSummaryIndex ];
						if ( summary.state.IsGameOver() && summary.opponent.type == PlayerType.Remote ) {
							// latestGameOverWithUpdates is still null in this branch, since the
							// first pass found nothing, so the variable is simply reused to find
							// the newest finished game.
							if ( latestGameOverWithUpdates == null || summary.lastUpdate > latestGameOverWithUpdates.lastUpdate ) {
								latestGameOverWithUpdates = summary;
							}
						}
					}

					if ( latestGameOverWithUpdates != null ) {
						gameOverList.Add( latestGameOverWithUpdates );
						opponentList.Add( latestGameOverWithUpdates.opponent );
					}
				}
			}
		}
		if ( playingList.Count > 0 ) {
			// Only Playing is reordered, by CompareByRequiresAction; GameOver keeps the order of
			// the opponent map.
			playingList.Sort( new GameSummary.CompareByRequiresAction() );
			dict.Add( GamesListGroup.Playing, playingList );
		}
		if ( gameOverList.Count > 0 ) {
			dict.Add( GamesListGroup.GameOver, gameOverList );
		}

		// friends section
		List<GameSummary> friendsList = new List<GameSummary>();

		// A player with no pseudo gets only the find-friends row here; the local-game row is still
		// added below.
		if ( string.IsNullOrEmpty(this.gameController.localPlayer.pseudo) ) {
			GameSummary summary = new GameSummary();
			summary.matchID = "_findfriends";
			friendsList.Add( summary );
		}
		else {
			bool unlocked = true;
			int availableSlots = this.gameController.unlockedSaveSlots();
			// A slot count of -1 skips the limit. When the limit is reached, an unlock row leads
			// the section and the friends listed after it are Locked.
			if ( availableSlots != -1 && numberOfRemoteGames >= availableSlots ) {
				GameSummary summary = new GameSummary();
				summary.matchID = "_unlockSlots";
				friendsList.Add( summary );
				unlocked = false;
			}

			foreach ( Identity friend in this.cloudClient.friendSet ) {
				// Friends already shown in Playing or GameOver are left out.
				if ( ! opponentList.Contains( friend ) ) {
					GameSummary summary = new GameSummary();
					summary.opponent = friend;
					summary.state = unlocked ? GameState.NotPlaying : GameState.Locked;
					friendsList.Add( summary );
				}
			}

			int matchesBeingPlayed = 0;
			foreach ( GameSummary gameSummary in this.gameController.gameSummaryList ) {
				// Counts unfinished current games whose opponent has a pseudo. This is the figure
				// compared against the remote-opponent cap.
				if ( gameSummary!=null && gameSummary.opponent.pseudo!=null && gameSummary.state.IsCurrent() && !gameSummary.state.IsGameOver() ) {
					matchesBeingPlayed ++;
				}
			}
			// Defaults to 12 unless the config root sets MaxRemoteOpponentCount, again read as a
			// boxed long.
			int maxRemoteOpponentCount = 12;
			Dictionary<string, object> root = SELROZA.Exoset.GetRoot();
			if (root.ContainsKey("MaxRemoteOpponentCount")) {
				maxRemoteOpponentCount = (int)(long)root["MaxRemoteOpponentCount"];
			}

			// The test is less-or-equal, so with a cap of 12 the find-opponent row still appears
			// while 12 matches are being played and disappears at 13.
			if ( !noMoreOpponents && matchesBeingPlayed <= maxRemoteOpponentCount ) {
				Identity findOpponent = new Identity( Localization.Localize("GamesList_FindOpponent"), "r", "unknown", PlayerType.Remote, 1);
				GameSummary summary = new GameSummary();
				summary.matchID = "_findopponent";
				summary.opponent = findOpponent;
				summary.state = GameState.NotPlaying;
				friendsList.Add( summary );
			}

			// The invite row needs both a Facebook ID on the local player and the config flag set
			// in Start.
			if ( !string.IsNullOrEmpty(this.gameController.localPlayer.facebookID) && inviteFriendsEnabled ) {
				GameSummary summary = new GameSummary();
				summary.matchID = "_invitefriends";
				friendsList.Add( summary );
			}
		}

		Identity localGameIdentity = new Identity( Localization.Localize("GamesList_LocalGame"), "l", "localgame", PlayerType.Local, 1);
		// The local-game row is added unless a local game with this identity was already chosen
		// above.
		if ( ! opponentList.Contains( localGameIdentity ) ) {
			GameSummary localGameSummary = new GameSummary();
			localGameSummary.matchID = "_localgame";
			localGameSummary.opponent = localGameIdentity;
			localGameSummary.state = GameState.NotPlaying;
			friendsList.Add( localGameSummary );
		}

		if ( friendsList.Count > 0 ) {
			dict.Add( GamesListGroup.Friends, friendsList );
		}



		// vikings section
		List<VikingModel> vikingList = new List<VikingModel>( VikingModel.vikingList.GetRange( 0, VikingModel.vikingList.Count ) );
		vikingList.Sort( delegate (VikingModel a, VikingModel b) {
			return -a.identity.rank.CompareTo( b.identity.rank );
		});

		List<GameSummary> vikingsSummaryList = new List<GameSummary>();
		foreach ( VikingModel viking in vikingList ) {
			// Only vikings ranked from 1 up to the player's own rank are offered. For a player of
			// rank 3 this gives ranks 3, 2, 1 in that order, minus any already listed.
			if ( ! opponentList.Contains( viking.identity ) && viking.identity.rank <= this.gameController.localPlayer.rank && viking.identity.rank >= 1 ) {
				GameSummary summary = new GameSummary();
				summary.opponent = viking.identity;
				summary.state = GameState.NotPlaying;
				vikingsSummaryList.Add( summary );
			}
		}
		if ( vikingsSummaryList.Count > 0 ) {
			dict.Add( GamesListGroup.Vikings, vikingsSummaryList );
		}

		// tutorial section
		if ( this.gameController.localPlayer.rank < 7 ) {
			vikingsSummaryList = new List<GameSummary>();
			VikingModel tutorialViking = VikingModel.GetTutorialViking();
			if ( ! opponentList.Contains( tutorialViking.identity ) ) {
				GameSummary summary = new GameSummary();
				summary.opponent = VikingModel.GetTutorialViking().identity;
				summary.state = GameState.NotPlaying;
				vikingsSummaryList.Add( summary );
			}
			if ( vikingsSummaryList.Count > 0 ) {
				dict.Add( GamesListGroup.Tutorial, vikingsSummaryList );
			}
		}

		// Log out from facebook
		if ( ! string.IsNullOrEmpty(this.gameController.localPlayer.pseudo) ) {
			List<GameSummary> logOutFromFacebookList = new List<GameSummary>();
			GameSummary summary = new GameSummary();
			summary.matchID = "_logout";
			logOutFromFacebookList.Add( summary );
			dict.Add( GamesListGroup.LogOut, logOutFromFacebookList );
		}

		return dict;
	}

	public void OnEntryButtonPressed ( GameObject a_gameObject )
	{
		// The pressed object must carry a GameEntryBehaviour; its summary decides what happens.
		GameEntryBehaviour gameBehaviour = a_gameObject.GetComponent<GameEntryBehaviour>();
		GameSummary summary = gameBehaviour.gameSummary;

		Debug.Log("Hello "+summary);

		int availableSlots = this.gameController.unlockedSaveSlots();
		// A new remote game beyond the unlocked slot count opens a store prompt instead, and the
		// panel stays open in that case only.
		if ( availableSlots != -1 && this.gameController.numberOfActiveRemoteGames() >= availableSlots
			 && summary.state == GameState.NotPlaying && summary.opponent.type == PlayerType.Remote ) {
			// offer store
			this.gameController.alertPanel.Open( this.gameObject, "OnGoToStorePressed", Localization.Localize("UnlockSlots_Title"), Localization.Localize("UnlockSlots_Text"), Localization.Localize("Alert_Yes"), Localization.Localize("Alert_No") );
		}
		else {
			// check for special cases first
			if ( summary.state == GameState.NotPlaying && summary.opponent.type == PlayerType.Local ) {
				this.OnLocalGameButtonPressed();
			}
			else {
				// special case for tutorial viking: always show tutorial vs ulfrik
				if ( summary.state == GameState.NotPlaying && summary.opponent.type == PlayerType.AI && summary.opponent.iconName == "ulfrik" && summary.opponent.rank == 0 ) {
					this.gameController.DisplayTutorial();
				}
				else {
					// A new or finished AI game opens the viking intro panel for that summary and
					// logs an event through SELROZA.Flurry.
					if ( summary.opponent.type == PlayerType.AI && ( summary.state == GameState.NotPlaying || summary.state.IsGameOver() ) ) {
						this.gameController.vikingIntroPanel.SlideIn( summary );

						string eventName = "Started new game vs Viking";
						Dictionary<string,string> parameters = new Dictionary<string, string>();
						parameters.Add( "opponent", summary.opponent.name );
						SELROZA.Flurry.logEventWithParameters( eventName, parameters, false );
					}
					else if ( summary.state.IsCurrent() ) {
						// load now
						int gameIndex = this.gameController.gameSummaryList.FindIndex( s => object.ReferenceEquals(s,summary) );
						Debug.Log("Game is index "+gameIndex);
						if ( gameIndex != this.gameController.currentGameIndex ) {
							string eventName = "Loaded game";
							Dictionary<string,string> parameters = new Dictionary<string, string>();
							parameters.Add( "opponent", summary.opponent.name );
							SELROZA.Flurry.logEventWithParameters( eventName, parameters, false );
							if ( ! this.gameController.LoadGame( gameIndex, true ) ) {
								this.gameController.alertPanel.Open( null, null, Localization.Localize("GameDataError_Title"), Localization.Localize("GameDataError_Text"), Localization.Localize("Alert_OK"), null );
							}
						}
					}
					else if ( summary.state == GameState.NotPlaying ) {
						PlayerModel[] playerList = new PlayerModel[2];
						playerList[0] = new PlayerModel( TileColour.Light, this.gameController.localPlayer );

						if ( summary.opponent.type == PlayerType.Remote ) {
							// Remote challenges, including the find-opponent row, open a newly
							// instantiated challenge panel: the phone layout in portrait, the
							// tablet layout otherwise.
							GameObject panelObject = CameraBehaviour.instance.IsPortrait() ? this.challengeFriendsPhonePanelPrefab : this.challengeFriendsTabletPanelPrefab;
							this.gameController.challengeFriendPanel = NGUITools.AddChild( this.gameController.centreAnchor.gameObject, panelObject ).GetComponent<ChallengeFriendPanelBehaviour>();
							this.gameController.challengeFriendPanel.Open( summary );

							string eventName = "Started new game vs player";
							Dictionary<string,string> parameters = new Dictionary<string, string>();
							parameters.Add( "opponent", summary.opponent.name );
							SELROZA.Flurry.logEventWithParameters( eventName, parameters, false );
						}
					}
				}
			}
			// Every branch except the store prompt ends by closing the panel and re-enabling the
			// people button.
			this.SlideOut();
			this.peopleButton.isEnabled = true;
		}
	}


	public void OnFacebookButtonPressed ()
	{
		Debug.Log("OnFacebookButtonPressed");
		if (cloudClient.HadError()) {
			// A failed request is dropped from the queue before a log-in or log-out is attempted.
			cloudClient.ClearRequestList();
		}

		// A null or empty pseudo counts as logged out, as in GetGamesList.
		if (!string.IsNullOrEmpty(gameController.localPlayer.pseudo)) {

			// The list is rebuilt at once after logging out.
			cloudClient.LogOutFromFacebook();
			ReloadList();

		} else if (!cloudClient.IsBusy()) {

			Debug.Log("OnFacebookButtonPressed: open");
			gameController.findFriendsPanel.Open();
		} else {
			Debug.Log("OnFacebookButtonPressed: cloudClient is busy");
		}
	}

	public void OnLocalGameButtonPressed ()
	{
		// Builds the same local-game identity and sentinel summary as GetGamesList, then opens the
		// challenge panel for it.
		Identity localGameIdentity = new Identity( Localization.Localize("GamesList_LocalGame"), "l", "localgame", PlayerType.Local, 1);
		GameSummary summary = new GameSummary();
		summary.matchID = "_localgame";
		summary.opponent = localGameIdentity;
		summary.state = GameState.NotPlaying;
		
			GameObject panelObject = CameraBehaviour.instance.IsPortrait() ?
										this.challengeFriendsPhonePanelPrefab : this.challengeFriendsTabletPanelPrefab;
							this.gameController.challengeFriendPanel = NGUITools.AddChild( this.gameController.centreAnchor.gameObject, panelObject ).GetComponent<ChallengeFriendPanelBehaviour>();
							this.gameController.challengeFriendPanel.Open( summary );

		this.SlideOut();
		this.peopleButton.isEnabled = true;
	}

	public void OnInviteFriendsButtonPressed ( GameObject a_buttonObject )
	{
		UIButton btn = a_buttonObject.GetComponent<UIButton>();
		if (btn!=null) {
			// The pressed button is disabled; nothing in this handler enables it again.
			btn.isEnabled = false;
		}
		List<string> friendList = new List<string>();
		// Only friends with a Facebook ID are passed to the request dialog.
		foreach ( Identity friend in this.gameController.cloudClient.friendSet ) {
			if ( ! string.IsNullOrEmpty(friend.facebookID) ) {
				friendList.Add( friend.facebookID );
			}
		}


		string title = Localization.Localize( "InviteFriends_Title");
		string message = Localization.Localize( "InviteFriends_Message");
		List<string> platformList = new List<string>() { "iOS", "Android" };

		Dictionary<string, object> facebookRequests = SELROZA.Exoset.GetBranchAsDictionary("FacebookRequests");
		// Title and message default to localized strings. A config entry replaces each with the
		// version for the current language, or the "en" version if that language is absent.
		if (facebookRequests.ContainsKey("title")) {
			Dictionary<string, object> dic = facebookRequests["title"] as Dictionary<string, object>;
			if (dic.ContainsKey(Localization.instance.currentISOLanguage)) {
				title = dic[Localization.instance.currentISOLanguage] as string;
			} else {
				title = dic["en"] as string;
			}
		}
		if (facebookRequests.ContainsKey("message")) {
			Dictionary<string, object> dic = facebookRequests["message"] as Dictionary<string, object>;
			if (dic.ContainsKey(Localization.instance.currentISOLanguage)) {
				message = dic[Localization.instance.currentISOLanguage] as string;
			} else {
				message = dic["en"] as string;
			}
		}
		// Any configured platformList replaces the default iOS and Android list completely.
		if (facebookRequests.ContainsKey("platformList")) {
			platformList.Clear();
			List<object> list = facebookRequests["platformList"] as List<object>;
			foreach (var s in list) {
				platformList.Add(s as string);
			}
		}
		
		
		SELROZA.ZalvaRa.ShowFacebookRequestDialog( friendList, title, message, platformList );
	}

	void OnUnlockSlotsButtonPressed ()
	{
		// Closes the panel before the menu window opens its store sub-menu.
		this.SlideOut();
		this.peopleButton.isEnabled = true;
		this.gameController.menuWindowBehaviour.SlideInStoreSubMenu(false);
	}

	void OnDisabledFriendPressed (GameObject a_object)
	{
		// Locked friends get the same store prompt as OnEntryButtonPressed, answered in
		// OnGoToStorePressed.
		this.gameController.alertPanel.Open( this.gameObject, "OnGoToStorePressed", Localization.Localize("UnlockSlots_Title"), Localization.Localize("UnlockSlots_Text"), Localization.Localize("Alert_Yes"), Localization.Localize("Alert_No") );
	}

	void OnGoToStorePressed (AlertPanelBehaviour a_alertPanel)
	{
		// Only button index 0 acts. Both callers pass the labels as Alert_Yes then Alert_No.
		if ( a_alertPanel.buttonPressed == 0 ) {
			this.OnOutsideButtonPressed();
			this.gameController.openStore();
		}
	}

	void OnNetworkErrorButtonPressed () {
		// Retries the first queued request. The list is rebuilt straight away, so the error row
		// appears only if HadError is still true at that moment.
		this.gameController.cloudClient.ExecuteFirstRequest();
		ReloadList();
	}

	public void CheckForUpdates ()
	{
		// The previous value lets the notify sound play only when updates go from none to some,
		// not on every check.
		bool oldHasUpdates = this.hasUpdates; // if set, flag to show new game sfx

		this.hasUpdates = false;

		int gameUpdateCount = 0;
		for ( int i = 0; i < this.gameController.gameSummaryList.Count; i++ ) {
			// ignore current local game
			if ( i != this.gameController.currentGameIndex ) {

				GameSummary summary = this.gameController.gameSummaryList[i];

				if ( summary != null && summary.matchID != null ) {
					if ( summary.hasUnseenMoves || summary.hasReceivedNudge ) {
						// Only current games with unseen moves or a nudge count. With three such
						// games, one of them the current game, the badge becomes 2.
						if ( summary.state.IsCurrent() ) {
							this.hasUpdates = true;
							gameUpdateCount ++;
						}
					}
				}
			}
		}

		UISprite spr = this.peopleButton.transform.Find("Background").GetComponent<UISprite>();

		if ( !oldHasUpdates && this.hasUpdates ) {
			this.gameController.audio.PlayOneShot( this.notifySound, NGUITools.soundVolume );
		}

		// The application badge is set to the count on every call, including 0.
		SELROZA.ZalvaRa.SetApplicationBadge( gameUpdateCount );
	}

	/// <summary>
	/// Keys of the section dictionary; each maps to a heading in PopulateList, and LogOut has an
	/// empty one.
	/// </summary>
	private enum GamesListGroup {
		Playing = 0,
		GameOver = 1,
		Challenges = 2,
		Friends = 3,
		Vikings = 4,
		Local = 5,
		Tutorial = 6,
		LogOut = 7,
	}
}
