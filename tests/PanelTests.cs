// The panels through their tweens, the store, the camera rig, and a tutorial move handed on.
using System.IO;
using Mijnlieff.Model;
using UnityEngine;
using Xunit;

public class PanelTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so this reset runs before every test. It gives
	/// each test a landscape 1280x720 screen, a data folder of its own in a new temp directory and
	/// emptied prefs, so nothing saved leaks from one test into the next.
	/// </summary>
	public PanelTests()
	{
		Engine.Reset();
		Screen.width = 1280;
		Screen.height = 720;
		Application.dataFolder = Directory.CreateTempSubdirectory().FullName;
		PlayerPrefs.Forget();
	}

	static void Run(float a_seconds)
	{
		// Steps the engine in 0.05 s frames until a_seconds is reached, so Run(0.5f) runs about
		// ten frames. Because t is a float that adds up small errors, the count can come out one
		// frame over.
		for (float t = 0f; t < a_seconds; t += 0.05f)
		{
			Engine.RunFrame(0.05f);
		}
	}

	static T Make<T>(string a_name, Transform a_parent = null) where T : Component
	{
		GameObject go = new GameObject(a_name);
		// A null a_parent leaves the object at the scene root.
		go.transform.parent = a_parent;
		return go.AddComponent<T>();
	}

	// Built as a scene load, so that the behaviours wake once their fields are set.
	static void Scene(System.Action a_build)
	{
		// The lambda runs inside LoadScene, so fields set there are in place before the behaviours
		// wake, while fields set after Scene returns land on objects that are already awake.
		Engine.RegisterScene("test", a_build);
		Engine.LoadScene("test");
	}

	static CameraBehaviour BuildCamera()
	{
		// The rig object carries CameraMovement and is the camera's parent. Later code reaches the
		// rig through camera.transform.parent, so this nesting has to stay.
		Transform rig = Make<CameraMovement>("Camera Rig").transform;
		CameraBehaviour camera = Make<Camera>("Camera", rig).gameObject.AddComponent<CameraBehaviour>();
		camera.transform.localRotation = Quaternion.Euler(60f, 0f, 0f);
		camera.uiRoot = Make<UIRoot>("UI Root");
		return camera;
	}

	static NotificationPanelBehaviour BuildNotificationPanel()
	{
		NotificationPanelBehaviour panel = Make<NotificationPanelBehaviour>("Notification Panel");
		panel.textLabel = Make<UILabel>("Label", panel.transform);
		panel.iconSprite = Make<UISprite>("Icon", panel.transform);
		// The screen hider is its own root object, outside the panel's hierarchy.
		panel.screenHider = new GameObject("Screen Hider");
		return panel;
	}

	public class Receiver : MonoBehaviour
	{
		public int presses;

		/// <summary>
		/// This method is reached by name through SendMessage, so it counts each press that the
		/// panel passes on to eventReceiver.
		/// </summary>
		void OnNotificationButtonPressed()
		{
			presses++;
		}
	}

	[Fact]
	public void NarratorShowsEachMessageInTurnAndPassesAPressOn()
	{
		NotificationPanelBehaviour panel = null;
		Receiver receiver = null;
		Scene(() => { panel = BuildNotificationPanel(); receiver = Make<Receiver>("Receiver"); });
		panel.eventReceiver = receiver.gameObject;
		// The first message lasts 1 s and the second lasts 998 s. The second therefore stays up
		// until it is pressed, and the timing of the asserts below rests on these two durations.
		panel.DisplayVikingNotification("magnus", "first", 1f);
		panel.DisplayTutorialNotification("second", true, 998f);

		// After 0.1 s the first message is still sliding in, after 0.6 s in all it is showing, and
		// after 2.1 s its 1 s has run out and the second has taken its place.
		Run(0.1f);
		Assert.Equal(NotificationPanelBehaviour.State.SlidingIn, panel.state);
		Assert.Equal("first", panel.textLabel.text);
		Run(0.5f);
		Assert.Equal(NotificationPanelBehaviour.State.Showing, panel.state);
		Run(1.5f);
		Assert.Equal("second", panel.textLabel.text);
		// The true passed with the tutorial message goes with the hider being active while that
		// message shows.
		Assert.True(panel.screenHider.activeSelf);

		// A single press both starts the slide out and passes one press to the receiver; the two
		// asserts below check both.
		panel.SendMessage("OnNotificationPressed");
		Assert.Equal(NotificationPanelBehaviour.State.SlidingOut, panel.state);
		Assert.Equal(1, receiver.presses);
		Run(0.6f);
		Assert.Equal(NotificationPanelBehaviour.State.Hidden, panel.state);
		Assert.Empty(panel.notificationQueue);
		// Once the panel is hidden, the queue is empty and the hider is off again.
		Assert.False(panel.screenHider.activeSelf);
	}

	[Fact]
	public void DismissingTheTutorialsMessagesKeepsTheOthers()
	{
		NotificationPanelBehaviour panel = null;
		Scene(() => panel = BuildNotificationPanel());
		panel.DisplayTutorialNotification("tutorial 1", false, 998f);
		panel.DisplayAchievementNotification("achievement", "achievement-Tutorial-icon");
		panel.DisplayTutorialNotification("tutorial 2", false, 998f);
		// After 0.6 s the first tutorial message is on screen, with the achievement and the second
		// tutorial message queued behind it.
		Run(0.6f);

		panel.DismissAllTutorialNotifications();
		Run(1f);
		Assert.Equal("achievement", panel.textLabel.text);
		// Only the achievement is left, and it still counts in the queue while it is on screen.
		Assert.Single(panel.notificationQueue);
	}

	[Fact]
	public void TutorialMoveWaitsForTheNarratorThenEndsTheMove()
	{
		GameController gameController;
		// The GameController is made inside the BuildAssets scope, before the scene is built, and
		// it is then handed its tray from inside the scene build.
		using (Engine.BuildAssets())
		{
			gameController = Make<GameController>("GameController");
			// The portrait and landscape prefabs are one and the same object.
			gameController.tutorialLabelPortraitPrefab = gameController.tutorialLabelLandscapePrefab = new GameObject("Tutorial Label");
		}
		NotificationPanelBehaviour panel = null;
		Scene(() => { BuildCamera(); panel = BuildNotificationPanel(); gameController.tray = Make<TrayBehaviour>("Tray"); });
		gameController.localPlayer = new Identity("Player", "p", "player", PlayerType.Local, 0);
		DataStorage.gameController = gameController;
		TutorialHelper tutorial = gameController.tutorialHelper = new TutorialHelper(gameController, panel);
		gameController.playState = PlayState.WaitingForTutorial;

		// The welcome hides the screen until the player taps it away.
		tutorial.UpdateState(PlayState.WaitingForTutorial, 0f);
		// At time 0 the state does not move on while the welcome is waiting.
		Assert.Equal(PlayState.WaitingForTutorial, gameController.playState);
		Run(0.6f);
		tutorial.OnPress(true);
		Run(0.6f);
		// Once the press has dismissed the welcome and 0.6 s have passed, the update at 1.2 s ends
		// the move.
		tutorial.UpdateState(PlayState.WaitingForTutorial, 1.2f);
		Assert.Equal(PlayState.EndOfMove, gameController.playState);
	}

	[Fact]
	public void ChatBubbleShowsTheEmoticonThenClosesByItself()
	{
		ChatBubbleBehaviour bubble = null;
		Scene(() =>
		{
			bubble = Make<ChatBubbleBehaviour>("Chat Bubble");
			bubble.gameObject.AddComponent<UIPanel>();
			bubble.emoticonSprite = Make<UISprite>("Sprite", bubble.transform);
			bubble.emoticonLabel = Make<UILabel>("Label", bubble.transform);
		});
		bubble.Open(1, "wow");
		// Open sets the sprite at once, before any frame has run.
		Assert.Equal("wow", bubble.emoticonSprite.spriteName);
		Run(0.5f);
		Assert.Equal(PanelState.Open, bubble.state);
		// The bubble waits displaySeconds while open and then starts closing without being told
		// to.
		Run(bubble.displaySeconds);
		Assert.Equal(PanelState.Closing, bubble.state);
		Run(0.6f);
		// Unity's overloaded == treats a destroyed object as null, so this check proves the bubble
		// was destroyed after it closed.
		Assert.True(bubble == null);
	}

	[Theory]
	[InlineData(1280, 720, false)]
	[InlineData(720, 1280, true)]
	public void RigBringsTheWholeTrayIntoView(int a_width, int a_height, bool a_portrait)
	{
		Screen.width = a_width;
		Screen.height = a_height;
		CameraBehaviour camera = null;
		Scene(() => camera = BuildCamera());
		// The landscape case comes out false and the portrait case true.
		Assert.Equal(a_portrait, camera.IsPortrait());

		camera.SetCameraRigToViewGame(new GridModel(6, 4), TileColour.Dark, true);
		CameraMovement movement = camera.transform.parent.GetComponent<CameraMovement>();
		Assert.True(movement.IsMoving());
		// 1.2 s is long enough for the rig to finish its move in both screen shapes.
		Run(1.2f);
		Assert.False(movement.IsMoving());

		// A landscape rig goes round to the dark side; in portrait the tray turns instead.
		Assert.Equal(a_portrait ? 0f : 180f, camera.transform.parent.eulerAngles.y, 1);
		for (int corner = 0; corner < 4; corner++)
		{
			// Bit 0 of corner picks x and bit 1 picks z. Corner 0 is (-4.3, 0, -2), corner 1 is
			// (4.3, 0, -2), corner 2 is (-4.3, 0, 2) and corner 3 is (4.3, 0, 2); each must
			// project inside the screen.
			Vector3 point = camera.camera.WorldToScreenPoint(new Vector3((corner & 1) == 0 ? -4.3f : 4.3f, 0f, (corner & 2) == 0 ? -2f : 2f));
			Assert.InRange(point.x, 0f, a_width);
			Assert.InRange(point.y, 0f, a_height);
		}
	}

	[Fact]
	public void RematchPanelStaysForATapOnItsBackgroundAndClosesForOneOutside()
	{
		RematchPanelBehaviour panel = null;
		Scene(() =>
		{
			// A bare object named GameController sits in the scene while the panel wakes.
			new GameObject("GameController");
			panel = Make<UIPanel>("Rematch Panel").gameObject.AddComponent<RematchPanelBehaviour>();
			panel.backgroundSprite = Make<UISprite>("Background", panel.transform);
		});
		// The background is 400 wide and 300 high. The first tap, 150 across and 100 down, is
		// within half of each size, while the second, 250 across, is past half the width.
		panel.backgroundSprite.width = 400;
		panel.backgroundSprite.height = 300;
		// The state is set directly, so the test starts from an open panel with no opening tween.
		panel.state = PanelState.Open;

		UICamera.lastHit.point = panel.transform.TransformPoint(new Vector3(150f, -100f, 0f));
		panel.SendMessage("OnClick");
		Assert.Equal(PanelState.Open, panel.state);
		UICamera.lastHit.point = panel.transform.TransformPoint(new Vector3(250f, 0f, 0f));
		panel.SendMessage("OnClick");
		Assert.Equal(PanelState.Closing, panel.state);
	}

	static AlertPanelBehaviour BuildAlertPanel()
	{
		AlertPanelBehaviour alert = Make<UIPanel>("Alert Panel").gameObject.AddComponent<AlertPanelBehaviour>();
		alert.titleLabel = Make<UILabel>("Title", alert.transform);
		alert.contentLabel = Make<UILabel>("Content", alert.transform);
		alert.contentLabel.bitmapFont = Make<UIFont>("Font", alert.transform);
		alert.background = Make<UISprite>("Background", alert.transform);
		// One button stands for all three.
		alert.leftButton = alert.rightButton = alert.centreButton = Make<UIButton>("Button", alert.transform);
		// The shared button gets a label and a background sprite as its children.
		Make<UILabel>("Label", alert.centreButton.transform);
		Make<UISprite>("Background", alert.centreButton.transform);
		// The alert panel starts inactive, so the store test's IsOpen check shows that a purchase
		// opened it.
		alert.gameObject.SetActive(false);
		return alert;
	}

	static MenuWindowBehaviour BuildMenu(BillingStandIn a_billing)
	{
		// Sets the store settings and loads the Exoset config, base and then the Android overlay,
		// before any behaviour that reads them is built.
		SELROZA.ApplicationParameters.appStorePrefix = "com.lannelor.mijnlieff.";
		SELROZA.ApplicationParameters.store = "google";
		SELROZA.Exoset.SetBaseTextAsset(Resources.Load("Exoset/base") as TextAsset);
		SELROZA.Exoset.SetOverlayTextAsset(Resources.Load("Exoset/overlay-android") as TextAsset);
		SELROZA.Exoset.Load();
		AndroidJavaObject.Register("com.unity3d.player.UnityPlayer", new UnityPlayerStandIn());
		AndroidJavaObject.Register("com.lannelor.ctl.AWInAppBillingActivity", a_billing);
		GameController gameController;
		GameObject entry;
		using (Engine.BuildAssets())
		{
			gameController = Make<GameController>("GameController");
			gameController.gameObject.AddComponent<AudioSource>();
			gameController.gamesWindowBehaviour = gameController.gameObject.AddComponent<GamesWindowBehaviour>();
			// The store entry is made inside the assets scope and used as the prefab that fills
			// the store table.
			entry = Make<UIButton>("Store Entry").gameObject;
			entry.AddComponent<UIButtonMessage>();
			Make<UILabel>("Label", entry.transform);
			Make<UISprite>("Sprite", entry.transform);
		}
		MenuWindowBehaviour menu = null;
		Scene(() =>
		{
			BuildCamera();
			menu = Make<MenuWindowBehaviour>("Menu Window");
			menu.gameController = gameController;
			menu.menuNotificationBadge = Make<NotificationBadgeScript>("Badge").gameObject;
			Make<UILabel>("Label", menu.menuNotificationBadge.transform);
			Make<UISprite>("Sprite", menu.menuNotificationBadge.transform);
			menu.mainPanel = Make<UIPanel>("Main Menu", menu.transform).gameObject;
			// Both the main panel and the store panel start 600 to the left, and sliding in brings
			// them to x 0.
			menu.mainPanel.transform.localPosition = new Vector3(-600f, 0f, 0f);
			menu.storePanel = Make<UIPanel>("Store", menu.transform).gameObject;
			menu.storePanel.transform.localPosition = new Vector3(-600f, 0f, 0f);
			menu.storeTable = Make<UITable>("Table", menu.storePanel.transform);
			menu.storeEntryPrefab = entry;
			gameController.alertPanel = BuildAlertPanel();
		});
		gameController.appStore = new SELROZA.AppStore.NativeAppStore();
		// Adverts are on at the start, so the store test can see a paid purchase turn them off.
		CameraBehaviour.instance.EnableAdvert();
		return menu;
	}

	[Fact]
	public void MenuAndStoreSlideInAndOut()
	{
		MenuWindowBehaviour menu = BuildMenu(new BillingStandIn());
		menu.SendMessage("OnMenuButtonPressed");
		Assert.Equal(PanelState.Opening, menu.panelState);
		Run(0.6f);
		Assert.Equal(PanelState.Open, menu.panelState);
		Assert.Equal(0f, menu.mainPanel.transform.localPosition.x, 1);

		menu.SendMessage("OnStoreButtonPressed");
		Run(0.6f);
		Assert.Equal(PanelState.Open, menu.submenuPanelState);
		menu.OnOutsideButtonPressed();
		Run(0.6f);
		Assert.Equal(PanelState.Closed, menu.panelState);
		Assert.Equal(PanelState.Closed, menu.submenuPanelState);
		// Closing from the outside button closes both panels, and all of mainPanel, storePanel and
		// IsOpen end up off.
		Assert.False(menu.mainPanel.activeSelf || menu.storePanel.activeSelf || menu.IsOpen);

		// Sent from a panel's offer, the store comes alone and going back returns to the game.
		menu.SlideInStoreSubMenu(false);
		Run(0.6f);
		Assert.True(menu.IsOpen);
		// The store came alone here, so the main menu stays closed.
		Assert.Equal(PanelState.Closed, menu.panelState);
		menu.OnSubmenuBack();
		Run(0.6f);
		Assert.False(menu.IsOpen);
	}

	[Fact]
	public void StoreBuysTheProductPressedAndOnlyAPaidOneIsGranted()
	{
		BillingStandIn billing = new BillingStandIn();
		MenuWindowBehaviour menu = BuildMenu(billing);
		SELROZA.AppStore.AppStore store = menu.gameController.appStore;
		menu.SlideInStoreSubMenu(false);
		Run(0.6f);
		Transform noads = menu.storeTable.transform.Find("noads");
		// The store table holds one child for each product in the store's list.
		Assert.Equal(store.productList.Count, menu.storeTable.transform.childCount);

		// No payment has been set up, so this first press leaves noads unbought, keeps the adverts
		// and opens the alert panel.
		menu.SendMessage("OnProductPressed", noads.gameObject);
		Run(0.2f);
		Assert.False(store.HasPurchasedProduct("noads"));
		Assert.True(CameraBehaviour.instance.advertEnabled);
		Assert.True(menu.gameController.alertPanel.IsOpen());

		// Only after PayNextPurchase does the same press grant noads, which turns the adverts off
		// and disables its button.
		billing.PayNextPurchase();
		menu.SendMessage("OnProductPressed", menu.storeTable.transform.Find("noads").gameObject);
		Run(0.2f);
		Assert.True(store.HasPurchasedProduct("noads"));
		Assert.False(CameraBehaviour.instance.advertEnabled);
		Assert.False(menu.storeTable.transform.Find("noads").GetComponent<UIButton>().isEnabled);
	}
}
