/*
 * Runs a turn-based tile-placing board game as one Unity component: startup restores saved state,
 * a list of game summaries holds one slot per game, and the open game moves through a PlayState
 * machine that Update advances each frame. Local moves come from OnPress, OnDrag and the tray's
 * TileLanded callback, AI moves are polled until the AI finishes, and remote moves arrive through
 * ReceiveCloudMatchData, which merges them into the stored model. PlaceTile, the line and
 * highlight animations and EndMove advance each turn, and GameJustFinished and GameOver settle
 * results, rank, statistics and the end-of-game buttons. The methods share gameModel,
 * currentGameIndex, gameSummaryList, playState and tray, and most saves are only flagged on
 * DataStorage during the frame and written in LateUpdate. Each game gets its own tray instance
 * that slides in with iTween while the previous one slides out.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Mijnlieff.Model;
using Mijnlieff.Model.AI;
using SELROZA.AppStore;

using MiniJSON;

public class GameController : MonoBehaviour, Mijnlieff.Controller.IGameController
{
	// Public vars
	public int				currentPlayerRank;
	/// <summary>
	/// Identity of the person on this device; loaded in Start or created there, and compared by
	/// pseudo against the players of received matches to decide which side is local and which is
	/// remote.
	/// </summary>
	public Identity			localPlayer;
	public string			deviceGameCenterID;

	// Model
	public GameModel		gameModel;
	public TutorialHelper	tutorialHelper;
	public LearningModel	learningModel;
	public StatisticsModel	statisticsModel;
	/// <summary>
	/// One entry per game slot. The slot index doubles as the DataStorage model key and as the tray
	/// name suffix. A slot can hold null, for a game spliced out from the middle, or a summary
	/// marked Deleted; GetNewSummaryIndex reuses both kinds.
	/// </summary>
	public List<GameSummary> gameSummaryList = new List<GameSummary>();
	public ChatModel chatModel;

	// GameObjects
	public int				currentGameIndex = -1;
	public TrayBehaviour	tray;
	/// <summary>
	/// Tray that is sliding off screen while a new one slides in; FinishedSlidingTray destroys it,
	/// and the tray methods destroy any leftover one before replacing it.
	/// </summary>
	public TrayBehaviour	oldTray;
	/// <summary>
	/// Replaced by LoadTrayPrefab with the prefab of the chosen tile set; every tray built by
	/// CreateTrayForCurrentGame is instantiated from it.
	/// </summary>
	public TrayBehaviour	trayPrefab;
	public CameraBehaviour	mainCamera;
	public UIAnchor			centreAnchor;
	public UIAnchor			bottomAnchor;
	public StatusPanelBehaviour	statusPanel;
	public StatusLabelBehaviour	statusLabel;
	public ScoresPanelBehaviour	scoresPanel;
	public SELROZA.AchievementManager achievementManager;
	public SELROZA.MessageManager messageManager;
	public SELROZA.AppStore.AppStore appStore;
	public GamesWindowBehaviour gamesWindowBehaviour;
	public MenuWindowBehaviour menuWindowBehaviour;
	public CloudClientBehaviour	cloudClient;
	public NotificationPanelBehaviour notificationPanel;
	public AlertPanelBehaviour alertPanel;
	public RatePanelBehaviour ratePanel;
	public UIImageButton skipButton;
	public VikingIntroPanelBehaviour vikingIntroPanel;
	public FindFriendsPanelBehaviour findFriendsPanel;
	public ChallengeFriendPanelBehaviour challengeFriendPanel;
	public AlertPanelBaseBehaviour	networkBlockingPanel;
	public RematchPanelBehaviour	rematchPanel;
	public ChatChooserBehaviour		chatChooserPanel;
	public ChatBubbleBehaviour		chatBubblePanel;
	public LightsBehaviour lightsBehaviour;
	public UIPanel loadingGraphicsPanel;
	public GameObject rematchPhonePanelPrefab;
	public GameObject tutorialLabelPortraitPrefab;
	public GameObject tutorialLabelLandscapePrefab;
	public GameObject[] chatChooserPanelPrefab;
	public GameObject[] chatBubblePanelPrefab;
	public BackgroundBehaviour currentBackground;
	public CameraMovement cameraMovement;

	// Audio
	public AudioClip lineSound;
	public AudioClip blockSound;
	public AudioClip winSound;
	public AudioClip drawSound;
	public AudioClip loseSound;
	public AudioClip purchaseSound;
	/// <summary>
	/// Three sources on this GameObject, tuned in Awake so that successive scored lines in one move
	/// cycle through a root note, a third and a fifth.
	/// </summary>
	private AudioSource[] audioSources;
	
	// Private vars
	public PlayState playState;
	/// <summary>
	/// Last state whose entry actions OnNewState has run. Update compares it with playState to
	/// detect a change, so setting it to PlayState.None forces the next state's entry actions to
	/// run even if the state is the same as before.
	/// </summary>
	public PlayState oldState;
	/// <summary>
	/// Squares the current player may use, filled by SetValidMoves; IsValidMove scans it while a
	/// tile is dragged.
	/// </summary>
	List<GridCoordinate> validMoveList = null;
	/// <summary>
	/// Lines completed by the last placement, as returned by the model; HighlightALine removes one
	/// per step until it is empty.
	/// </summary>
	List<GridCoordinate[]> lineList = null;
	/// <summary>
	/// Counts line sounds played so far, so each one takes the next of the three tuned audio
	/// sources.
	/// </summary>
	int	lineIndex = 0;
	public bool inLocalGame;

	float stateTimeout = 0f; // is set to wait before continuing to next state or event
	float timeIntoState	= 0f; // amount of time spend in the current state (is reset when state change occurs)
	/// <summary>
	/// Set when a win against an AI opponent of the player's own rank raises the rank;
	/// ShowGameOverButtons reads it once to offer rematch plus challenge and then clears it.
	/// </summary>
	bool justIncreasedRank = false;
	/// <summary>
	/// Prefix inserted into the status localization keys: "Short_" in portrait, empty otherwise, so
	/// a narrow screen uses shorter texts.
	/// </summary>
	string statusStyle;
	public int winsUntilRate = -1; // set from the Exoset parameters in SetupRateValues
	/// <summary>
	/// True from CreateTrayForCurrentGame until FinishedSlidingTray runs; while it is true Update
	/// does not advance the game state.
	/// </summary>
	public bool trayIsSliding = false;
	public bool loadingScreenIsFading;

	/// <summary>
	/// Squares still to be lit one by one after a move. SetUpAnimatedHighlights assigns it the same
	/// list object as validMoveList, so removing entries here shrinks that list too until
	/// SetValidMoves replaces it at the next StartMove.
	/// </summary>
	private List<GridCoordinate> animatedHighlightList;

	/// <summary>
	/// Facebook IDs that invites have been sent to, kept without duplicates; its size is compared
	/// with the unlock thresholds in OnFacebookRequestSent.
	/// </summary>
	public List<string> invitedFacebookFriendsList = new List<string>();

	//framerate adjustment
	public int maxTargetFrameRate = 30;
	public int minTargetFrameRate = 5;
	/// <summary>
	/// Stepped down by one per AdjustTargetFrameRate call while the game idles and reset to
	/// maxTargetFrameRate on any activity.
	/// </summary>
	public int targetFrameRate = 30;
	/// <summary>
	/// Seconds spent in an idle state, summed by AdjustTargetFrameRate and reset to zero whenever
	/// full frame rate is needed.
	/// </summary>
	public float timeIdle = 0f;

	// Nudges
	private int firstNudgeDelayMinutes = 60;
	/// <summary>
	/// Minutes after the last nudge sent before another one is offered; 1440 minutes is 24 hours.
	/// </summary>
	private int subsequentNudgeDelayMinutes = 1440;
	/// <summary>
	/// Local time from which the nudge button may appear; DateTime.MaxValue keeps it hidden because
	/// the elapsed time stays negative.
	/// </summary>
	private DateTime nudgeDate = DateTime.MaxValue;

	/// <summary>
	/// Copied into localPlayer.capabilities in Start; other code tests capabilities with string
	/// Contains, so each capability counts as present if it occurs anywhere in this string.
	/// </summary>
	public string capabilities {
		get {
			return "n1"; //n=nudge, 1=can receive chat version 1
		}
	}
	
	/// <summary>
	/// Runs before Start: sets application parameters, loads the base and overlay parameter assets,
	/// creates the achievement manager, reads the store and nudge branches, tunes the audio sources
	/// and loads the theme. LoadCurrentTheme comes last because it reads the parameter root that
	/// Exoset.Load prepares.
	/// </summary>
	private void Awake()
	{      
		SELROZA.ApplicationParameters.pkName     = "mijnlieff";
		SELROZA.ApplicationParameters.exosetPassword = "EXOSET_PASSWORD";
		SELROZA.ApplicationParameters.appStorePrefix = "com.lannelor.mijnlieff.";
		SELROZA.ZalvaRa.TestFlightTakeOff("TESTFLIGHT_APP_TOKEN");

		// Set before anything else because Start reads fields such as localPlayer, statisticsModel
		// and gameModel right after DataStorage loads report success, without assigning them
		// itself on that path.
		DataStorage.gameController = this;

		TextAsset baseParams = Resources.Load("Exoset/base") as TextAsset;
		SELROZA.Exoset.SetBaseTextAsset(baseParams);

		TextAsset overlayParams = Resources.Load("Exoset/overlay-android") as TextAsset;
		SELROZA.Exoset.SetOverlayTextAsset(overlayParams);

		SELROZA.Exoset.Load();

		achievementManager = new SELROZA.AchievementManager();
		// Left null here so that Start creates and starts the manager with the documents path.
		messageManager = null;

		//android only
		try{
			Dictionary<string, object> branch = SELROZA.Exoset.GetBranchAsDictionary("AppStore");
			string tempStore = branch["store"] as string;
			if(tempStore !=null){
				SELROZA.ApplicationParameters.store = tempStore;
				}
		}
		catch(Exception){
			SELROZA.ZalvaRa.LogError("Failed to find which Android AppStore to use.");
			SELROZA.ApplicationParameters.store = "Unknown";
		}
		//Delays before the Nudge Button appears once matches are out of date
		GetNudgeDelaysFromExoset();
	    
	    // NGUI sends touches that hit no UI widget to the fall-through object, which is how
	    // OnPress and OnDrag on this component receive board input.
	    UICamera.fallThrough = gameObject;

	    // Awake indexes three sources, so the GameObject needs at least three AudioSource
	    // components.
	    audioSources = GetComponents<AudioSource>();
		
		// In equal temperament a shift of n semitones multiplies pitch by 2^(n/12): about 1.26 for
		// four semitones and 1.50 for seven.
		audioSources[0].pitch = 1f;
		audioSources[1].pitch = Mathf.Pow(2f, 4f / 12f); // Major third = 4 semitones
		audioSources[2].pitch = Mathf.Pow(2f, 7f / 12f); // Perfect fifth = 7 semitones
		
		SELROZA.Flurry.startSession("FLURRY_API_KEY");
		
		SELROZA.FacebookPictureMap.SetGameController(this);

		AudioListener.volume = NGUITools.soundVolume;

		LoadCurrentTheme();
	}
	
	/// <summary>
	/// Restores saved state in a fixed order: language, messages, chat, store, statistics, local
	/// player, achievements and summaries, then the open game, the tutorial or the games list. Each
	/// block is timed with the stopwatch for the debug log.
	/// </summary>
	private void Start()
	{
		System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
		sw.Start();
		
		// retrieve and set language
		if(Localization.instance != null)
		{
			string overrideLanguage = PlayerPrefs.GetString("_OverrideLanguage");
			string systemLanguage = Application.systemLanguage.ToString();
			// GetString returns an empty string when the override key was never stored, so the
			// system language is used unless an override was saved.
			Localization.instance.currentLanguage = (overrideLanguage.Equals(string.Empty)) ? systemLanguage : overrideLanguage;
			Debug.Log("Language set to : " + Localization.instance.currentLanguage + " (System Language : " + systemLanguage + " - Override Language : " + overrideLanguage + ")");

			string gameEvent = "Localization";
			Dictionary<string, string> gameEventParams = new Dictionary<string, string>();
			gameEventParams.Add("Language", Localization.instance.currentLanguage);
			SELROZA.Flurry.logEventWithParameters(gameEvent, gameEventParams, false);
		}
		
		if(messageManager == null)
		{
			messageManager = new SELROZA.MessageManager();
			messageManager.Start(SELROZA.ZalvaRa.GetDocumentsPath());
		}

		chatModel = new ChatModel();
		chatModel.Start();
		
		appStore = new SELROZA.AppStore.NativeAppStore();
		
		// Adverts are enabled unless the "noads" product has been bought.
		if(!appStore.HasPurchasedProduct("noads"))
		{
			CameraBehaviour.instance.EnableAdvert();
		}
		
		statusStyle = (mainCamera.IsPortrait()) ? "Short_" : string.Empty;
		
		playState = PlayState.WaitingToPlay;
		
		// Rank stored in PlayerPrefs; it is merged into the saved player below or used for a new
		// player.
		int playerRank = PlayerPrefs.GetInt("playerRank", 0);
		Debug.Log("GameController.Start: after get playerRank: time=" + sw.Elapsed);
		
		sw.Reset(); sw.Start();
		if(!DataStorage.LoadStatisticsModel())
		{
			statisticsModel = new StatisticsModel();
		}
		Debug.Log("GameController.Start: LoadStatisticsModel: time=" + sw.Elapsed);
		
		sw.Reset(); sw.Start();
		
		DataStorage.LoadInvitedFacebookFriendsList();
		
		if(DataStorage.LoadLocalPlayer()) 
		{
			SELROZA.FacebookPictureMap.LoadImage(localPlayer);
			
			// If we've been using PlayerPrefs for the local rank
			if(playerRank > localPlayer.rank)
			{
				// The saved player had a lower rank than PlayerPrefs, so the higher one is kept,
				// the old key is removed and the player is saved, making this migration run only
				// once.
				localPlayer.rank = playerRank;
				PlayerPrefs.DeleteKey("playerRank");
				DataStorage.SaveLocalPlayer();
			}
		}
		else 
		{
			// No saved player: a placeholder identity is built, keeping any rank found in
			// PlayerPrefs.
			localPlayer = new Identity("Player", "p", "player", PlayerType.Local, playerRank);
		}
		localPlayer.capabilities = this.capabilities;
		
		//if we don't have an existing gameCenter ID, on this next launch we should authenticate to get one
		if(localPlayer.pseudo == null || localPlayer.gamecenterID == null)
		{
			// Authentication is requested while either the pseudo or the gamecenterID is still
			// unknown.
			SELROZA.ZalvaRa.AuthenticateGameCenterUser();
		}

		Debug.Log("GameController.Start: LoadLocalPlayer etc: time=" + sw.Elapsed);
		
		sw.Reset(); sw.Start();
		if(statusLabel != null) statusLabel.Clear();
		
		DataStorage.LoadAchievements();
		Debug.Log("GameController.Start: LoadAchievements etc: time=" + sw.Elapsed);
		
		sw.Reset(); sw.Start();
		
		DataStorage.LoadSummaries();
		Debug.Log("GameController.Start: LoadSummaries etc: time=" + sw.Elapsed);
		
		sw.Reset(); sw.Start();
		// A throwaway 4x4 grid only places the camera while nothing is loaded; InitGameScene later
		// aims it at the real grid.
		GridModel loadingGrid = new GridModel(4, 4);
		mainCamera.SetCameraRigToViewGame(loadingGrid, TileColour.Light, false);
		
		// LoadGame fails for a negative index, so when no game is restored the tutorial or the
		// games list is shown instead.
		if(LoadGame(currentGameIndex))
		{
			DataStorage.LoadTutorialHelper();

			// If we are a new player, show the skip button
			if(localPlayer.rank == 0 && gameModel.Opponent.rank == 0) 
			{
				// Both ranks 0 identifies the tutorial game, which hides the people and menu
				// buttons and shows the skip button.
				ShowSkipButton();
			}
	        // Lights are dimmed while waiting for a remote player and full otherwise.
	        LightsBehaviour.LightingLevel lighting =
				(gameModel.CurrentPlayer.type == PlayerType.Remote) ?
				LightsBehaviour.LightingLevel.Waiting :
				LightsBehaviour.LightingLevel.Full;
	        lightsBehaviour.SetLevel(lighting, true);
	    }
	    else
		{
			if(localPlayer.rank == 0)
			{
				// A rank of 0 means the tutorial has not been finished, so it is started rather
				// than opening the games list.
				DisplayTutorial();
			}
			else
			{
				// no game! open the games list
				StartCoroutine(DelayedOpenGamesPanel());
			}
	    }

	    // Fades the loading screen out once everything above is set up.
	    FadeLoadingGraphics();
		SetupRateValues();
		
		Debug.Log("GameController.Start: LoadGame etc: " + sw.Elapsed);
	}

	/// <summary>
	/// Half-second delay before the games window slides in at startup.
	/// </summary>
	private IEnumerator DelayedOpenGamesPanel()
	{
		yield return new WaitForSeconds(0.5f);
		gamesWindowBehaviour.SlideIn();
	}
	
	/// <summary>
	/// Chat panels are created on demand and set to null when finished, so a null panel counts as
	/// closed.
	/// </summary>
	private bool PanelIsClosedOrNull(AlertPanelBaseBehaviour panel)
	{
		return panel == null || panel.state == PanelState.Closed;
	}
	
	/// <summary>
	/// Update is called once per frame
	/// </summary>
	private void Update()
	{
		// Exoset update
		SELROZA.Exoset.Update(this);
		
		// Message fetcher update
		SELROZA.MessageFetcher.Update(this);
		
		//Use new exoset if appropriate and stored
		if(gamesWindowBehaviour.IsOpen == false && menuWindowBehaviour.panelState == PanelState.Closed)
		{
			// Pending parameters are switched on only while neither the games window nor the menu
			// is open, so values do not change under a visible panel; nudge delays are then read
			// again.
			if(SELROZA.Exoset.HasPendingNetworkParameters())
			{
				SELROZA.ZalvaRa.LogInfo("Enabling network Exoset parameters");
				SELROZA.Exoset.EnableNetworkParameters();
				//If different, update nudge delay values
				GetNudgeDelaysFromExoset();
			}
		}
		
		// Show or hide network blocking overlay
		bool isBlocking =
			(cloudClient.IsBlocking() && !cloudClient.HadError()) ||
			((appStore != null) && (appStore.storeState == AppStore.StoreState.BuyingProducts));
		
		//if a game is open, check the state of the game, and update it if appropriate
		if(gamesWindowBehaviour.panelState == PanelState.Closed &&
			menuWindowBehaviour.panelState == PanelState.Closed &&
			!isBlocking &&
			!trayIsSliding &&
			currentGameIndex >= 0 && currentGameIndex < gameSummaryList.Count &&
			!alertPanel.IsOpen() &&
			PanelIsClosedOrNull(chatChooserPanel) &&
			PanelIsClosedOrNull(chatBubblePanel)
			)
		{
			// The state machine runs only when no window, alert, chat panel, network block or tray
			// slide is in the way and currentGameIndex lies inside the list. If the open slot is
			// null or Deleted, the game is removed instead of being updated.
			if(gameSummaryList[currentGameIndex] == null || gameSummaryList[currentGameIndex].state == GameState.Deleted)
			{
				DeleteGame(currentGameIndex, false, false);
			}
			else
			{
				// capturedState is the state this frame began with. OnNewState may change
				// playState (WaitingForAIPlayerToStart moves straight to RunningAI), and storing
				// the captured value as oldState makes that follow-on change count as new on the
				// next frame.
				PlayState capturedState = playState;
				if(oldState != playState)
				{
					// When the tutorial holds a state back, oldState is not advanced, so the
					// change is retried each frame until allowed while UpdateState still runs for
					// the captured state.
					if(tutorialHelper == null || tutorialHelper.IsNewStateAllowed(playState))
					{
						OnNewState(playState, oldState);
						oldState = capturedState;
					}
				}
				
				UpdateState(capturedState);
			}
		}
		
		// The blocking overlay follows isBlocking: open while the cloud client blocks without
		// error or a purchase is in progress, closed otherwise.
		if(isBlocking && !networkBlockingPanel.IsOpen())
		{
			networkBlockingPanel.Open();
		}
		else if(isBlocking == false && networkBlockingPanel.IsOpen())
		{
			networkBlockingPanel.Close();
		}
		
		// Each changed object is saved in the frame in which its change flag is seen.
		if(achievementManager != null && achievementManager.hasChanged)
		{
			DataStorage.SaveAchievements();
		}
		
		if(LearningModel.hasChanged)
		{
			DataStorage.SaveLearningModel();
		}
		
		// Saving the store also flags preferences and cloud player data so both are written in
		// LateUpdate.
		if(appStore != null && appStore.hasChanged)
		{
			appStore.Save();
			DataStorage.needToSavePrefs = true;
			DataStorage.needToWriteCloudPlayerData = true;
		}
		
		// The back key closes only the topmost open panel per press, in the order checked below;
		// with nothing open the application quits.
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			SELROZA.ZalvaRa.LogDebug("Escape detected");

		    if(alertPanel.IsOpen())
		    {
		        SELROZA.ZalvaRa.LogDebug("AlertPanel.IsOpen()");
				alertPanel.Close();
		    }
		    else if(vikingIntroPanel.IsOpen)
		    {
		    	SELROZA.ZalvaRa.LogDebug("vikingIntroPanel.IsOpen");
		    	vikingIntroPanel.OnBackPressed();
		    }
		    else if(challengeFriendPanel != null && challengeFriendPanel.IsOpen())
			{
		        SELROZA.ZalvaRa.LogDebug("challengeFriendPanel != null && challengeFriendPanel.IsOpen()");
				challengeFriendPanel.Close();
			}
		    else if(findFriendsPanel != null && findFriendsPanel.IsOpen())
		    {
		        SELROZA.ZalvaRa.LogDebug("findFriendsPanel != null && findFriendsPanel.IsOpen()");
		    	findFriendsPanel.OnCancelPressed();
		    }
		    else if(ratePanel.IsOpen())
		    {
		        SELROZA.ZalvaRa.LogDebug("ratePanel.IsOpen()");
		    	// Dismissing the rate panel with back is treated as a request to be reminded
		    	// later: the win counter restarts from the winsBeforeNextReminder parameter.
		    	resetRate() ;
		    }
			else if(gamesWindowBehaviour.IsOpen ==true)
			{
		        SELROZA.ZalvaRa.LogDebug("gamesWindowBehaviour.IsOpen");
				gamesWindowBehaviour.SlideOut();
			}
			else if (menuWindowBehaviour.submenuPanelState == PanelState.Open)
			{
		        SELROZA.ZalvaRa.LogDebug("menuWindowBehaviour.submenuPanelState == PanelState.Open");
				menuWindowBehaviour.OnSubmenuBack();
			}
			else if (menuWindowBehaviour.panelState == PanelState.Open)
			{
		        SELROZA.ZalvaRa.LogDebug("menuWindowBehaviour.panelState == PanelState.Open");
				menuWindowBehaviour.SlideOutMainMenu();
			}
			else
			{
		        SELROZA.ZalvaRa.LogDebug("Application.Quit()");
				Application.Quit();
			}
		}	
	}
	
	/// <summary>
	/// Runs after every Update, so any number of save flags set during a frame leads to at most one
	/// write of each kind.
	/// </summary>
	private void LateUpdate()
	{
		DataStorage.SaveSummariesIfNeeded();
		DataStorage.WriteCloudPlayerDataIfNeeded();
		DataStorage.SavePrefsIfNeeded();

		//adjust low parts framerate
		AdjustTargetFrameRate();

	}
	
	/// <summary>
	/// Calls AdjustTargetFrameRate too; each call can lower the target by one and adds
	/// Time.deltaTime, which inside FixedUpdate is the fixed timestep.
	/// </summary>
	private void FixedUpdate()
	{
		//adjust high parts framerate 
		AdjustTargetFrameRate();
	}
	
	//based on what is happenning in game, use the most capable framerate, or the energy saving one!
	private void AdjustTargetFrameRate()
	{

		//use a lower framerate if we are not doing anything
		if (	playState == PlayState.RunningAI ||
				playState == PlayState.WaitingForAIPlayerToStart ||
				playState ==  PlayState.GameOverShown ||
				playState ==  PlayState.WaitingForRemotePlayer ||
				playState ==  PlayState.ChoosingTile ||
		    	gameObject == null
				)
		{
			// In these waiting states idle time accumulates. The target falls by one per call to
			// 20 once a second has passed, then to minTargetFrameRate after five seconds. Example
			// with maximum 30 and minimum 5: about ten calls after 1 s bring it to 20, where it
			// holds until 5 s, and it then falls to 5.
			timeIdle += Time.deltaTime;
			if(	(targetFrameRate > 20 && timeIdle > 1.0f) ||
				(targetFrameRate > minTargetFrameRate && timeIdle > 5.0f) 
				)
			{
				targetFrameRate -=1; 
			}
		}
		else
		{
			// Any other state restores the maximum frame rate at once and restarts the idle timer.
			targetFrameRate = maxTargetFrameRate;
			timeIdle = 0f;
		}
		//Go to maximum framerate to enable smooth running at 30/60Hz
		if(	gamesWindowBehaviour.panelState.IsMoving() ||
			(gamesWindowBehaviour.panelState == PanelState.Open && this.HasGameWithNudgeReceived()) ||
			menuWindowBehaviour.panelState.IsMoving() ||
			menuWindowBehaviour.submenuPanelState.IsMoving() ||
			( vikingIntroPanel!=null && vikingIntroPanel.panelState.IsMoving() ) ||
			( rematchPanel!=null && rematchPanel.state.IsMoving() ) ||
			findFriendsPanel.state.IsMoving() ||
			notificationPanel.IsMoving() ||
			loadingScreenIsFading ||
			cameraMovement.IsMoving() ||
			statusLabel.isInTransition ||
			Input.touchCount > 0 ||
			Input.GetMouseButton(0) ||
			networkBlockingPanel.IsOpen()||
			( chatChooserPanel!=null && chatChooserPanel.IsOpen() ) ||
			( chatBubblePanel!=null && chatBubblePanel.IsOpen() )
			)
		{
			// Moving panels, camera motion, touches, mouse presses and open overlays override the
			// idle reduction so these run at maxTargetFrameRate.
			targetFrameRate = maxTargetFrameRate;
			timeIdle = 0f;
		}

		// Application.targetFrameRate is written only when the value changes.
		if(targetFrameRate != Application.targetFrameRate)
		{
			Application.targetFrameRate = targetFrameRate;
		}
	} 	
		
	/// <summary>
	/// Handles the list of Facebook IDs that an invite request was sent to
	/// </summary>
	private void OnFacebookRequestSent(string facebookIDList)
	{
		// The invite button is re-enabled whether the invite was sent or cancelled.
		if(gamesWindowBehaviour.inviteButton != null)
		{
			SELROZA.ZalvaRa.LogInfo("Re-enabling Invite button");
			gamesWindowBehaviour.inviteButton.isEnabled = true;
		}
		else
		{
			SELROZA.ZalvaRa.LogWarning("Unable to re-enable Invite button");
		}
		
		if(string.IsNullOrEmpty(facebookIDList))
		{
			// Invite was cancelled
			return;
		}
		
		// IDs arrive comma separated. Each ID not yet stored is appended: with "a,b" received and
		// "b" already known, only "a" is added and listChanged becomes true.
		string[] fbIDListParts = facebookIDList.Split(',');
		
		// Remember newly invited friends
		bool listChanged = false;
		foreach(string id in fbIDListParts)
		{
			if(!invitedFacebookFriendsList.Contains(id))
			{
				invitedFacebookFriendsList.Add(id);
				listChanged = true;
			}
		}
		
		// The list is saved even when nothing new was added.
		DataStorage.SaveInvitedFacebookFriendsList();

		string gameEvent = "FacebookInvitesShown";
		Dictionary<string, string> gameEventParams = new Dictionary<string, string>();
		// friendCount counts every ID in this request, including friends invited before.
		gameEventParams.Add("friendCount", fbIDListParts.Length.ToString());
		SELROZA.Flurry.logEventWithParameters(gameEvent, gameEventParams, false);
		
		if(listChanged)
		{
			// newlen is the total invited so far across all requests. Parsed JSON integers are
			// boxed as long, hence the cast through long before int.
			int newlen = invitedFacebookFriendsList.Count;
			Dictionary<string, object> o = SELROZA.Exoset.GetBranchAsDictionary("FacebookRequests");
			int toUnlockBackgrounds = (int)(long)o["ToUnlockBackgrounds"];
			int toUnlockTileSets = (int)(long)o["ToUnlockTileSets"];
			
			AppStore.Product backgroundsProduct = appStore.GetProduct("backgrounds");
			AppStore.Product tilesetsProduct = appStore.GetProduct("themes");
			bool purchasedBackgrounds = false;
			bool purchasedTilesets = false;
			
			SELROZA.ZalvaRa.Log("SaveInvitedFacebookFriendsList: " +
			            "newlen="+newlen + "; " +
			            "toUnlockBackgrounds="+toUnlockBackgrounds + "; " +
			            "toUnlockTileSets="+toUnlockTileSets);
			SELROZA.ZalvaRa.Log("backgroundsProduct:" + backgroundsProduct);
			SELROZA.ZalvaRa.Log("tilesetsProduct:" + tilesetsProduct);
			
			// Each unlock happens once, since a product already Purchased is skipped. Example:
			// with ToUnlockTileSets 5 and ToUnlockBackgrounds 10, a total of 7 unlocks only the
			// tile sets and selects the tile-set text below.
			if(tilesetsProduct.state != AppStore.PurchaseState.Purchased && newlen >= toUnlockTileSets)
			{
				appStore.MarkProductPurchased(tilesetsProduct);
				purchasedTilesets = true;
			}
			
			if(backgroundsProduct.state != AppStore.PurchaseState.Purchased && newlen >= toUnlockBackgrounds)
			{
				appStore.MarkProductPurchased(backgroundsProduct);
				purchasedBackgrounds = true;
			}
			
			string unlockKey = null;
			if(purchasedBackgrounds && purchasedTilesets)
			{
				unlockKey = "FacebookInvite_UnlockedBoth_Text";
			}
			else if(purchasedTilesets)
			{
				unlockKey = "FacebookInvite_UnlockedTileSets_Text";
			}
			else if(purchasedBackgrounds)
			{
				unlockKey = "FacebookInvite_UnlockedBackgrounds_Text";
			}
			
			SELROZA.ZalvaRa.Log("unlockKey: " + unlockKey);
			
			// The thank-you alert, notification, sound and list reload happen only when at least
			// one product was unlocked in this call.
			if(unlockKey != null)
			{
				alertPanel.Open(
					null,
					null,
					Localization.Localize ("FacebookInvite_Title"),
					Localization.Localize (unlockKey),
					Localization.Localize ("Alert_OK"),
					null);
				
				notificationPanel.DisplayVikingNotification("magnus", Localization.Localize ("FacebookInvite_BigThanks"), 999.0f);
				
				PlayPurchaseSound();
				UpdateGamesWindowList();
			}
		}
	}
	
	/// <summary>
	/// Receives presses that fall through NGUI. A press in ChoosingTile picks up the selected tile
	/// and moves to ChoosingPosition; a release in ChoosingPosition drops the floating tile into
	/// DroppingTile, and TileLanded then decides whether the move stands.
	/// </summary>
	private void OnPress(bool isDown)
	{
		Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		
		if(currentGameIndex >= 0)
		{
			// The tutorial helper sees every press first, but the press is still handled below.
			if(tutorialHelper != null)
			{
				print("OnPress(" + isDown + ") passing to tutorial helper");
				tutorialHelper.OnPress(isDown);
			}
			
			if(playState == PlayState.ChoosingTile && isDown)
			{
				TileBehaviour tappedTile = tray.GetTileAtRay(mouseRay);
				// Only a tile of the current player's colour that is still on the stack can be
				// selected; if nothing is selected, tray.currentTile stays null and the press does
				// nothing.
				if(tappedTile != null && tappedTile.colour == gameModel.CurrentPlayer.tileColour && tappedTile.isOnStack)
				{
					print("OnPress(" + isDown + ") clicked on tile " + tappedTile);
					tray.currentTile = tappedTile;
				}
				
				if(tray.currentTile != null)
				{
					print("OnPress(" + isDown + ") picking up tile");
					tray.PickUpCurrentTile();
					playState = PlayState.ChoosingPosition;
				}
			}
			else if(!isDown && playState == PlayState.ChoosingPosition)
			{
				print ("OnPress(" + isDown + ") dropping tile");
				tray.DropFloatingTile();
				playState = PlayState.DroppingTile;
			}
			else
			{
				print ("OnPress(" + isDown + ") not in active state");
			}
		}
		else
		{
			print ("OnPress(" + isDown + ") no current game");
		}
	}
	
	/// <summary>
	/// While a tile is carried, casts the pointer ray against the board layer first, then the table
	/// layer, to decide where the floating tile hovers; the hoverState set here tells the drop code
	/// what lies under it.
	/// </summary>
	private void OnDrag(Vector2 delta)
	{
		if(currentGameIndex >= 0 && playState == PlayState.ChoosingPosition)
		{
			// Bit masks for layers 8 and 10, which the variable names tie to the board and the
			// table.
			int boardLayerMask = 1 << 8;
			int tableLayerMask = 1 << 10;
			
			Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			
			RaycastHit hitInfo;
			
			if(Physics.Raycast(mouseRay, out hitInfo, 100f, boardLayerMask))
			{
				GridCoordinate hoverTarget = tray.GetCoordinateAtPosition(hitInfo.point);
				// Over a valid square the tile snaps to that square and the cursor shows;
				// otherwise it floats at hoverHeight under the pointer.
				if(hoverTarget.IsValid() && IsValidMove(hoverTarget))
				{
					tray.ShowCursorAt(hoverTarget);
					tray.MoveFloatingTileTo(hoverTarget, false);
					tray.hoverState = TrayBehaviour.HoverState.OverBoard;
				}
				else
				{
					tray.HideCursor();
					
					Vector3 dropPosition = new Vector3(hitInfo.point.x, TrayBehaviour.hoverHeight, hitInfo.point.z);
					tray.SetFloatingTilePosition(dropPosition);
					
					// A point on the board collider outside the grid is reported as OverBoard, not
					// OverInvalidSquare.
					tray.hoverState = (hoverTarget.IsValid())
						? TrayBehaviour.HoverState.OverInvalidSquare
						: TrayBehaviour.HoverState.OverBoard;
				}
			}
			else if(Physics.Raycast(mouseRay, out hitInfo, 100f, tableLayerMask))
			{
				// Over the table the tile just follows the pointer with no cursor shown.
				tray.HideCursor();
				
				Vector3 dropPosition = new Vector3(hitInfo.point.x, TrayBehaviour.hoverHeight, hitInfo.point.z);
				tray.SetFloatingTilePosition(dropPosition);
				
				tray.hoverState = TrayBehaviour.HoverState.OverTable;
			}
			else
			{
				print ("OnDrag(" + delta + ") off tray");
			}
		}
	}
	
	public void OnKey(KeyCode key)
	{
	}
	
	public void OnSkipButtonPressed()
	{
		if(tutorialHelper != null)
		{
			tutorialHelper.OnSkipButtonPressed();
		}
	}
	
	public void OnNotificationButtonPressed()
	{
		if(tutorialHelper != null)
		{
			tutorialHelper.OnNotificationButtonPressed();
		}
	}
	
	/// <summary>
	/// Loads the learning model on first use and creates an empty one if loading fails; later calls
	/// return the same object.
	/// </summary>
	public LearningModel GetLearningModel()
	{
		if(learningModel == null)
		{
			if(!DataStorage.LoadLearningModel())
			{
				learningModel = new LearningModel();
			}
		}
		
		return learningModel;
	}
	
	public SELROZA.AchievementManager GetAchievementManager()
	{
		return achievementManager;
	}
	
	/// <summary>
	/// Against an AI opponent the player has never beaten, the same layout is restarted in the same
	/// way with colours swapped; after a previous win, or against any other opponent, the rematch
	/// panel opens instead.
	/// </summary>
	public void PlayReturnMatch()
	{
		if(gameModel.Opponent != null && gameModel.Opponent.type == PlayerType.AI)
		{
			bool openReturn = false;

			Statistics stats;
			if(statisticsModel.TryGetValue(gameModel.Opponent, out stats))
			{
				// bestResult holds two scores and counts as a win when the first is higher, for
				// example 5 against 3.
				if(stats.bestResult != null && stats.bestResult[0] > stats.bestResult[1])
				{
					// We have won before
					
					openReturn = true;
				}
			}
			
			if(!openReturn)
			{
				// We have never won, switch to the other colour and play on the same layout
				// NOTE: We need this unless we change player colours from per game to per round 
				
				TrayLayout layout = gameModel.grid.trayLayout;
				
				GameModel oldGameModel = gameModel;
				
				// Deletes the first summary against this opponent together with its tray; if that
				// was the open game, currentGameIndex becomes -1 and NewGame below then takes the
				// first free slot.
				DeleteGame(oldGameModel.Opponent, false, false);
				
				// Reverse tile colours for this game
				PlayerModel newPlayer0 = oldGameModel.players[1];
				PlayerModel newPlayer1 = oldGameModel.players[0];
				
		        // The former second player becomes Light and the former first becomes Dark, and
		        // each is initialised again after its colour changes.
		        newPlayer0.tileColour	= TileColour.Light;
				newPlayer0.Initialise();
				
		        newPlayer1.tileColour	= TileColour.Dark;
				newPlayer1.Initialise();
				
		        NewGame(currentGameIndex, newPlayer0, newPlayer1, layout, true);
				
				return;
			}
		}
		
		// A new rematch panel is added under the centre anchor each time this path runs.
		rematchPanel = NGUITools.AddChild(centreAnchor.gameObject, rematchPhonePanelPrefab).GetComponent<RematchPanelBehaviour>();
		rematchPanel.Open();
	}
	
	/// <summary>
	/// Passing -1 lets NewGame pick the first free summary slot.
	/// </summary>
	public void NewGame(PlayerModel player1, PlayerModel player2, TrayLayout layout, bool slideFromRight)
	{
		NewGame(-1, player1, player2, layout, slideFromRight);
	}
	
	/// <summary>
	/// Builds a summary from the player types, stores it in the slot, creates a fresh model and
	/// tray, saves, and sets the first state. player1 becomes model index 0 and player2 index 1.
	/// </summary>
	public void NewGame(int gameIndex, PlayerModel player1, PlayerModel player2, TrayLayout layout, bool slideFromRight)
	{
		currentGameIndex = (gameIndex >= 0) ? gameIndex : GetNewSummaryIndex();
		GameSummary summary = null;
		
		if(player1 == null)
		{
			SELROZA.ZalvaRa.LogError("NewGame: player1 is null");
			SELROZA.Flurry.logError("NewGame", "player1 is null");
			return;
		}
		
		if(player2 == null)
		{
			SELROZA.ZalvaRa.LogError("NewGame: player2 is null");
			SELROZA.Flurry.logError("NewGame", "gameModel is null");
			return;
		}
		
		// Two local players make a pass-and-play summary with a localized placeholder opponent.
		// With one local player the other becomes the summary opponent: ChallengeSent for a remote
		// player, since no cloud match exists yet, and YourTurn for an AI.
		if(player1.type == PlayerType.Local && player2.type == PlayerType.Local)
		{
			summary = new GameSummary();
			summary.opponent = new Identity(Localization.Localize("GamesList_LocalGame"), "l", "localgame", PlayerType.Local, 1);
			summary.state = GameState.InProgress;
		}
		else if(player1.type == PlayerType.Local)
		{
			GameState state = (player2.type == PlayerType.Remote) ? GameState.ChallengeSent : GameState.YourTurn;
			summary = new GameSummary((Identity)player2, state, DateTime.UtcNow, null, false);
		}
		else if(player2.type == PlayerType.Local)
		{
			GameState state = (player1.type == PlayerType.Remote) ? GameState.ChallengeSent : GameState.YourTurn;
			summary = new GameSummary((Identity)player1, state, DateTime.UtcNow, null, false);
		}
		else
		{
			SELROZA.ZalvaRa.LogError("Failed to create summary");
			SELROZA.Flurry.logError("NewGame", "Failed to create summary");
			return;
		}
		
		// An index equal to Count appends; a smaller index overwrites the null or Deleted slot
		// chosen by GetNewSummaryIndex.
		if(currentGameIndex >= gameSummaryList.Count)
		{
			gameSummaryList.Add(summary);
		}
		else
		{
			gameSummaryList[currentGameIndex] = summary;
		}
		
		DataStorage.needToSaveSummaries = true;
		
		InitModel(layout.columns, layout.rows, layout);
		
		if(gameModel == null)
		{
			SELROZA.ZalvaRa.LogError("NewGame: gameModel is null");
			SELROZA.Flurry.logError("NewGame", "gameModel is null");
			return;
		}
		
		gameModel.SetPlayer(0, player1);
		gameModel.SetPlayer(1, player2);
		// Called after the model exists so that SetGameState writes the state to the model as well
		// as the summary.
		SetGameState(summary.state);
		
		// The tray must exist before InitGameScene, which lays the game out on it.
		CreateTrayForCurrentGame(slideFromRight, false);
		InitGameScene();
		DataStorage.SaveModel();
		
		DataStorage.needToSaveSummaries = true;

		if(gameModel.IsTutorial())
		{
			tutorialHelper = new TutorialHelper(this, notificationPanel);
		}
		else
		{
			tutorialHelper = null;
		}
		
		// oldState None makes Update run the entry actions of the first state. Tutorials start in
		// SlidingIn, which UpdateState turns into StartMove on the next frame.
		oldState = PlayState.None;
		playState = gameModel.IsTutorial() ? PlayState.SlidingIn : PlayState.StartMove;
	}
	
	/// <summary>
	/// Returns the first null or Deleted slot, or Count to append. Example: [A, null, B] gives 1;
	/// [A, B] gives 2.
	/// </summary>
	private int GetNewSummaryIndex()
	{
		for(int i = 0; i < gameSummaryList.Count; i++)
		{
			if(gameSummaryList[i] == null || gameSummaryList[i].state == GameState.Deleted)
			{
				return i;
			}
		}
		
		return gameSummaryList.Count;
	}
	
	/// <summary>
	/// First slot whose matchID equals the argument, or -1. A null argument equals any summary
	/// whose matchID is also null.
	/// </summary>
	public int GetSummaryIndexByMatchID(string matchID)
	{
		for(int i = 0; i < gameSummaryList.Count; i++)
		{
			if(gameSummaryList[i] != null && gameSummaryList[i].matchID == matchID)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// The open game returns the live model; any other index is read from storage, so changes to
	/// that copy last only if saved back, as ReceiveChatEmoticon does.
	/// </summary>
	public GameModel GetGameModel(int index)
	{
		if(index >= 0 && index == currentGameIndex)
		{
			return gameModel;
		}
		else if(index >= 0)
		{
			return DataStorage.ReadModel(index);
		}
		
		return null;
	}

	//check all our games, return true if any has received a nudge
	public bool HasGameWithNudgeReceived()
	{
		// Used by AdjustTargetFrameRate to keep full frame rate while the games window is open and
		// a nudge has arrived.
		foreach (GameSummary gs in gameSummaryList)
		{
			if (gs!= null && gs.hasReceivedNudge )
				return true;
		}
		//if we didn't return a nudge, none is received
		return false;
	}
	/// <summary>
	/// After a successful DataStorage.LoadModel the code reads gameModel, so the load must already
	/// have replaced it. A new tray is built, the scene reset and the state machine restarted at
	/// StartMove or GameOver with oldState None. A negative index or a failed load returns false
	/// without touching the scene.
	/// </summary>
	public bool LoadGame(int index, bool animateTray = true)
	{
		if(index >= 0 && DataStorage.LoadModel(index))
		{
			print("Model loaded");
			
			// This match might have been created before we had requested the playerID list
			if(gameModel.matchID != null && gameModel.Player == null)
			{
				SELROZA.ZalvaRa.LogError("Warning: match " + gameModel.matchID + " has no player [" + gameModel.players[0] + ","+ gameModel.players[1] + "]");
				
				string gameEvent = "Match had no local player";
				Dictionary<string, string> gameEventParams = new Dictionary<string, string>();
				gameEventParams.Add("match", gameModel.matchID);
				gameEventParams.Add("player1", gameModel.players[0].ToString());
				gameEventParams.Add("player2", gameModel.players[1].ToString());
				SELROZA.Flurry.logEventWithParameters(gameEvent, gameEventParams, false);
			}
			
			CreateTrayForCurrentGame(animateTray, false);
			InitGameScene();
			
			oldState = PlayState.None;
			// A finished game re-enters GameOver, which redraws the result; GameJustFinished is
			// not called on this path, so statistics and rank are not counted again.
			playState = (gameModel.state.IsGameOver()) ? PlayState.GameOver : PlayState.StartMove;
			
			if(playState == PlayState.GameOver)
			{
				print("Game Over!!!");
			}
			
			if(gameModel.IsTutorial())
			{
				tutorialHelper = new TutorialHelper(this, notificationPanel);
			}
			else
			{
				tutorialHelper = null;
			}
			
			return true;
		}
		else
		{
			print ("Failed to load model");
		}
		
		return false;
	}
	
	/// <summary>
	/// Picks which game against this opponent to open: first the newest finished remote game with
	/// unseen moves, then the newest game still being played, then the newest finished remote game,
	/// where newest compares lastUpdate. Nothing happens if none qualifies or the choice is already
	/// open.
	/// </summary>
	public void LoadGameForPseudo(string pseudo, bool dismissMenus)
	{
		Dictionary<string, List<int>> inversePseudoMap = GetOpponentSummaryMap();
		
		// The map has keys only for summaries whose opponent has a pseudo, so local and AI games
		// are never chosen here.
		if(!inversePseudoMap.ContainsKey(pseudo)) return;
		
		// Pass 1: find opponent's recent match that has just finished
		List<int> opponentGameList = inversePseudoMap[pseudo];
		int target = -1;
		
		foreach(int i in opponentGameList)
		{
			var summary = gameSummaryList[i];
			if(summary.state.IsGameOver() && summary.hasUnseenMoves && summary.opponent.type == PlayerType.Remote)
			{
				if(target == -1 || summary.lastUpdate > gameSummaryList[target].lastUpdate)
				{
					Debug.Log("GameOver/Unseen: " + summary);
					target = i;
				}
			}
		}
		
		// Pass 2: the most recent current game
		if(target == -1)
		{
			foreach(int i in opponentGameList)
			{
				var summary = gameSummaryList[i];
				if(summary.state.IsCurrent() && !summary.state.IsGameOver())
				{
					if(target == -1 || summary.lastUpdate > gameSummaryList[target].lastUpdate)
					{
						Debug.Log("Active: " + summary);
						target = i;
					}
				}
			}
		}
		
		// Pass 3: the most recent finished remote game
		if(target == -1)
		{
			foreach(int i in opponentGameList)
			{
				var summary = gameSummaryList[i];
				if(summary.state.IsGameOver() && summary.opponent.type == PlayerType.Remote)
				{
					if(target == -1 || summary.lastUpdate > gameSummaryList[target].lastUpdate)
					{
						Debug.Log("GameOver: " + summary);
						target = i;
					}
				}
			}
		}
		
		if(target != -1 && target != currentGameIndex)
		{
			LoadGame(target, true);
			
			if(dismissMenus)
			{
				if(gamesWindowBehaviour.panelState == PanelState.Open) gamesWindowBehaviour.SlideOut();
				if(menuWindowBehaviour.panelState == PanelState.Open) menuWindowBehaviour.SlideOutMainMenu();
			}
		}
	}

	/// <summary>
	/// Locates the summary with IndexOf; nothing happens if it is not in the list.
	/// </summary>
	public void DeleteGame(GameSummary summary, bool sendResignation, bool destroyInCloud)
	{
		int index = gameSummaryList.IndexOf(summary);
		
		if(index >= 0)
		{
			DeleteGame(index, sendResignation, destroyInCloud, true);
		}
	}

	public void DeleteGame(Identity opponent, bool sendResignation, bool destroyInCloud)
	{
		// Only the first summary whose opponent equals the given identity is deleted.
		int index = gameSummaryList.FindIndex(s => s != null && s.opponent.Equals(opponent));
		
		if(index >= 0)
		{
			DeleteGame(index, sendResignation, destroyInCloud, true);
		}
	}

	/// <summary>
	/// Deletes, locally and in the cloud, every other summary against the same opponent whose
	/// matchID differs from the given one.
	/// </summary>
	public void DestroyOldGames(GameSummary summary)
	{
		List<GameSummary> otherMatchSummaryList = gameSummaryList.FindAll(s => s != null && s.opponent.Equals(summary.opponent) && s.matchID != summary.matchID);
		
		foreach(GameSummary otherSummary in otherMatchSummaryList)
		{
			// destroyInCloud is true, so DeleteGame removes these slots rather than marking them
			// Deleted.
			DeleteGame(otherSummary, false, true);
		}
	}
	
	/// <summary>
	/// Clears the matchID of each live remote game before deleting it, so DeleteGame takes the
	/// removal branch and the slot is emptied instead of being kept as Deleted. A removal at the
	/// tail shortens the list and ends the loop.
	/// </summary>
	public void DestroyNetworkedGames()
	{
		for(int i = 0; i < gameSummaryList.Count; i++)
		{
			GameSummary summary = gameSummaryList[i];
			
			if(summary != null && summary.opponent.type == PlayerType.Remote && summary.state != GameState.Deleted)
			{
				summary.matchID = null;
				DeleteGame(i, false, false, true);
			}
		}
	}

	/// <summary>
	/// Games with a cloud match that is not being destroyed stay as Deleted summaries, so their
	/// matchID remains known; the rest are removed. Only the last slot is actually removed so that
	/// later slots keep their index, which is also their storage and tray key. Example: deleting
	/// index 1 of [A, B, C] leaves [A, null, C]; deleting index 2 leaves [A, B].
	/// </summary>
	public void DeleteGame(int index, bool sendResignation, bool destroyInCloud, bool deleteTray = true)
	{
		DataStorage.DeleteModel(index, sendResignation, destroyInCloud);
		
		// Splice out the game from the middle of the list, or set to null if at tail
		
		if(destroyInCloud || gameSummaryList[index] == null || gameSummaryList[index].matchID == null)
		{
			if(index == gameSummaryList.Count - 1)
			{
				gameSummaryList.RemoveAt(index);
			}
			else
			{
				gameSummaryList[index] = null;
			}
		}
		else
		{
			gameSummaryList[index].state = GameState.Deleted;
		}
		
		// Deleting the open game leaves no game open; DeleteTrayForGameIndex below also clears
		// gameModel and playState when the tray belongs to it.
		if(index == currentGameIndex)
		{
			currentGameIndex = -1;
		}
		
		DataStorage.needToSaveSummaries = true;
		
		if(deleteTray)
		{
			DeleteTrayForGameIndex(index, true);
		}
	}
	
	/// <summary>
	/// A working AI on the previous model is aborted before that model is replaced.
	/// </summary>
	private void InitModel(int columns, int rows, TrayLayout trayLayout)
	{
		if(gameModel != null && gameModel.ai != null && gameModel.ai.AiState == WorkingState.Working)
		{
			AbortAI();
		}
		
		gameModel = new GameModel(this);
		gameModel.Initialise(columns, rows);
		gameModel.SetLayout(trayLayout);
	}
	
	/// <summary>
	/// Rebuilds the board from gameModel: clears old objects, lays out the tray, picks the viewing
	/// side, sets the icons, camera and scores, and computes valid moves. The Dark side is viewed
	/// only when the second player is local and the first is not.
	/// </summary>
	public void InitGameScene()
	{
		RemoveGameObjects();
		
		tray.InitScene(gameModel);
		
		TileColour viewedColour = TileColour.Light;
		if(gameModel.players[1].type == PlayerType.Local && gameModel.players[0].type != PlayerType.Local)
		{
			viewedColour = TileColour.Dark;
		}
		
		SetHudIcons();
		
		mainCamera.SetCameraRigToViewGame(gameModel.grid, viewedColour, true);

		scoresPanel.SetScoresLabel(gameModel.scoreList);
		
		SetValidMoves();
	}
	
	private void SetHudIcons()
	{
		for(int i = 0; i < gameModel.players.Length; i++)
		{
			print("Personality: " + gameModel.players[i].name);
			string iconName = gameModel.players[i].iconName;
			
			PlayerType type = gameModel.players[i].type;
			
			// For the local side of an AI game, the device identity is shown when it has no pseudo
			// but has a gamecenterID; every other side shows its player model.
			if(type == PlayerType.Local && string.IsNullOrEmpty(localPlayer.pseudo) && gameModel.players[1 - i].type == PlayerType.AI && localPlayer.gamecenterID != null)
			{
				scoresPanel.SetHudIcon(i, localPlayer);
			}
			else
			{
				scoresPanel.SetHudIcon(i, gameModel.players[i]);
			}
		}
	}
	
	private void RemoveGameObjects()
	{
		if(tray != null)
		{
			tray.RemoveObjects();
		}
		
		scoresPanel.Hide();
	}

	/// <summary>
	/// Entry actions, run once per state change by Update. Several cases set playState again, which
	/// Update treats as a new change on the following frame.
	/// </summary>
	private void OnNewState(PlayState state, PlayState oldState)
	{
		print ("New state: " + state);
		
		// timeIntoState restarts at each change and is passed to the tutorial helper every frame.
		timeIntoState = 0f;
		
		if(tutorialHelper != null)
			tutorialHelper.OnNewState(state, oldState);
		
		switch(state)
		{
		case PlayState.SlidingIn:
			break;

		case PlayState.StartMove:
			// Collect garbage at the start of each move
			GC.Collect();
			StartMove();
			break;

		case PlayState.WaitingForAIPlayerToStart:
			scoresPanel.ShowHudIconClock(gameModel.currentPlayer);
			gameModel.StartAI();
			// The AI was started above, so the state moves straight to polling it.
			playState = PlayState.RunningAI;
			break;
			
		case PlayState.WaitingForRemotePlayer:
			CalculateNudgeDelay();
			break;

		case PlayState.ShowingBlocked:
			// Holds the blocked message for one second before UpdateState records the blocked
			// turn.
			stateTimeout = 1f;
			audio.PlayOneShot(blockSound, NGUITools.soundVolume);
			break;
			
		case PlayState.AnimatingHighlights:
			SetUpAnimatedHighlights();
			break;
		
		case PlayState.EndOfMove:
			EndMove();
			break;
			
		case PlayState.GameOver:
			GameOver();
			// One second passes before the end-of-game buttons may appear.
			stateTimeout = 1.0f;
			break;
		}
	}
	
	/// <summary>
	/// Per-frame work for the captured state: advances the timers, feeds the game clock and
	/// tutorial, and runs the case for the state, which may set the next playState.
	/// </summary>
	private void UpdateState(PlayState state)
	{
		if(stateTimeout > 0f)
		{
			// Counts down without going below zero: 0.05 left with a deltaTime of 0.033 gives
			// 0.017, and the next frame gives 0.
			stateTimeout -= Math.Min(Time.deltaTime, stateTimeout);
		}
		
		timeIntoState += Time.deltaTime;
		
		// NOTE: gameModel is set to null when a game is removed (otherwise the game is deleted while it is being processed)
		if(gameModel != null &&
		    state != PlayState.SlidingIn &&
			state != PlayState.WaitingForAIPlayerToStart &&
			state != PlayState.GameOver)
		{
			gameModel.AddGameTime(Time.deltaTime);
		}
		
		if(tutorialHelper != null)
		{
			tutorialHelper.UpdateState(state, timeIntoState);
			
			if(tutorialHelper == null)
			{
				// Tutorial may have been destroyed by a notification wipe
				return;
			}
		}
		
		switch(state)
		{
		case PlayState.SlidingIn:
			// SlidingIn lasts a single frame before the move starts.
			playState = PlayState.StartMove;
			break;

		case PlayState.ChoosingTile:
			CheckForNewChat();
			break;
			
		case PlayState.ChoosingPosition:
			break;
			
		case PlayState.DroppingTile:
			break;
			
		case PlayState.ShowingLineEffects:
			if(stateTimeout <= 0f)
			{
				// One line per timeout: 0.5 s between lines and 0.25 s after the last. Three lines
				// give 0.5 + 0.5 + 0.25 s before EndOfMove, or WaitingForTutorial when a tutorial
				// is running.
				if(lineList.Count > 0)
				{
					HighlightALine();
				}
				else
				{
					playState = (tutorialHelper != null) ? PlayState.WaitingForTutorial : PlayState.EndOfMove;
				}
			}
			break;
		
		case PlayState.ShowingBlocked:
			if(stateTimeout <= 0f)
			{
				// Records the pass and copies the model's lastUpdate into the summary, which nudge
				// timing reads.
				gameModel.AddBlockedTurn();
				gameSummaryList[currentGameIndex].lastUpdate = gameModel.lastUpdate;
				DataStorage.needToSaveSummaries = true;
				playState = (tutorialHelper != null) ? PlayState.WaitingForTutorial : PlayState.EndOfMove;
				if (gameModel.CurrentPlayer.type != PlayerType.Local)
				{
					//players can only block themselves, not the opponent, can't get achievements by blocking them
					achievementManager.AwardAchievement("Blocks3Row", gameModel.ConsecutiveBlockedCount(gameModel.currentPlayer));
				}
			}
			break;
			
		case PlayState.AnimatingHighlights:
			if(stateTimeout <= 0f)
			{
				// Squares light 0.10 s apart and the state ends 0.25 s after the last one.
				if(animatedHighlightList.Count > 0)
				{
					HighlightASquare();
				}
				else
				{
					playState = PlayState.EndOfMove;
				}
			}
			break;
			
		case PlayState.RunningAI:
			// Once the AI is done and no menu or games window is open, its suggested turn is
			// played through the same floating-tile path a human uses, ending in DroppingTile so
			// that TileLanded places it.
			if(!gameModel.IsAIWorking() &&
			   menuWindowBehaviour.panelState == PanelState.Closed &&
			   gamesWindowBehaviour.panelState == PanelState.Closed &&
				menuWindowBehaviour.panelState == PanelState.Closed)
			{
				print("AI has finished!");
				gameModel.ReadAIState();
				tray.ShowCursorAt(gameModel.CurrentPlayer.suggestedTurn.position);
				tray.currentTile = tray.GetStackedTile(gameModel.currentPlayer, gameModel.CurrentPlayer.suggestedTurn.tileType);
				tray.PickUpCurrentTile();
				tray.MoveFloatingTileTo(gameModel.CurrentPlayer.suggestedTurn.position, false);
				tray.hoverState = TrayBehaviour.HoverState.OverBoard;
				scoresPanel.HideHudIconClock(gameModel.currentPlayer);
				playState = PlayState.DroppingTile;
			}
			else
			{
				// While the AI works, its run time is added and the clock on its HUD icon shows
				// progress.
				gameModel.AddAIRunTime(Time.deltaTime);
				scoresPanel.SetHudIconClockProgress(gameModel.currentPlayer, gameModel.GetAIProgress());
			}
			break;
			
		case PlayState.WaitingForRemotePlayer:
			// The nudge button is offered once the panel shows no buttons and nudgeDate has
			// passed; with nudgeDate at DateTime.MaxValue the difference stays negative.
			if(statusPanel.buttonsState == StatusPanelBehaviour.ButtonsState.Dead)
			{
				var ts = System.DateTime.Now - nudgeDate;
				if(ts.TotalSeconds >= 0)
				{
					ShowNudgeButton();
				}
			}
			
			CheckForNewChat();
			break;
			
		case PlayState.ShowingChatBubble:
			// The state ends once the bubble starts closing or is gone, and StartMove then checks
			// chat again and derives the next state.
			if((chatBubblePanel != null && chatBubblePanel.state == PanelState.Closing) || chatBubblePanel == null)
			{
				chatBubblePanel = null;
				playState = PlayState.StartMove;
			}
			break;
			
		case PlayState.GameOver:
			if(stateTimeout <= 0f)
			{
				// Buttons wait until at most one notification is queued, so the messages queued by
				// GameJustFinished are seen first.
				if(notificationPanel.notificationQueue.Count <= 1)
				{
					ShowGameOverButtons();
					playState = PlayState.GameOverShown;
				}
			}
			
			CheckForNewChat();
			
			break;
			
		case PlayState.GameOverShown:
			CheckForNewChat();
			break;
		}
	}
	
	/// <summary>
	/// Shows at most one pending chat per call, placing the bubble on the remote player's side and
	/// removing the chat from the model. When no received chat remains the summary's chat flag is
	/// cleared. Returns true when a bubble was opened and the state became ShowingChatBubble.
	/// </summary>
	private bool CheckForNewChat()
	{
		var chat = gameModel.GetChatToShow();
		
		if(chat != null)
		{
			var playerIndex = (gameModel.players[0].type == PlayerType.Remote) ? 0 : 1;
			playState = PlayState.ShowingChatBubble;
			OpenChatBubblePanel(playerIndex, chat.emoticon);
			gameModel.RemoveChat(chat);
			
			if(gameModel.pendingReceivedChat.Count == 0)
			{
				gameSummaryList[currentGameIndex].ClearChatReceived();
				DataStorage.needToSaveSummaries = true;
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Sets the valid moves for the current turn
	/// </summary>
	public void SetValidMoves()
	{
		// Get list of valid moves
		bool valid = false;
		// Turn 0 uses the grid's opening squares. For later turns a last turn of TileType.None was
		// a blocked pass; both branches take the model's highlight list.
		if(gameModel.currentTurnIndex == 0)
		{
			// At start of game, all squares in roster are valid
			validMoveList = gameModel.grid.GetValidInitialMoveList();
			valid = true;
			print("New board");
		}
		else
		{
			TurnModel lastTurn = gameModel.turnList[gameModel.currentTurnIndex - 1];
			valid = lastTurn.tileType != TileType.None;
			
			if(valid)
			{
				print("New player. lastTurn was " + lastTurn + "; currentPlayer is " + gameModel.currentPlayer + " = " + gameModel.CurrentPlayer);
				validMoveList = gameModel.GetHighlightList();
			}
			else
			{
				print("Same player");
				validMoveList = gameModel.GetHighlightList();
			}
		}
		
		// A finished game offers no squares.
		if(gameModel.state.IsGameOver())
		{
			validMoveList = new List<GridCoordinate>();
		}
		
		if(tray != null)
		{
			tray.SetHighlights(gameModel.grid, validMoveList);
		}
	}
	
	/// <summary>
	/// Requires currentTurnIndex of at least 1. After a real move the highlights are cleared, then
	/// lit one square at a time in the order SortHighlightList gives for the last tile's position
	/// and type; after a pass or at game over they are set at once and the state goes to EndOfMove.
	/// </summary>
	private void SetUpAnimatedHighlights()
	{
		if(tray != null)
		{
			TurnModel lastTurn = gameModel.turnList[gameModel.currentTurnIndex - 1];
			bool valid = lastTurn.tileType != TileType.None;
			
			if(gameModel.state.IsGameOver())
			{
				validMoveList = new List<GridCoordinate>();
				playState = PlayState.EndOfMove;
				tray.SetHighlights(gameModel.grid, validMoveList);
			}
			else if(valid)
			{
				GridCoordinate coord = lastTurn.position;
				print("New player");
				tray.SetHighlights(gameModel.grid, new List<GridCoordinate>());
				validMoveList = gameModel.GetHighlightList();
				animatedHighlightList = validMoveList;
				GridCoordinate.SortHighlightList(coord, lastTurn.tileType, animatedHighlightList);
				HighlightASquare();
			}
			else
			{
				print("Same player");
				validMoveList = gameModel.GetHighlightList();
				tray.SetHighlights(gameModel.grid, validMoveList);
				playState = PlayState.EndOfMove;
			}
		}
	}
	
	/// <summary>
	/// Lights and removes the first square; an empty list ends the animation.
	/// </summary>
	private void HighlightASquare()
	{
		if(animatedHighlightList.Count > 0)
		{
			GridCoordinate coord = animatedHighlightList[0];
			tray.SetHighlight(gameModel.grid, coord);
			animatedHighlightList.RemoveAt(0);
			stateTimeout = (animatedHighlightList.Count > 0) ?
				0.10f :
				0.25f;
		}
		else
		{
			playState = PlayState.EndOfMove;
		}
	}
	
	/// <summary>
	/// Entry action of StartMove: picks the next state, refreshes highlights and status, sets the
	/// summary state and, for remote turns, creates or syncs the cloud match. A pending chat stops
	/// everything here, and the move restarts once the bubble closes.
	/// </summary>
	private void StartMove()
	{
		if(CheckForNewChat())
		{
			// Chat received..
			return;
		}
		
		// Provisional choice, replaced by the checks below.
		playState = (gameModel.CurrentPlayer.type == PlayerType.Local) ?
			PlayState.ChoosingTile :
			PlayState.WaitingForRemotePlayer;
		
		SetValidMoves();
		
		tray.HideCursor();
		tray.currentTile = null;
		
		// Turns stored beyond currentTurnIndex are replays of moves not yet shown: a real move is
		// animated from the stack into DroppingTile, and an Invalid position means a blocked turn.
		if(gameModel.currentTurnIndex < gameModel.turnList.Count)
		{
			TurnModel turn = gameModel.turnList[gameModel.currentTurnIndex];
			gameModel.currentPlayer = turn.playerIndex;
			
			if(turn.position != GridCoordinate.Invalid)
			{
				tray.ShowCursorAt(turn.position);
				tray.currentTile = tray.GetStackedTile(gameModel.currentPlayer, turn.tileType);
				tray.PickUpCurrentTile();
				tray.MoveFloatingTileTo(turn.position, false);
				tray.hoverState = TrayBehaviour.HoverState.OverBoard;
				playState = PlayState.DroppingTile;
			}
			else
			{
				playState = PlayState.ShowingBlocked;
			}
		}
		else if(validMoveList.Count == 0)
		{
			playState = PlayState.ShowingBlocked;
		}
		else
		{
			switch(gameModel.CurrentPlayer.type)
			{
			case PlayerType.Local:
				playState = PlayState.ChoosingTile;
				break;
			case PlayerType.AI:
				playState = PlayState.WaitingForAIPlayerToStart;
				break;
			case PlayerType.Remote:
				playState = PlayState.WaitingForRemotePlayer;
				break;
			}
		}
		
		// Once every stored turn has been replayed, the summary no longer has unseen moves.
		if(gameModel.currentTurnIndex == gameModel.turnList.Count)
		{
			// All received turns have now been shown
			gameSummaryList[currentGameIndex].hasUnseenMoves = false;
			DataStorage.needToSaveSummaries = true;
		}
		
		SetStatusLabel();
		
		GameState state = GameState.InProgress;
		
		// Games with a non-local player get YourTurn, ChallengeSent while no cloud match exists
		// yet, or OpponentsTurn; pass-and-play games stay InProgress.
		if(gameModel.players[0].type != PlayerType.Local || gameModel.players[1].type != PlayerType.Local)
		{
			if(gameModel.CurrentPlayer.type == PlayerType.Local)
			{
				state = GameState.YourTurn;
			}
			else if(playState == PlayState.WaitingForRemotePlayer && gameModel.matchID == null)
			{
				state = GameState.ChallengeSent;
			}
			else
			{
				state = GameState.OpponentsTurn;
			}
		}
		
		SetGameState(state);
		
		if(playState == PlayState.WaitingForRemotePlayer)
		{
			if(gameModel.matchID == null)
			{
				// Start a new match in the cloud
				Dictionary<string, object> gameAttributes = null;
				
				if(gameModel.isRandomMatch)
				{
					// Set maximum players, so we don't get any players joining the game
					// when we've sent the "move list" but before the opponent has joined.
					
					var matchAttributes = new Dictionary<string, object>();
					// The layout's hash code is stored as a match property.
					matchAttributes["traylayout"] = gameModel.grid.trayLayout.GetHashCode();
					
					gameAttributes = new Dictionary<string, object>();
					gameAttributes["maxplayers"] = 1;
					gameAttributes["properties"] = matchAttributes;
				}
				
				cloudClient.CreateNewGame(gameAttributes);
				
				// Not a random match, so the opponent was challenged as a friend
				if(gameModel.isRandomMatch == false)
				{
					achievementManager.AwardAchievement("FriendChallenge", -1);
				}
			}
			else if(gameModel.hasNotYetSyncedTurns())
			{
				// Sending new turns also clears the nudge flags in both directions for this game.
				cloudClient.sendMoves(true);
				gameSummaryList[currentGameIndex].ClearNudgeSent();
				gameSummaryList[currentGameIndex].ClearNudgeReceived();
			}

			// Once both players have moved, remove older games against this opponent
			if(gameModel.turnList.Count >= 2)
			{
				DestroyOldGames(gameSummaryList[currentGameIndex]);
			}
			
			// Turns are marked synced after the match is created or the moves sent, and the model
			// is saved.
			gameModel.SetTurnsSynced();
			DataStorage.SaveModel();
		}
		else
		{
			// Actually, just hide the buttons (the nudge button will remain)
			statusPanel.HideButtons(false);
		}
		
		DataStorage.needToSaveSummaries = true;
		AnimateHudIcons();
		// Lights dim while waiting for a remote player and are full otherwise.
		lightsBehaviour.SetLevel(
				(playState == PlayState.WaitingForRemotePlayer) ?
				LightsBehaviour.LightingLevel.Waiting :
				LightsBehaviour.LightingLevel.Full,
						true);
	}
	
	/// <summary>
	/// Chooses a localized status: empty with no game, a synchronizing text while the summary is
	/// out of date, a result for a finished game whose moves have all been shown, otherwise a text
	/// from playState. Keys are "GameStatus_" plus statusStyle plus a suffix, for example
	/// GameStatus_Short_YourTurn in portrait.
	/// </summary>
	public void SetStatusLabel()
	{
		const string playerNamePlaceholder = "#N";
		string status = string.Empty;
		
		if(currentGameIndex == -1 || gameModel == null)
		{
			status = string.Empty;
		}
		else if(gameSummaryList[currentGameIndex].isOutOfDate)
		{
			status = Localization.Localize("GamesList_Status_Synchronizing");
		}
		else if(gameSummaryList[currentGameIndex].state.IsGameOver() && gameSummaryList[currentGameIndex].hasUnseenMoves == false)
		{
			GameState state = gameModel.GetGameOverState();
			// index is the non-local side when player 0 is local, else 0; a resignation message is
			// shown only when that side resigned, otherwise the status stays empty.
			int index = (gameModel.players[0].type == PlayerType.Local) ? 1 : 0;
			
			switch(state)
			{
			case GameState.Draw:
				status = Localization.Localize("GameStatus_" + statusStyle + "Draw");
				break;
			case GameState.LightWon:
				status = Localization.Localize("GameStatus_" + statusStyle + "LightWins");
				break;
			case GameState.DarkWon:
				status = Localization.Localize("GameStatus_" + statusStyle + "DarkWins");
				break;
			case GameState.YouWon:
				status = Localization.Localize("GameStatus_" + statusStyle + "YouWin");
				break;
			case GameState.OpponentWon:
				status = Localization.Localize("GameStatus_" + statusStyle + "YouLose");
				status = status.Replace(playerNamePlaceholder, gameModel.players[index].name);
				break;
			case GameState.LightResigned:
				if(index == 0)
				{
					status = Localization.Localize("GameStatus_" + statusStyle + "OpponentResigned");
					status = status.Replace(playerNamePlaceholder, gameModel.players[index].name);
				}
				break;
			case GameState.DarkResigned:
				if(index == 1)
				{
					status = Localization.Localize("GameStatus_" + statusStyle + "OpponentResigned");
					status = status.Replace(playerNamePlaceholder, gameModel.players[index].name);
				}
				break;
			}
		}
		else
		{
			if(playState == PlayState.ChoosingTile)
			{
				if(gameSummaryList[currentGameIndex].opponent.type == PlayerType.Local)
				{
					status = Localization.Localize("GameStatus_" + statusStyle + ((gameModel.currentPlayer == 0) ? "LightsTurn" : "DarksTurn"));
				}
				else
				{
					status = Localization.Localize("GameStatus_" + statusStyle + "YourTurn");
				}
			}
			else if(playState == PlayState.ShowingBlocked)
			{
				status = Localization.Localize("GameStatus_" + statusStyle + "IsBlocked");
			}
			else if(playState == PlayState.WaitingForRemotePlayer)
			{
				status = Localization.Localize("GameStatus_" + statusStyle + "WaitingForPlayer");
			}
			else if(gameModel.Opponent != null && gameModel.Opponent.type == PlayerType.Remote)
			{
				status = Localization.Localize("GameStatus_" + statusStyle + "PlayerTurn");
			}
			else
			{
				status = Localization.Localize("GameStatus_" + statusStyle + "IsThinking");
			}
		}
		
		// "#N" is filled with the current player's name, and the label is set only when a model
		// and current player exist.
		if(gameModel != null && gameModel.CurrentPlayer != null)
		{
			status = status.Replace(playerNamePlaceholder, gameModel.CurrentPlayer.name);
			statusLabel.Set(status, true);
		}
	}
	
	/// <summary>
	/// Called when a tile settles. Only the tile being moved matters. In DroppingTile a valid hover
	/// target fixes the tile to the grid and places it; without one the move goes back to
	/// ChoosingTile.
	/// </summary>
	public void TileLanded(TileBehaviour tile)
	{
		if(tile == tray.currentTile)
		{
			print("Tile landed");
			tray.HideCursor();
			
			if(playState == PlayState.ChoosingTile)
			{
				tray.currentTile = null;
			}
			else if(playState == PlayState.DroppingTile)
			{
				if(tray.currentHoverTarget.IsValid())
				{
					print("Final position: " + tray.currentHoverTarget + " = " + tray.currentHoverTarget);
					tray.FixTileToGrid();
					PlaceTile(tray.currentTile.tileModel, tray.currentHoverTarget);
				}
				else
				{
					tray.currentTile = null;
					playState = PlayState.ChoosingTile;
				}
			}
		}
	}
	
	public void PlaceTile(TileModel tileModel, GridCoordinate position)
	{
		// The model returns the lines completed by this placement; when there are any, the first
		// is highlighted at once and ShowingLineEffects plays the rest.
		lineList = gameModel.PlaceTile(tileModel, position);
		
		if(lineList.Count > 0)
		{
			lineIndex = 0;
			HighlightALine();
			playState = PlayState.ShowingLineEffects;
			
			// Named challenges from Erik
			if(gameModel.CurrentPlayer.type == PlayerType.Local &&
				gameModel.Opponent != null && gameModel.HasVikingOpponent() &&
				gameModel.Opponent.iconName.Equals("erik"))
			{
				// Score of the local side. Example: local player at index 1 with scores 3 and 5
				// gives 5, which meets the threshold for the achievement.
				int myScore = gameModel.players[0].type == PlayerType.Local ? gameModel.scoreList[0] : gameModel.scoreList[1];
				
				if(myScore >= 5)
				{
					achievementManager.AwardAchievement("NamedChallengeErik", -1);
				}
			}
		}
		else
		{
			playState = (tutorialHelper != null) ? PlayState.WaitingForTutorial : PlayState.EndOfMove;
		}
		
		// Copies the model's lastUpdate into the summary after every placement.
		gameSummaryList[currentGameIndex].lastUpdate = gameModel.lastUpdate;
		DataStorage.needToSaveSummaries = true;
	}
	
	/// <summary>
	/// Removes the first line, sets the delay, steps the score label and plays the line sound on
	/// the next source: lineIndex 0, 1, 2, 3 use sources 0, 1, 2, 0, so root, third and fifth
	/// repeat.
	/// </summary>
	private void HighlightALine()
	{
		HighlightLine(lineList[0]);
		lineList.RemoveAt(0);
		stateTimeout = (lineList.Count > 0) ? 0.5f : 0.25f;
		scoresPanel.IncrementScoresLabel(gameModel.scoreList);
		audioSources[(lineIndex++) % 3].PlayOneShot(lineSound, NGUITools.soundVolume);
	}
	
	/// <summary>
	/// Each tile in the line needs a "Tile Glow" child with a particle system.
	/// </summary>
	private void HighlightLine(GridCoordinate[] coordList)
	{
		foreach(GridCoordinate coord in coordList)
		{
			TileBehaviour tile = tray.GetTileAtCoordinate(coord);
			Transform glow = tile.transform.Find("Tile Glow");
			glow.particleSystem.Play();
		}
		
		if(gameModel.matchID == null)
		{
			// Non-matches can't be sync'd, so we will always be in the "display-required" state
			gameModel.SetTurnsSynced();
		}
	}
	
	/// <summary>
	/// Detaches a working AI from the model, tells it to return its best move now and restarts the
	/// move. WaitForAIToComplete then yields each frame until that AI leaves the Working state.
	/// </summary>
	public void AbortAI()
	{
		AIModel ai = gameModel.ai;
		
		if(ai != null && ai.AiState == WorkingState.Working)
		{
			SELROZA.ZalvaRa.LogWarning("Aborting AI");
			gameModel.ai = null;
			ai.AiInstruction = WorkingInstruction.ReturnBestNow;
			playState = PlayState.StartMove;
			
			StartCoroutine(WaitForAIToComplete(ai));
		}
	}
	
	private IEnumerator WaitForAIToComplete(AIModel ai)
	{
		while(ai.AiState == WorkingState.Working)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Advances the turn; games without a remote opponent are marked synced at once. While replay
	/// turns remain the move restarts. At the end of the list game over is checked, and
	/// GameJustFinished runs only here, so a result is counted once when its final move is shown.
	/// </summary>
	private void EndMove()
	{
		gameModel.NextTurn();
		
		if(!gameModel.HasRemoteOpponent())
		{
			gameModel.SetTurnsSynced();
		}
		
		if(gameModel.currentTurnIndex < gameModel.turnList.Count)
		{
			playState = PlayState.StartMove;
		}
		else
		{
			playState = (gameModel.state.IsGameOver()) ? PlayState.GameOver : PlayState.StartMove;
			if(playState == PlayState.GameOver)
			{
				GameJustFinished();
			}
			
			if(gameSummaryList[currentGameIndex].hasUnseenMoves)
			{
				gameSummaryList[currentGameIndex].hasUnseenMoves = false;
				DataStorage.needToSaveSummaries = true;
			}
		}
		
		DataStorage.SaveModel();
	}
	
	/// <summary>
	/// Settles a finished game: analytics event, achievements, the rating countdown on wins against
	/// non-local opponents, statistics, learning data and rank for AI games, and the win sound.
	/// </summary>
	private void GameJustFinished()
	{
		// Named viking flurry events
		if(gameModel.Opponent != null)
		{
			string gameEvent = "Finished game";
			Dictionary<string, string> gameEventParams = new Dictionary<string, string>();
			gameEventParams.Add("opponent", gameModel.Opponent.name);
			SELROZA.Flurry.logEventWithParameters(gameEvent, gameEventParams, false);
		}
		
		// Check for achievements
		achievementManager.CompletedGame(gameModel);
		
		// Decrement the "wins until we ask for a rating" counter
		if(gameModel.Opponent != null && gameModel.Opponent.type != PlayerType.Local)
		{
			if (gameModel.GetGameOverState() == GameState.YouWon)
			{
				decRateValue();
			}
		}
		
		// Update stats
		if(gameModel.Opponent != null && (gameModel.Opponent.type != PlayerType.AI || gameModel.Opponent.rank > 0))
		{
			statisticsModel.AddResult(gameModel);
			DataStorage.SaveStatisticsModel();
		}
		
		GameState gameOverState = gameModel.GetGameOverState();
		
		if(gameModel.Opponent != null && gameModel.Opponent.type == PlayerType.AI)
		{
			SaveGameInLearningModel(gameOverState);
			
			if(gameOverState == GameState.YouWon)
			{
				// Update rank
				if(localPlayer.rank == gameModel.Opponent.rank)
				{
					int newRank = gameModel.Opponent.rank + 1;
					if(newRank > 1) // don't display the notification if the player has beat the very first game
					{
						//generate GUI Notifcation for defeating current Viking
						string congratsText = Localization.Localize("VikingDefeated_" + gameModel.Opponent.iconName);
						notificationPanel.DisplayVikingNotification(gameModel.Opponent.iconName, congratsText, 999.0f);
						
						//generate GUI Notification for the next message
						if(newRank <= 12) 
						{
							VikingModel nextOpponent = VikingModel.GetVikingByRank(newRank);
							print("Next viking: " + nextOpponent);
							string challengeText =  Localization.Localize("VikingChallenge_" + nextOpponent.identity.iconName);
							notificationPanel.DisplayVikingNotification(nextOpponent.identity.iconName, challengeText, 999.0f);
						}
						else
						{
							VikingModel ulfrik = VikingModel.GetVikingByIconName("ulfrik");
							string challengeText =  Localization.Localize("VikingDefeated_all");
							notificationPanel.DisplayVikingNotification(ulfrik.identity.iconName, challengeText, 999.0f);
						}
						
					}
					
					SetPlayerRank(newRank);
					justIncreasedRank = true;
				}
			}
		}
		
		switch(gameOverState)
		{
		case GameState.YouWon:
			audio.PlayOneShot(winSound, NGUITools.soundVolume);
			break;
		
		case GameState.OpponentWon:
			break;
		}
	}
	
	/// <summary>
	/// Entry action of GameOver, also reached when a finished game is loaded: shows the result,
	/// clears highlights, sets icons and state, and sends any unsynced turns so the remote player
	/// receives the final move.
	/// </summary>
	private void GameOver()
	{
		// Display status message
		
		const string playerNamePlaceholder = "#N";
		string status = string.Empty;
		
		GameState state = gameModel.GetGameOverState();
		// index is the non-local side when player 0 is local, else 0; it selects the name in the
		// lose and resignation texts.
		int index = (gameModel.players[0].type == PlayerType.Local) ? 1 : 0;
		
		switch(state)
		{
		case GameState.Draw:
			status = Localization.Localize("GameStatus_" + statusStyle + "Draw");
			break;
		case GameState.LightWon:
			status = Localization.Localize("GameStatus_" + statusStyle + "LightWins");
			break;
		case GameState.DarkWon:
			status = Localization.Localize("GameStatus_" + statusStyle + "DarkWins");
			break;
		case GameState.YouWon:
			status = Localization.Localize("GameStatus_" + statusStyle + "YouWin");
			break;
		case GameState.OpponentWon:
			status = Localization.Localize("GameStatus_" + statusStyle + "YouLose");
			status = status.Replace(playerNamePlaceholder, gameModel.players[index].name);
			break;
		case GameState.LightResigned:
			if(index == 0)
			{
				status = Localization.Localize("GameStatus_" + statusStyle + "OpponentResigned");
				status = status.Replace(playerNamePlaceholder, gameModel.players[index].name);
			}
			break;
		case GameState.DarkResigned:
			if(index == 1)
			{
				status = Localization.Localize("GameStatus_" + statusStyle + "OpponentResigned");
				status = status.Replace(playerNamePlaceholder, gameModel.players[index].name);
			}
			break;
		}
		
		statusLabel.Set(status, false);
		
		tray.ClearHighlights(gameModel.grid);
		
		AnimateHudIcons();
		SetGameState(state);
		DataStorage.needToSaveSummaries = true;
		
		if(gameModel.HasRemoteOpponent() && gameModel.hasNotYetSyncedTurns())
		{
			cloudClient.sendMoves(true);
			gameModel.SetTurnsSynced();
			DataStorage.SaveModel();
		}
		
		lightsBehaviour.SetLevel(LightsBehaviour.LightingLevel.GameOver, true);
	}
	
	/// <summary>
	/// Returns -1 for unlimited slots once "slots" is purchased; otherwise 1, or 2 when the player
	/// has a Facebook ID.
	/// </summary>
	public int unlockedSaveSlots()
	{
		int unlocked = 1;
		if (appStore.HasPurchasedProduct("slots"))
		{
			unlocked = -1;
		}
		else if	(localPlayer.facebookID !=null)
		{
			unlocked +=1;
		}
		return unlocked;
	}

	/// <summary>
	/// Counts remote games that are neither over nor Deleted; the finished game on screen is not
	/// included.
	/// </summary>
	public int numberOfActiveRemoteGames()
	{
		int active = 0;
		foreach(GameSummary game in gameSummaryList)
		{
			if(game != null && !game.state.IsGameOver() && game.state != GameState.Deleted && game.opponent.type == PlayerType.Remote)
			{
				active +=1;
			}
		}
		return active;
	}
	
	/// <summary>
	/// Only a remote game gets the nudge button.
	/// </summary>
	private void ShowNudgeButton()
	{
		GameObject[] buttons = null;
		
		if(gameModel.HasRemoteOpponent())
		{
			buttons = new GameObject[1] { statusPanel.pokeButtonPrefab };
			statusPanel.ShowButtons(buttons);
		}
		
	}

	/// <summary>
	/// Opponents checked by HasVikingOpponent get challenge only after the tutorial (opponent rank
	/// 0, player rank 1), rematch plus challenge after a fresh rank-up below 13, and rematch in
	/// other non-tutorial games. Remote games offer rematch, or accept for a pending one, plus
	/// remove while a slot is free, and remove only otherwise. Every other game gets rematch.
	/// </summary>
	private void ShowGameOverButtons()
	{
		GameObject[] buttons = null;
		
		if(gameModel.HasVikingOpponent())
		{
			// Tutorial (switches to Dismiss after)
			if(gameModel.Opponent.rank == 0 && localPlayer.rank == 1)
			{
				buttons = new GameObject[1] { statusPanel.challengeButtonPrefab };
			}
			// Won previous non-tutorial game, challenge to continue
			else if(gameModel.state == GameState.YouWon && justIncreasedRank && localPlayer.rank < 13)
			{
				if(localPlayer.rank < 13)
				{
					buttons = new GameObject[2] { statusPanel.rematchButtonPrefab, statusPanel.challengeButtonPrefab };
				}
				
				justIncreasedRank = false;
			}
			// Lost or replayed game, rematch only
			else if(gameModel.Opponent.rank != 0)
			{
				buttons = new GameObject[1] { statusPanel.rematchButtonPrefab };
			}
		}
		else if(gameModel.HasRemoteOpponent())
		{
			int activeRemoteGames = numberOfActiveRemoteGames();
			int allowedSaveSlots = unlockedSaveSlots();
			// Example: one slot and no other remote game in play gives 1 > 0, so a rematch is
			// offered; a second active remote game leaves only remove.
			if(allowedSaveSlots == -1 || allowedSaveSlots > activeRemoteGames)
			{
				int index = GetPendingRematchIndex();
				
				if(index >= 0)
				{
					UnityEngine.Debug.Log("Found pending rematch");
					buttons = new GameObject[2] { statusPanel.rematchAcceptButtonPrefab, statusPanel.removeButtonPrefab };
				}
				else
				{
					buttons = new GameObject[2] { statusPanel.rematchButtonPrefab, statusPanel.removeButtonPrefab };
				}
			}
			else
			{
				buttons = new GameObject[1] { statusPanel.removeButtonPrefab };
			}
		}
		else
		{
			// (this code path is for AI games)
			buttons = new GameObject[1] { statusPanel.rematchButtonPrefab };
		}
		
		if(buttons != null)
		{
			statusPanel.ShowButtons(buttons);
		}
	}
	
	/// <summary>
	/// Compares column and row against validMoveList.
	/// </summary>
	private bool IsValidMove(GridCoordinate coord)
	{
		foreach(GridCoordinate movecoord in validMoveList)
		{
			if(movecoord.column == coord.column && movecoord.row == coord.row)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public void ModelUpdateWorking()
	{
  	}

	/// <summary>
	/// At game over the higher-scoring side gets 1 and the other -1, a tie 0 and 0; scores 6 and 4
	/// give (1, -1). Otherwise the current player's icon is marked.
	/// </summary>
	public void AnimateHudIcons()
	{
		if(playState == PlayState.GameOver)
		{
			if(gameModel.scoreList[0] > gameModel.scoreList[1])
			{
				scoresPanel.SetGameOverState(1, -1);
			}
			else if(gameModel.scoreList[0] < gameModel.scoreList[1])
			{
				scoresPanel.SetGameOverState(-1, 1);
			}
			else
			{
				scoresPanel.SetGameOverState(0, 0);
			}
		}
		else
		{
			scoresPanel.SetInGameState(gameModel.currentPlayer);
		}
	}
	
	// Returns "game index", or -1 if the match has been removed
	public int ReceiveCloudMatchData(string matchID, string senderPseudo, object gameData, int phase)
	{
		// Merges one cloud match into local state. Phase 3 means the match is finished and
		// removed, so any local copy goes. Otherwise the data is deserialized, player types reset
		// by pseudo, and the match is synced into an existing model, overwritten with the received
		// one, or stored in a new slot. Returns the slot index, or -1 when nothing is kept.
		int index = GetSummaryIndexByMatchID(matchID);
		GameModel existingGameModel = null; // If != null, don't overwrite an existing model
		
		if(phase == 3)
		{
			// This match has been completed, and successfully removed
			if(index >= 0)
			{
				// We might still have the match in our list, so we'll need to remove it
				SELROZA.ZalvaRa.LogInfo("Game finished and deleted - deleting the local copy (index " + index + ")");
				DeleteGame(index, false, false, true);
			}
			
			return -1;
		}
		
		// The open game is compared against the live model; any other slot is read from storage.
		if(index >= 0 && index == currentGameIndex)
		{
			existingGameModel = gameModel;
			SELROZA.ZalvaRa.LogInfo("Received data about current game (index " + index + ")");
		}
		else if(index >= 0)
		{
			existingGameModel = DataStorage.ReadModel(index);
			SELROZA.ZalvaRa.LogInfo("Received data about off-screen game (index " + index + ")");
		}
		
		GameModel receivedGameModel = new GameModel(this);
		
		bool syncErrors = false;
		bool syncExceptions = false;
		int result = -1;
		
		try
		{
			if(receivedGameModel.Deserialize(gameData))
			{
				if(receivedGameModel.matchID == null)
				{
					receivedGameModel.matchID = matchID;
				}
				
				//populate the identity of the second player, if it is not us!
				if(receivedGameModel.players[1].pseudo == null && receivedGameModel.players[0].pseudo != localPlayer.pseudo)
				{
					receivedGameModel.players[1] = new PlayerModel(receivedGameModel.players[1].tileColour, localPlayer);
				}
				
				// Whichever side does not carry the local pseudo is the other player, whose
				// identity updates the friend set.
				int otherPlayerIndex = (receivedGameModel.players[0].pseudo == localPlayer.pseudo) ? 1 : 0;
				Identity identity = (Identity)receivedGameModel.players[otherPlayerIndex];
				
				UpdateFriendIdentity(identity);
				
				int receivedLocalPlayerIndex = (receivedGameModel.players[0].pseudo == localPlayer.pseudo) ? 0 : 1;
				
				// A resignation by the local side means this device resigned, so the local game is
				// dropped without any cloud call.
				if((receivedGameModel.state == GameState.LightResigned && receivedLocalPlayerIndex == 0) ||
					(receivedGameModel.state == GameState.DarkResigned && receivedLocalPlayerIndex == 1))
				{
					if(index >= 0) // We are still in the games list (most likely)
					{
						DeleteGame(index, false, false, true);
						SELROZA.ZalvaRa.LogInfo("We resigned - deleting game");
						return -1;
					}
				}
				
				// Same lastUpdate and turn count means nothing changed: only the out-of-date flag
				// is cleared and, for the open game, the nudge time is worked out again.
				if(existingGameModel != null && existingGameModel.lastUpdate == receivedGameModel.lastUpdate && existingGameModel.turnList.Count == receivedGameModel.turnList.Count)
				{
					SELROZA.ZalvaRa.LogInfo("Game is already up-to-date, skipping");
					SetGameOutOfDateFlag(index, false);
					DataStorage.needToSaveSummaries = true;
					
					// A update (sync) across all matches might cause the nudge time to become more recent
					if(currentGameIndex == index)
					{
						CalculateNudgeDelay();
					}
					
					return index;
				}
				
				// Reset the tileColour flags that the Deserializer has set
				for(int i = 0; i < receivedGameModel.players.Length; i++)
				{
					if(receivedGameModel.players[i].pseudo == localPlayer.pseudo)
					{
						receivedGameModel.players[i].type = PlayerType.Local;
					}
					else
					{
						receivedGameModel.players[i].type = PlayerType.Remote;
					}
				}
				
				// Try to update the existing model with the new model
				bool existingModelWasUpdated = false;
				bool syncSucceeded = false;
				
				// Forfeit doesn't modify turn list, so mustn't fail on turn list differences
				if((receivedGameModel.state == GameState.LightResigned || receivedGameModel.state == GameState.DarkResigned) &&
					existingGameModel != null && receivedGameModel.state != existingGameModel.state)
				{
					SELROZA.ZalvaRa.LogInfo("Opponent has resigned");
					// The new state is copied and the turn list left alone, then saved.
					existingGameModel.state = receivedGameModel.state;
					
					if(existingGameModel != null && index >= 0)
					{
						DataStorage.SaveModel(index, existingGameModel);
					}
				}
				else if(existingGameModel != null && !existingGameModel.state.IsGameOver())
				{
					// Sync is attempted only for an existing game that is not over.
					syncSucceeded = SyncReceivedGameModel(existingGameModel, receivedGameModel, out existingModelWasUpdated);
					
					if(!syncSucceeded)
					{
						syncErrors = true;
					}
				}
				else
				{
					SELROZA.ZalvaRa.LogInfo("Game over or not an existing game");
				}
				
				// Example: a player receiving a new challenge finds the current player local and
				// one turn in the list, so the state is ChallengeReceived.
				GameState gameState = GameState.YourTurn;
				
				if(receivedGameModel.state == GameState.ChallengeSent)
				{
					gameState = (senderPseudo == localPlayer.pseudo) ? GameState.ChallengeSent : GameState.ChallengeReceived;
				}
				else if(receivedGameModel.state.IsGameOver())
				{
					gameState = receivedGameModel.GetGameOverState();
				}
				else if(receivedGameModel.CurrentPlayer.type == PlayerType.Local)
				{
					if(receivedGameModel.turnList.Count <= 1)
					{
						// NOTE: ChallengeReceived is NOT declared in the receiving player's game list!!!
						// (It's still listed as "challenge sent", so they can't resend the invitation)
						gameState = GameState.ChallengeReceived;
					}
					else
					{
						gameState = GameState.YourTurn;
					}
				}
				else
				{
					gameState = GameState.OpponentsTurn;
				}
				
				if(existingGameModel != null && index >= 0)
				{
					SetGameState(index, gameState);
					
					// An extended model is saved and, if open, restarted at StartMove to replay
					// the new turns, unless a chat bubble is showing, which restarts the move
					// itself when it closes.
					if(existingModelWasUpdated)
					{
						DataStorage.SaveModel(index, existingGameModel);
						
						if(currentGameIndex == index && playState != PlayState.ShowingChatBubble)
						{
							playState = PlayState.StartMove;
						}
					}
					else if(!syncSucceeded)
					{
						DataStorage.SaveModel(index, receivedGameModel);
						
						if(currentGameIndex == index)
						{
							LoadGame(index, false);
						}
					}
					
					if(gameSummaryList[index].opponent.pseudo == null)
					{
						gameSummaryList[index].opponent = identity;
					}
					
					// Unseen moves are marked only when new turns were appended.
					gameSummaryList[index].hasUnseenMoves = existingModelWasUpdated;
					
					SetGameOutOfDateFlag(index, false);
					DataStorage.needToSaveSummaries = true;
					
					if(currentGameIndex == index)
					{
						SetHudIcons();
						CalculateNudgeDelay();
					}
					
					
					return index;
				}
				
				// A match not yet in the list is stored in the first free slot with a new summary.
				result = GetNewSummaryIndex();
				DataStorage.SaveModel(result, receivedGameModel);
				SELROZA.ZalvaRa.LogInfo("Adding summary for cloud match. Opponent: " + identity + "; state " + gameState + "; matchID " + matchID);
				GameSummary summary = new GameSummary(identity, gameState, receivedGameModel.lastUpdate, matchID, existingModelWasUpdated);
				summary.isOutOfDate = false;
				
				if(result >= gameSummaryList.Count)
				{
					gameSummaryList.Add(summary);
				}
				else
				{
					gameSummaryList[result] = summary;
				}
				
				DataStorage.needToSaveSummaries = true;
				
				// The open finished game's buttons are rebuilt because the new match may change
				// the active remote game count.
				if(currentGameIndex != -1 && gameModel != null && gameModel.state.IsGameOver())
				{
					//add buttons
					ShowGameOverButtons();
				}
			}
			else
			{
				SELROZA.ZalvaRa.LogInfo("Failed to parse received game data JSON");
			}
		}
		catch(Exception e)
		{
			// Any exception drops the match: an existing slot is deleted locally and in the cloud,
			// and an unknown match is destroyed in the cloud.
			SELROZA.ZalvaRa.LogError("Exception whilst receiving serialized game model " + index + ": " + e);
			syncExceptions = true;
			
			if(index >= 0)
			{
				DeleteGame(index, false, true, true);
			}
			else
			{
				cloudClient.DestroyMatch(matchID);
			}
			
			result = -1;
		}
		
		// All models parsed, post errors to player
		if(syncErrors)
		{
			// Alerts are shown after processing so that one call raises at most one of each kind.
			alertPanel.Open(
				null,
				null,
				Localization.Localize("SyncErrors_Title"),
				Localization.Localize("SyncErrors_Text"),
				Localization.Localize("Alert_OK"),
				null);
		}
		
		if(syncExceptions)
		{
			alertPanel.Open(
				null,
				null,
				Localization.Localize("SyncExceptions_Title"),
				Localization.Localize("SyncExceptions_Text"),
				Localization.Localize("Alert_OK"),
				null);
		}
		
		return result;
	}
	
	/// <summary>
	/// Copies rank, capabilities and game version into the stored friend with this pseudo and saves
	/// the friend set; non-friends are left alone.
	/// </summary>
	public void UpdateFriendIdentity(Identity opponentIdentity)
	{
		// Update our friend's identity (in the remote friend set)
		var friendIdentity = cloudClient.GetFriend(opponentIdentity.pseudo);
		
		if(friendIdentity != null)
		{
			Debug.Log("Updating identity of friend '" + opponentIdentity.pseudo + "'");
			friendIdentity.rank = opponentIdentity.rank;
			friendIdentity.capabilities = opponentIdentity.capabilities;
			friendIdentity.gameVersion = opponentIdentity.gameVersion;
			cloudClient.SaveFriendSet();
		}
		else
		{
			Debug.Log("Not updating identity of non-friend '" + opponentIdentity.pseudo + "'");
		}
	}
	
	/// <summary>
	/// Accepts the received model only as an extension of the local one: fewer turns or any
	/// differing earlier turn fails. New turns are appended as NotYetDisplayed copies, and the out
	/// flag tells the caller to replay them. Example: 4 local turns and 6 received whose first 4
	/// match append turns 5 and 6 and return true with the flag set.
	/// </summary>
	public bool SyncReceivedGameModel(GameModel existingGameModel, GameModel receivedGameModel, out bool hasNotYetDisplayedTurns)
	{
		hasNotYetDisplayedTurns = false;
		
		// Update p2's identity (will only happen on the initial fetch/sync)
		if(existingGameModel.players[0].type == PlayerType.Local &&
			existingGameModel.players[1].pseudo == null)
		{
			SELROZA.ZalvaRa.Log(
				"SyncReceivedGameModel: reading opponent's identity from received game (" + receivedGameModel.players[1] + ")");
			existingGameModel.players[1] = receivedGameModel.players[1];
		}
		
		if(receivedGameModel.turnList.Count < existingGameModel.turnList.Count)
		{
			SELROZA.ZalvaRa.LogWarning("SyncReceivedGameModel: received game model has LESS turns than the existing one!!!");
			
			string gameEvent = "SyncReceivedGameModel Error";
			Dictionary<string, string> gameEventParams = new Dictionary<string, string>();
			gameEventParams.Add("error", "Received less turns");
			gameEventParams.Add("existing", Json.Serialize(existingGameModel.Serialize()));
			gameEventParams.Add("received", Json.Serialize(receivedGameModel.Serialize()));
			SELROZA.Flurry.logEventWithParameters(gameEvent, gameEventParams, false);

			hasNotYetDisplayedTurns = false;
			return false;
		}
		
		for(int i = 0; i < existingGameModel.turnList.Count; i++)
		{
			// Sanity check - make sure turn order hasn't changed
			if(receivedGameModel.turnList[i].playerIndex != existingGameModel.turnList[i].playerIndex ||
				receivedGameModel.turnList[i].position != existingGameModel.turnList[i].position ||
				receivedGameModel.turnList[i].tileType != existingGameModel.turnList[i].tileType)
			{
				SELROZA.ZalvaRa.LogWarning("SyncReceivedGameModel: turn[" + i + "] of received game model didn't match the existing one!!!");
				
				string gameEvent = "SyncReceivedGameModel Error";
				Dictionary<string, string> gameEventParams = new Dictionary<string, string>();
				gameEventParams.Add("error", "Existing turns didn't match");
				SELROZA.Flurry.logEventWithParameters(gameEvent, gameEventParams, false);
			
				return false;
			}
		}
		
		if(receivedGameModel.turnList.Count > existingGameModel.turnList.Count)
		{
			for(int i = existingGameModel.turnList.Count; i < receivedGameModel.turnList.Count; i++)
			{
				SELROZA.ZalvaRa.LogInfo("Adding turn " + receivedGameModel.turnList[i]);
				existingGameModel.turnList.Add(new TurnModel(receivedGameModel.turnList[i].playerIndex, receivedGameModel.turnList[i].position, receivedGameModel.turnList[i].tileType, TurnState.NotYetDisplayed));
			}
			
			hasNotYetDisplayedTurns = true;
		}
		else
		{
			SELROZA.ZalvaRa.LogInfo("No new turns");
			hasNotYetDisplayedTurns = false;
		}
		
		if(hasNotYetDisplayedTurns)
		{
			SELROZA.ZalvaRa.LogInfo("Imported game has not-yet-displayed turns");
			gamesWindowBehaviour.CheckForUpdates();
		}

		// lastUpdate only ever moves forward.
		if(existingGameModel.lastUpdate < receivedGameModel.lastUpdate)
		{
			existingGameModel.lastUpdate = receivedGameModel.lastUpdate;
		}
		
		return true;
	}
	
	/// <summary>
	/// Summaries whose matchID is missing from the cloud list are marked Deleted rather than
	/// removed; games without a matchID are untouched.
	/// </summary>
	public void CullDeletedCloudMatches(List<string> existingMatchIDList)
	{
		bool listUpdated = false;
		
		// Loop over all summaries, and mark any missing-from-cloud match as deleted
		foreach(GameSummary summary in gameSummaryList)
		{
			if(summary != null && summary.matchID != null && !existingMatchIDList.Contains(summary.matchID))
			{
				summary.state = GameState.Deleted;
				listUpdated = true;
			}
		}
		
		if(listUpdated)
		{
			DataStorage.needToSaveSummaries = true;
		}
	}
	
	/// <summary>
	/// Keys by pseudo, or by iconName for summaries without one when includeLocal is true. Deleted
	/// summaries are included, so callers filter them.
	/// </summary>
	public Dictionary<string, List<int>> GetOpponentSummaryMap(bool includeLocal = false)
	{
		// Create a map of opponent:[indicies]
		Dictionary<string, List<int>> inversePseudoMap = new Dictionary<string, List<int>>();
		
		for(int i = 0; i < gameSummaryList.Count; i++)
		{
			GameSummary summary = gameSummaryList[i];
			
			if(summary != null && summary.opponent != null)
			{
				if(includeLocal || summary.opponent.pseudo != null)
				{
					string opponentKey = summary.opponent.pseudo ?? summary.opponent.iconName;
					
					if(!inversePseudoMap.ContainsKey(opponentKey))
					{
						inversePseudoMap[opponentKey] = new List<int>();
					}
					
					// NOTE: List will be sorted in insertion order, i.e. NOT by date!
					inversePseudoMap[opponentKey].Add(i);
				}
			}
		}
		
		return inversePseudoMap;
	}
	
	/// <summary>
	/// For each opponent with several summaries, keeps the newest unfinished game and one finished
	/// game chosen below. Others are deleted locally, and in the cloud too when the kept game is
	/// YourTurn or OpponentsTurn; already Deleted summaries whose match is still in the cloud list
	/// are destroyed there.
	/// </summary>
	public void CullDuplicateMatches(List<string> cloudMatchIDList)
	{
		StringBuilder sb = new StringBuilder("CullDuplicateMatches:" + '\n');
		bool listUpdated = false;
		
		Dictionary<string, List<int>> inversePseudoMap = GetOpponentSummaryMap();
		
		foreach(var kvp in inversePseudoMap)
		{
			sb.Append(kvp.Key + ":" + '\n');
			
			// If the map has more than one item, we have a problem :/
			if(kvp.Value.Count > 1)
			{
				int whatToKeep = -1;
				int whatMightHaveBeenUnseen = -1;
				bool needToCleanUpOldStates = false;
				
				foreach(var index in kvp.Value)
				{
					GameSummary summary = gameSummaryList[index];
					
					if(summary.state == GameState.Deleted) continue;
					
					// An unfinished game replaces the kept one when it is newer; YourTurn or
					// OpponentsTurn also turns on cloud deletion of the culled duplicates.
					if(!summary.state.IsGameOver() && (whatToKeep == -1 || summary.lastUpdate > gameSummaryList[whatToKeep].lastUpdate))
					{
						whatToKeep = index;
						sb.Append(" - " + summary + ": keeping current" + '\n');
						
						if(summary.state == GameState.YourTurn || summary.state == GameState.OpponentsTurn)
						{
							needToCleanUpOldStates = true;
						}
						
						continue;
					}
					
					// Game is over

					if(summary.state.IsGameOver() && summary.hasUnseenMoves && (whatMightHaveBeenUnseen == -1 || summary.lastUpdate > gameSummaryList[whatMightHaveBeenUnseen].lastUpdate))
					{
						sb.Append(" - " + summary + ": keeping finished but not yet seen" + '\n');
						whatMightHaveBeenUnseen = index;
						continue;
					}
					
					// With no unfinished game found so far, a finished non-AI game becomes the
					// candidate, whatever its date.
					if(summary.state.IsGameOver() && whatToKeep == -1 && summary.opponent.type != PlayerType.AI)
					{
						sb.Append(" - " + summary + ": keeping finished" + '\n');
						whatMightHaveBeenUnseen = index;
					}
					else
					{
						sb.Append(" - " + summary + ": not interesting" + '\n');
					}
				}
				
				// Get rid of unseen summaries if we are still in a remote game
				if(whatToKeep >= 0 && whatMightHaveBeenUnseen >= 0)
				{
					// A kept finished game without unseen moves is dropped when an unfinished game
					// exists.
					if(gameSummaryList[whatMightHaveBeenUnseen].hasUnseenMoves == false)
					{
						whatMightHaveBeenUnseen = -1; // Seen
					}
				}
				
				// Actually now remove duplicate
				
				foreach(var index in kvp.Value)
				{
					GameSummary summary = gameSummaryList[index];
					
					if(index != whatToKeep && index != whatMightHaveBeenUnseen && index != currentGameIndex) // Never cull currentGame
					{
						if(summary.state != GameState.Deleted)
						{
							SELROZA.ZalvaRa.Log("Culling game index " + index + ": " + summary);
							DeleteGame(index, false, needToCleanUpOldStates);
							listUpdated = true;
						}
						else if(cloudMatchIDList.Contains(summary.matchID))
						{
							// Delete the duplicate in the cloud
							SELROZA.ZalvaRa.Log("Destroying cloud game index " + index + ": " + summary);
							cloudClient.DestroyMatch(summary.matchID);
						}
					}
				}
			}
			else
			{
				sb.Append(" - only 1 or less matches" + '\n');
			}
		}
		
		SELROZA.ZalvaRa.Log(sb.ToString());
		
		if(listUpdated)
		{
			DataStorage.needToSaveSummaries = true;
		}
	}
	
	public void ReceiveNudge(string matchID)
	{
		int index = GetSummaryIndexByMatchID(matchID);
		
		if(index == -1)
		{
			SELROZA.ZalvaRa.LogWarning("ReceiveNudge failed to find summary for match ID '" + matchID + "'");
			return;
		}
		
		SELROZA.ZalvaRa.LogWarning("ReceiveNudge setting for match ID '" + matchID + "' index " + index);
		
		// Only the flag is set here; AdjustTargetFrameRate and the games list read it.
		gameSummaryList[index].hasReceivedNudge = true;
		DataStorage.needToSaveSummaries = true;
	}
	
	public void ReceiveChatEmoticon(string matchID, int turnIndex, string emoticon)
	{
		int index = GetSummaryIndexByMatchID(matchID);
		
		if(index == -1)
		{
			SELROZA.ZalvaRa.LogWarning("ReceiveChatEmoticon failed to find summary for match ID '" + matchID + "'");
			return;
		}
		
		// Uses the live model for the open game, otherwise a copy from storage, which is saved
		// back below.
		GameModel gameModel = GetGameModel(index);
		
		if(gameModel != null)
		{
			// When AddReceivedChat returns false the chat is not stored and the summary is left
			// unchanged.
			if(gameModel.AddReceivedChat(turnIndex, emoticon))
			{
				Debug.Log("Added received chat to game index " + index);
				DataStorage.SaveModel(index, gameModel);
				gameSummaryList[index].SetChatReceived();
				DataStorage.needToSaveSummaries = true;
			}
			else
			{
				Debug.Log("Skipped adding received chat to game index " + index);
			}
		}
	}

	// If we've clicked on "remove" while a rematch is pending, jump to that game.
	// (Another rematch could be received, but we're obviously not interested in that one)
	public int GetPendingRematchIndex()
	{
		// Looks for another summary with the same opponent in ChallengeReceived.
		if(currentGameIndex == -1)
		{
			// Not ingame
			return -1;
		}
	
		Identity opponent = gameSummaryList[currentGameIndex].opponent;
		
		for(int i = 0; i < gameSummaryList.Count; i++)
		{
			GameSummary summary = gameSummaryList[i];
			
			if(summary != null && i != currentGameIndex && summary.opponent.Equals(opponent) && summary.state == GameState.ChallengeReceived)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	public void SwitchToNextGameWithMoves()
	{
		Debug.Log("SwitchToNextGameWithMoves");
		
		int count = gameSummaryList.Count;
		// Scans forward from the slot after the open one, wrapping round, and opens the first
		// in-progress game with unseen moves. Example: 4 slots with slot 2 open checks 3, 0, 1.
		int target = (currentGameIndex + 1) % count;

		while(target != currentGameIndex)
		{
			if(gameSummaryList[target] != null && gameSummaryList[target].state.IsCurrent() && gameSummaryList[target].hasUnseenMoves)
			{
				LoadGame(target, true);
				return;
			}

			target = (target + 1) % count;
		}
	}

	public void UpdateGamesWindowList()
	{
		// Only reload the list while the games window is open
		if(gamesWindowBehaviour.IsOpen)
		{
			gamesWindowBehaviour.ReloadList();
		}
	}
	
	/// <summary>
	/// Instantiates a tray for the open game off screen and slides it to the origin while the
	/// previous tray slides the opposite way; a still older tray is destroyed at once. Example:
	/// landscape, slide distance 9, fromRight false gives direction -1, so the new tray starts at x
	/// = 9 and the old one moves to x = -9.
	/// </summary>
	public void CreateTrayForCurrentGame(bool animate = true, bool fromRight = false)
	{
		iTween.StopByName("float");
		
		if(oldTray != null)
		{
			iTween.Stop(oldTray.gameObject, true);
			Destroy(oldTray.gameObject);
			oldTray = null;
		}
		
		oldTray = tray;
		
		float slideDirection = (fromRight) ? 1f : -1f;
		float slideDistance = (mainCamera.IsPortrait()) ? 7f : 9f;
		
		// If we need a background attachment, make sure we move the entire tray out of the way
		if(currentBackground != null && currentBackground.trayAttachmentPrefab != null)
		{
			// A background attachment moves with the tray, so the whole attachment must clear the
			// screen.
			slideDistance = currentBackground.SlideDistance();
		}
		
		Vector3 startPosition = (mainCamera.IsPortrait())
			? new Vector3(0f, 0f, slideDistance * slideDirection)
			: new Vector3(-slideDistance * slideDirection, 0f, 0f);
		
		Vector3 move = (mainCamera.IsPortrait())
			? new Vector3(0f, 0f, -slideDistance * slideDirection)
			: new Vector3(slideDistance * slideDirection, 0f, 0f);
		
		float sec = 1.0f;
		
		GameObject trayContainer = (GameObject)Instantiate(trayPrefab.gameObject, startPosition, Quaternion.identity);
		trayContainer.name = "Tray " + currentGameIndex;
		inLocalGame = (gameModel.players[1].type == PlayerType.Local && gameModel.players[0].type == PlayerType.Local);
		
		TileColour playerColour = (gameModel.players[1].type == PlayerType.Local && gameModel.players[0].type != PlayerType.Local)
			? TileColour.Dark
			: TileColour.Light;
		
		//rotate the board based on players orientation
		float rotationAngle = (mainCamera.IsPortrait() && playerColour == TileColour.Dark) ? 180f : 0f;
		trayContainer.transform.localRotation = Quaternion.AngleAxis(rotationAngle,Vector3.up);
		print ("CreateTrayForCurrentGame: rotation=" + trayContainer.transform.localRotation);

		tray = trayContainer.GetComponent<TrayBehaviour>();
		tray.gameController = this;
		
		// If we have a background attachment, add it to the tray (so it follows it off-screen)
		if(currentBackground != null && currentBackground.trayAttachmentPrefab != null)
		{
			// Parenting the attachment to the tray makes it slide with the tray.
			GameObject attachment = currentBackground.InstantiateTrayAttachment(startPosition, gameModel);
			attachment.name = "Background";
			attachment.transform.parent = trayContainer.transform;
		}
		
		if(animate)
		{
			Hashtable animHash = new Hashtable();
			animHash.Add("name", trayContainer.name);
			animHash.Add("position", Vector3.zero);
			animHash.Add("time", sec);
			animHash.Add("oncompletetarget", this.gameObject);
			animHash.Add("oncomplete", "FinishedSlidingTray");
			animHash.Add("easetype", iTween.EaseType.easeInOutCubic);
			iTween.MoveTo(tray.gameObject, animHash);
		}
		else
		{
			tray.transform.localPosition = Vector3.zero;
		}
		
		if(oldTray != null)
		{
			if(animate)
			{
				Hashtable animHash = new Hashtable();
				animHash.Add("name", trayContainer.name + "(old)");
				animHash.Add("position", move);
				animHash.Add("time", sec);
				animHash.Add("easetype", iTween.EaseType.easeInOutCubic);
				iTween.MoveTo(oldTray.gameObject, animHash);
			}
			else
			{
				oldTray.transform.localPosition = move;
			}
		}
		
		trayIsSliding = true;
		statusPanel.HideButtons(false);
		
		if(!animate)
		{
			// Without animation the slide ends at once, so trayIsSliding does not stay true.
			FinishedSlidingTray();
		}
	}
	
	/// <summary>
	/// iTween calls this when the new tray arrives; the old tray is stopped and destroyed 0.1 s
	/// later.
	/// </summary>
	public void FinishedSlidingTray()
	{
		trayIsSliding = false;
		
		if(oldTray != null)
		{
			iTween.Stop(oldTray.gameObject, true);
			Destroy(oldTray.gameObject, 0.1f);
			oldTray = null;
		}
	}
	
	/// <summary>
	/// Acts only when the live tray carries this index's name. It slides away or is destroyed, and
	/// gameModel and playState are cleared so Update stops processing the game.
	/// </summary>
	public void DeleteTrayForGameIndex(int index, bool slideToLeft)
	{
		string name = "Tray " + index;
		iTween.StopByName("float");
		
		float slideDistance = (mainCamera.IsPortrait()) ? 7f : 9f;
		
		if(currentBackground != null && currentBackground.trayAttachmentPrefab != null)
		{
			slideDistance = currentBackground.SlideDistance();
		}

		if(oldTray != null)
		{
			iTween.Stop(oldTray.gameObject, true);
			Destroy(oldTray.gameObject);
			oldTray = null;
		}
		
		if(tray != null && tray.name == name)
		{
			if(slideToLeft)
			{
				float slideDirection = -1f;
				Vector3 move = (mainCamera.IsPortrait())
					? new Vector3(0f, 0f, -slideDistance * slideDirection)
					: new Vector3(slideDistance * slideDirection, 0f, 0f);
				float sec = 1.0f;
				
				oldTray = tray;
				
				Hashtable animHash = new Hashtable();
				animHash.Add("name", "Old tray");
				animHash.Add("position", move);
				animHash.Add("time", sec);
				animHash.Add("oncomplete", "FinishedSlidingTray");
				animHash.Add("easetype", iTween.EaseType.easeInOutCubic);
				iTween.MoveTo(oldTray.gameObject, animHash);
			}
			else
			{
				oldTray = tray;
				iTween.Stop(oldTray.gameObject, true);
				Destroy(tray.gameObject);
			}
			
			statusPanel.HideButtons(false);
			scoresPanel.Hide();
			tray = null;
			
			gameModel = null;
			playState = PlayState.None;
		}
	}
	
	/// <summary>
	/// Sets up a tutorial game and displays message as appropriate.
	/// </summary>
	public void DisplayTutorial()
	{
		// Deletes every earlier game against the rank 0 "ulfrik" opponent, then starts a new one
		// with the local player as Light on the first standard layout.
		SELROZA.Flurry.logEvent("Started tutorial", false);
		
		// Delete all pre-existing Ulfrik rank 0 games
		for(int i = 0; i < gameSummaryList.Count; i++)
		{
			if(gameSummaryList[i] != null && gameSummaryList[i].opponent.iconName == "ulfrik" && gameSummaryList[i].opponent.rank == 0)
			{
				DeleteGame(gameSummaryList[i], false, false);
			}
		}
		
		PlayerModel[] players = new PlayerModel[2];
		players[0] = new PlayerModel(TileColour.Light, localPlayer);
		players[1] = new PlayerModel(TileColour.Dark, VikingModel.GetTutorialViking());
		NewGame(players[0], players[1], TrayLayout.standardLayoutArray[0], false);

		if(localPlayer.rank == 0)
		{
			ShowSkipButton();
		}
	}
	
	/// <summary>
	/// Dismisses tutorial, removes game and opens menus.
	/// </summary>
	public void DismissTutorial()
	{
		// Remove the stored tutorial state so it isn't reloaded
		PlayerPrefs.DeleteKey("tutorialHelper_" + currentGameIndex);
		// DeleteGame sets currentGameIndex to -1, so the tutorial key built from that index has to
		// be removed on the line before.
		DeleteGame(currentGameIndex, false, false, true);
		notificationPanel.DismissAllNotifications();
		
		UIPanel skipPanel = NGUITools.FindInParents<UIPanel>(skipButton.gameObject);
		skipPanel.gameObject.SetActive(false);
	
		gamesWindowBehaviour.peopleButton.gameObject.SetActive(true);
		menuWindowBehaviour.menuButton.gameObject.SetActive(true);
		tutorialHelper = null;
		
		// Introduce viking 1
		if(localPlayer.rank == 0)
		{
			// On first completion the rank 1 opponent is introduced and the rank raised to 1.
			VikingModel viking1 = VikingModel.GetVikingByRank(1);
			print("Next viking: " + viking1);
			string challengeText =  Localization.Localize("VikingChallenge_" + viking1.identity.iconName);
			notificationPanel.DisplayVikingNotification(viking1.identity.iconName, challengeText, 999.0f);
			
			SetPlayerRank(1);
		}
	}
	
	/// <summary>
	/// The tutorial hides the people, menu and badge controls while the skip panel is shown.
	/// </summary>
	private void ShowSkipButton()
	{
		gamesWindowBehaviour.peopleButton.gameObject.SetActive(false);
		menuWindowBehaviour.menuButton.gameObject.SetActive(false);
		menuWindowBehaviour.menuNotificationBadge.gameObject.SetActive(false);
		
		UIPanel skipPanel = NGUITools.FindInParents<UIPanel>(skipButton.gameObject);
		skipPanel.gameObject.SetActive(true);
	}
	
	public void HideSkipButton()
	{
		UIPanel skipPanel = NGUITools.FindInParents<UIPanel>(skipButton.gameObject);
		skipPanel.gameObject.SetActive(false);
		
		gamesWindowBehaviour.peopleButton.gameObject.SetActive(true);
		menuWindowBehaviour.menuButton.gameObject.SetActive(true);
		menuWindowBehaviour.menuNotificationBadge.gameObject.SetActive(true);
	}

	public void SetPlayerRank(int newRank)
	{
		// Rank only ever increases; a lower or equal value is ignored.
		if(localPlayer.rank < newRank)
		{
			localPlayer.rank = newRank;
			DataStorage.SaveLocalPlayer();
			DataStorage.needToWriteCloudPlayerData = true;
		}
	}

	public void OnRemoveMatchButtonPressed()
	{
		statusLabel.Clear();
		DeleteGame(currentGameIndex, false, false, true);
		gamesWindowBehaviour.SlideIn();
	}

	public void OnRematchButtonPressed()
	{
		statusLabel.Clear();
		PlayReturnMatch();
	}

	public void OnRematchAcceptButtonPressed()
	{
		statusLabel.Clear();
		int rematchIndex = GetPendingRematchIndex();
		int oldIndex = currentGameIndex;
		// The pending rematch is loaded first, then the finished game is deleted in the cloud with
		// deleteTray false, so the tray just built for the rematch stays.
		LoadGame(rematchIndex, true);
		DeleteGame(oldIndex, false, true, false);
	}

	public void OnChallengeButtonPressed()
	{
		// Finishing the tutorial here raises rank to 1, so the opponent fetched below is the rank
		// 1 one.
		if(gameModel.HasVikingOpponent() && gameModel.Opponent.rank == 0)
		{
			DismissTutorial();
		}
		
		VikingModel viking = VikingModel.GetVikingByRank(localPlayer.rank);
		GameSummary summary = new GameSummary();
		summary.opponent = viking.identity;
		summary.state = GameState.NotPlaying;
		vikingIntroPanel.SlideIn(summary);
	}

	public void OnNudgeButtonPressed()
	{
		Debug.Log("Nudge Button pressed");
		
		// A nudge is sent only on a remote opponent's turn; the next allowed time then counts from
		// this nudge.
		if(gameModel.HasRemoteOpponent() && gameModel.CurrentPlayer.type == PlayerType.Remote)
		{
			cloudClient.SendNudge(gameSummaryList[currentGameIndex]);
			gameSummaryList[currentGameIndex].SetNudgeSent();
			DataStorage.needToSaveSummaries = true;
			CalculateNudgeDelay();
		}
		
		statusPanel.HideButtons(true);
	}

	public bool GameCouldBeAffectedByNetwork()
	{
		// True when an open remote game is in a state other than waiting for the opponent.
		return currentGameIndex >= 0 && gameModel.HasRemoteOpponent() && playState != PlayState.WaitingForRemotePlayer;
	}

	private void SaveGameInLearningModel(GameState gameOverState)
	{
		// aiMovedFirst says whether the first mover was the AI. The diff is score0 − score1 when it was,
		// and the reverse otherwise. Example: scores 7 and 4 give 3 if the AI moved first, else
		// −3.
		bool aiMovedFirst = gameModel.players[gameModel.turnList[0].playerIndex].type == PlayerType.AI;
		int scoreDiff = gameModel.scoreList[0] - gameModel.scoreList[1];
		scoreDiff = (aiMovedFirst) ? scoreDiff : - scoreDiff;
		// The layout's hash code identifies the layout in the learning data.
		int layoutCode = gameModel.grid.trayLayout.GetHashCode();
		
		string playerName = localPlayer.iconName;
		
		learningModel.AddNewCompletedGameStoredGame(this, playerName,
			          gameModel.Opponent.shortID, gameModel.Opponent.rank,
			          aiMovedFirst, scoreDiff, layoutCode, gameModel.turnList);
		DataStorage.SaveLearningModel();
	}
	
	/// <summary>
	/// Fades the loading graphics out over one second; the callback destroys the loading root and
	/// clears loadingScreenIsFading.
	/// </summary>
	private void FadeLoadingGraphics()
	{
		GameObject loadingGraphics = GameObject.Find("Loading Screen UI Root (2D)/Camera/Loading Graphics");
		if(loadingGraphics != null)
		{
			TweenAlpha tween = TweenAlpha.Begin(loadingGraphics, 1.0f, 0.0f);
			tween.method = UITweener.Method.EaseIn;
			tween.eventReceiver = this.gameObject;
			tween.callWhenFinished = "OnLoadingGraphicsFadeFinished";
			loadingScreenIsFading = true;
		}
	}
	
	private void OnLoadingGraphicsFadeFinished()
	{
		UIRoot rootComponent = GameObject.Find("Loading Screen UI Root (2D)").GetComponent<UIRoot>();
		Destroy(rootComponent.gameObject);
		loadingScreenIsFading = false;
	}
	
	/// <summary>
	/// Updates the summary and, for the open game, the live model, which is saved at once.
	/// </summary>
	private void SetGameState(int index, GameState state)
	{
		gameSummaryList[index].state = state;
		DataStorage.needToSaveSummaries = true;
		
		if(index == currentGameIndex && gameModel != null)
		{
			gameModel.state = state;
			DataStorage.SaveModel(currentGameIndex, gameModel);
		}
	}

	private void SetGameState(GameState state)
	{
		if(currentGameIndex >= 0 && currentGameIndex < gameSummaryList.Count)
		{
			SetGameState(currentGameIndex, state);
		}
	}
	
	/// <summary>
	/// Reads the chosen background and tile set ids from PlayerPrefs, storing defaults when absent,
	/// and resolves each to a resource path from the parameter lists. The first entry is the
	/// fallback: with backgrounds [X, modernwood, Y] and "modernwood" chosen, entry 1 is used, and
	/// an unknown id uses entry 0.
	/// </summary>
	public void LoadCurrentTheme()
	{
		Dictionary<string, object> root = SELROZA.Exoset.GetRoot();
		
		// Backgrounds
		string currentBackgroundName = PlayerPrefs.GetString("Background", null);
		
		if(string.IsNullOrEmpty(currentBackgroundName))
		{
			currentBackgroundName = "modernwood";
			PlayerPrefs.SetString("Background", currentBackgroundName);
			DataStorage.needToSavePrefs = true;
		}
		
		List<object> backgroundList = (List<object>)root["Backgrounds"];
		string backgroundPath = null;
		
		for(int i = 0; i < backgroundList.Count; i++)
		{
			Dictionary<string, object> dictionary = (Dictionary<string, object>)backgroundList[i];
			string backgroundID = dictionary["id"] as string;
			
			if(i == 0 || backgroundID == currentBackgroundName)
			{
				backgroundPath = (string)dictionary["path"];
			}
		}
		
		LoadBackground(backgroundPath);
		
		// Tile Sets
		string currentTileSetName = PlayerPrefs.GetString("TileSet", null);
		
		if(string.IsNullOrEmpty(currentTileSetName))
		{
			currentTileSetName = "wood";
			PlayerPrefs.SetString("TileSet", currentTileSetName);
			DataStorage.needToSavePrefs = true;
		}
		
		List<object> tileSetList = (List<object>)root["Tile Sets"];
		string tileSetPath = null;
		
		for(int i = 0; i < tileSetList.Count; i++)
		{
			Dictionary<string, object> dictionary = (Dictionary<string, object>)tileSetList[i];
			string tileSetID = dictionary["id"] as string;
			
			if(i == 0 || tileSetID == currentTileSetName)
			{
				tileSetPath = (string)dictionary["path"];
			}
		}
		
		LoadTrayPrefab(tileSetPath);
		
		string gameEvent = "LoadTheme";
		Dictionary<string, string> gameEventParams = new Dictionary<string, string>();
		gameEventParams.Add("Background", currentBackgroundName);
		gameEventParams.Add("TileSet", currentTileSetName);
		SELROZA.Flurry.logEventWithParameters(gameEvent, gameEventParams, false);
	}
	
	private void LoadBackground(string path)
	{
		Transform container = GameObject.Find("Background").transform;
		
		// The object name is the last path segment, for example "c" from "a/b/c"; the same
		// background twice is a no-op. A GameObject named "Background" must exist in the scene.
		string name = path.Substring(path.LastIndexOf ('/') + 1);
		
		if(currentBackground != null && name == currentBackground.name)
		{
			return;
		}
		
		if(currentBackground != null)
		{
			Destroy(currentBackground.gameObject);
		}
		
		GameObject asset = (GameObject)Resources.Load(path, typeof(GameObject));
		GameObject instance = (GameObject)GameObject.Instantiate(asset.gameObject, Vector3.zero, Quaternion.identity);
		instance.transform.parent = container;
		instance.name = name;
		currentBackground = instance.GetComponent<BackgroundBehaviour>();
	}
	
	private void LoadTrayPrefab(string path)
	{
		// The prefab is reloaded only when the tile set name changes.
		string name = path.Substring(path.LastIndexOf ('/') + 1);
		
		if(trayPrefab != null && name == trayPrefab.name)
		{
			return;
		}
		
		trayPrefab = (TrayBehaviour)Resources.Load(path, typeof(TrayBehaviour));
	}
	
	public void SetGameOutOfDateFlag(int index, bool outOfDate)
	{
		// The index must be inside the list; a null slot is ignored.
		GameSummary summary = gameSummaryList[index];
		
		if(summary != null && summary.isOutOfDate != outOfDate)
		{
			// wasOutOfDate holds the previous value. The label is refreshed only on a move from
			// out-of-date to in-date.
			bool wasOutOfDate = summary.isOutOfDate;
			summary.isOutOfDate = outOfDate;
			DataStorage.needToSaveSummaries = true;
			
			// If we are going from being out-of-date to being in-date, we need to refresh the status bar
			// (If we are going from being in-date to out-of-date, the next moment will most likely contain a fetch
			// and will thus refresh the status bar when all games have been synced)
			if(index == currentGameIndex && wasOutOfDate && outOfDate == false)
			{
				SetStatusLabel();
			}
		}
	}
	
	public void SetAllGamesOutOfDateFlag(bool outOfDate)
	{
		foreach(GameSummary summary in gameSummaryList)
		{
			if(summary != null)
			{
				bool wasOutOfDate = summary.isOutOfDate;
				summary.isOutOfDate = outOfDate;
				
				// The label is refreshed when the summary sharing the open game's matchID goes
				// from out of date to up to date.
				if(currentGameIndex >= 0 && gameSummaryList[currentGameIndex] != null &&
					summary.matchID == gameSummaryList[currentGameIndex].matchID && 
					wasOutOfDate && outOfDate == false)
				{
					SetStatusLabel();
				}
			}
		}
		
		DataStorage.needToSaveSummaries = true;
	}
	
	public void HasReceivedNetworkError(CloudClientBehaviour.Request request)
	{
		// Kind of a hack to show error in list screen if we have performed an operation to remove a match
		SELROZA.ZalvaRa.Log("GameController.HasReceivedNetworkError");
		
		if(gamesWindowBehaviour.IsOpen)
		{
			gamesWindowBehaviour.ReloadList();
		}
	}
	
	public void openStore(){
		menuWindowBehaviour.SlideInStoreSubMenu(true);
	}
	
	/// <summary>
	/// A stored counter takes precedence; the parameter value is used only when none is stored. -1
	/// disables the prompt.
	/// </summary>
	public void SetupRateValues()
	{
		//check we've got a value set for Rate ints, if not, assign the exoset answer
		Dictionary<string, object> rateRoot = SELROZA.Exoset.GetRoot();
		Dictionary<string, object> dictionaryRate = (Dictionary<string, object>) rateRoot["Rate"];
		int exosetWinsBeforeRate = (int) (long) dictionaryRate["winsBeforeRate"];
		winsUntilRate = PlayerPrefs.GetInt("winsUntilRate", exosetWinsBeforeRate);
	}

	
	/// <summary>
	/// Counts down only while positive, and reaching 0 opens the rate panel. Example: starting at
	/// 3, the third win brings it to 0 and shows the panel; 0 and -1 are left alone.
	/// </summary>
	public void decRateValue()
	{
		//if we have a value, and we are not rejecting the rate panel in the first place
		if (winsUntilRate > 0) {
			//Close any existing Panel
			ratePanel.Close();
			//decrement
			--winsUntilRate;
			if (winsUntilRate == 0)
				TriggerRateThisGameForm();
			PlayerPrefs.SetInt("winsUntilRate", winsUntilRate);
			}
		}

	public void disableRate()
	{
		//Close any existing Panel
		ratePanel.Close();
		//disable board
		winsUntilRate = -1;
		PlayerPrefs.SetInt("winsUntilRate", winsUntilRate);

	}
	
	/// <summary>
	/// Restarts the countdown from the winsBeforeNextReminder parameter.
	/// </summary>
	public void resetRate()
	{
		//Close any existing Panel
		ratePanel.Close();
		Dictionary<string, object> rateRoot = SELROZA.Exoset.GetRoot();
		Dictionary<string, object> dictionaryRate = (Dictionary<string, object>) rateRoot["Rate"];
		winsUntilRate = (int) (long) dictionaryRate["winsBeforeNextReminder"];
		PlayerPrefs.SetInt("winsUntilRate", winsUntilRate);
	}
	
	public void TriggerRateThisGameForm()
	{
		ratePanel.Open();
	}
	
	public void PlayPurchaseSound()
	{
		audio.PlayOneShot(purchaseSound, NGUITools.soundVolume);
	}

	private void GetNudgeDelaysFromExoset()
	{
		// Debug builds read a separate branch; missing keys keep the current delays.
		var nudgeBranch = SELROZA.Exoset.GetBranchAsDictionary(UnityEngine.Debug.isDebugBuild ? "Nudge_DEVELOPMENT": "Nudge");
		if(nudgeBranch != null && nudgeBranch.ContainsKey("First"))
			firstNudgeDelayMinutes = (int)(long)nudgeBranch["First"];
		if(nudgeBranch != null && nudgeBranch.ContainsKey("Subsequent"))
			subsequentNudgeDelayMinutes = (int)(long)nudgeBranch["Subsequent"];
	}

	//For the purposes of a human opponent, work out what time to show the "Nudge" button after
	public void CalculateNudgeDelay()
	{
		//first check the opponent is in our friends list, if not, nudge is not appropriate.
		foreach (Identity id in cloudClient.friendSet)
		{
			Debug.Log("Friend: " + id.pseudo);
		}
		
		// Requires a valid currentGameIndex. Only friends can be nudged; anyone else gets
		// DateTime.MaxValue.
		if(cloudClient.GetFriend(gameSummaryList[currentGameIndex].opponent.pseudo) == null)
		{
			//opponent is not a friend, do not show nudge button
			nudgeDate = DateTime.MaxValue;
			Debug.Log("Cannot nudge opponent " + gameSummaryList[currentGameIndex].opponent.pseudo + ": not a friend");
		   	return;
		}

		// make sure this game is not out of date, and the opponent can receieve nudges
		if(!gameSummaryList[currentGameIndex].isOutOfDate && gameModel.Opponent.capabilities !=null && gameModel.Opponent.capabilities.Contains("n") == true)
		{
			if(gameSummaryList[currentGameIndex].HasSentNudge())
			{
				nudgeDate = gameSummaryList[currentGameIndex].lastNudgeSent + TimeSpan.FromMinutes(subsequentNudgeDelayMinutes);
			}
			else
			{
				nudgeDate = gameSummaryList[currentGameIndex].lastUpdate.ToLocalTime() + TimeSpan.FromMinutes(firstNudgeDelayMinutes);
			}
			Debug.Log("Can nudge opponent at " + nudgeDate);
		}
		else
		{
			nudgeDate = DateTime.MaxValue;
			Debug.Log("Cannot nudge opponent: out of date or not enough capabilities");
		}
	}
	
	/// <summary>
	/// Looks in the open game's players first, then the saved friend; a capability matches when it
	/// occurs anywhere in the capabilities string.
	/// </summary>
	public bool UserHasCapability(string pseudo, string capability)
	{
		//first sniff the current game summary
		if(gameModel != null)
		{
			if(gameModel.players[0].pseudo == pseudo && gameModel.players[0].capabilities != null && gameModel.players[0].capabilities.Contains(capability) == true)
			{
				return true;
			}
			if(gameModel.players[1].pseudo == pseudo  && gameModel.players[1].capabilities != null && gameModel.players[1].capabilities.Contains(capability) == true)
			{
				return true;
			}
		}

		//didn't find it in the current game, check all our saved friends.
		var friend = cloudClient.GetFriend(pseudo);
		if(friend != null && friend.capabilities != null && friend.capabilities.Contains(capability))
		{
			return true;
		}
		//if nothing worked, return false - chat not allowed, 
		return false;
	}
	
	//find out whether a player's capabilities are known at all
	public bool UserHasKnownCapabilities(string pseudo)
	{
		//first sniff the current game summary
		if(gameModel != null)
		{
			if(gameModel.players[0].pseudo == pseudo  && gameModel.players[0].capabilities != null)
			{
				return true;
			}
			if(gameModel.players[1].pseudo == pseudo  && gameModel.players[1].capabilities != null)
			{
				return true;
			}
		}
		var friend = cloudClient.GetFriend(pseudo);
		if(friend != null && friend.capabilities != null)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Opens the chat chooser when chat is enabled, none is open, and the opponent is remote with a
	/// pseudo; unknown capabilities count as allowed.
	/// </summary>
	public void OnScorePanelPressed()
	{
		if(chatModel.IsEnabled() && chatChooserPanel == null)
		{
			//check we have an online opponent
			if(gameModel.HasRemoteOpponent() && gameModel.Opponent.pseudo != null && gameModel.Opponent.pseudo != "")
			{
				//if they've got the right capability, or we can't tell, then open the chat window
				if(!UserHasKnownCapabilities(gameModel.Opponent.pseudo) || UserHasCapability(gameModel.Opponent.pseudo,"1"))
				{
					OpenChatChooserPanel();						
				}
			}
		}
	}
	public void OpenChatChooserPanel()
	{
		// The chooser opens on the local player's side, sized by which prefab index that side
		// uses.
		int playerIndex = (gameModel.players[0].type == PlayerType.Local) ? 0 : 1;
		
		chatChooserPanel = NGUITools.AddChild(bottomAnchor.gameObject, chatChooserPanelPrefab[playerIndex]).GetComponent<ChatChooserBehaviour>();
		
		chatChooserPanel.transform.position = scoresPanel.hudIconList [playerIndex].transform.position;
		
		//offset panel to be all within the tray
		Vector3 localPos = chatChooserPanel.transform.localPosition;
		// Shifts the panel 20 units towards the tray centre and 10 down so it stays inside the
		// tray.
		localPos.x += (playerIndex == 0) ? 20f : -20f;
		localPos.y -= 10f;
		chatChooserPanel.transform.localPosition = localPos;
		
        // The second argument tells the panel whether the opponent's capabilities are unknown.
        chatChooserPanel.Open(playerIndex, !UserHasKnownCapabilities(gameModel.Opponent.pseudo));
	}
	public void OpenChatBubblePanel(int playerIndex, string emoticon)
	{
		chatBubblePanel = NGUITools.AddChild(bottomAnchor.gameObject, chatBubblePanelPrefab[playerIndex]).GetComponent<ChatBubbleBehaviour>();
		
		chatBubblePanel.transform.position = scoresPanel.hudIconList [playerIndex].transform.position;
		
		//offset panel to be all within the tray
		Vector3 localPos = chatBubblePanel.transform.localPosition;
		// The bubble goes on the given side, shifted 13 units outward and 10 down, the reverse x
		// direction from the chooser.
		localPos.x += (playerIndex == 0) ? -13f : 13f;
		localPos.y -= 10f;
		chatBubblePanel.transform.localPosition = localPos;
		
		chatBubblePanel.Open(playerIndex, emoticon);
	}
}
