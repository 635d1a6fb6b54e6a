// The start's scene builders: the objects that the two scenes hold, and the prefabs that their
// fields and Resources.Load name - only what the code looks up or dereferences. There is no art:
// sprites, labels and textures are blank widgets.
using Mijnlieff.Model;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Builds the objects of the loading scene and the game scene, and the prefabs they refer to,
	/// all as blank widgets with no art. Register must run first: inside one Engine.BuildAssets
	/// scope it makes the shared font and registers the tray and background prefabs under their
	/// Resources paths, then gives the engine a builder for the "Loading" scene and one for the
	/// "4x4" scene. The game scene's prefabs are built lazily, on the first BuildGameScene call,
	/// and kept in static fields that later builds reuse. The small builders Make, Label, Panel and
	/// Button do the parenting, layer copying and wiring that the scene and prefab builders share,
	/// and every label they make takes s_font, so s_font has to exist before any label is built.
	/// </summary>
	static class Scenes
	{
		/// <summary>
		/// Registered with BuildLoadingScene in Register, and the name Program passes to
		/// Engine.LoadScene to start the game.
		/// </summary>
		public const string first = "Loading";

		/// <summary>
		/// Created in Register; each label built through Label uses it, and the status label and
		/// the intro panel also take it as their phone font, so a label built before Register has
		/// no font.
		/// </summary>
		static UIFont s_font;

		#region Builders

		/// <summary>
		/// Local placement: SetParent with false keeps no world position, so a_x, a_y, a_z are
		/// relative to the parent. The child takes the parent's layer only at creation; changing
		/// the parent's layer afterwards does not reach the child. With a null parent the object
		/// sits at the scene root on the default layer.
		/// </summary>
		static GameObject Make(Transform a_parent, string a_name, float a_x = 0f, float a_y = 0f, float a_z = 0f)
		{
			GameObject go = new GameObject(a_name);
			if (a_parent != null)
			{
				go.transform.SetParent(a_parent, false);
				go.layer = a_parent.gameObject.layer;
			}
			go.transform.localPosition = new Vector3(a_x, a_y, a_z);
			return go;
		}

		/// <summary>
		/// Same as Make but with z left at 0; it returns the added component, and callers reach the
		/// object through that component's gameObject or transform.
		/// </summary>
		static T Make<T>(Transform a_parent, string a_name, float a_x = 0f, float a_y = 0f) where T : Component
		{
			return Make(a_parent, a_name, a_x, a_y).AddComponent<T>();
		}

		/// <summary>
		/// 400 wide and 30 high by default; callers that need more room widen it afterwards, as the
		/// loading tip does with 800.
		/// </summary>
		static UILabel Label(Transform a_parent, string a_name, float a_x = 0f, float a_y = 0f)
		{
			UILabel label = Make<UILabel>(a_parent, a_name, a_x, a_y);
			label.bitmapFont = s_font;
			label.height = 30;
			label.width = 400;
			return label;
		}

		/// <summary>
		/// A panel built with a_active false starts inactive, so nothing under it is active in the
		/// hierarchy, and Scene.TryFind, which matches active objects only, cannot reach it until
		/// something turns it on.
		/// </summary>
		static UIPanel Panel(Transform a_parent, string a_name, bool a_active = true)
		{
			UIPanel panel = Make<UIPanel>(a_parent, a_name);
			panel.gameObject.SetActive(a_active);
			return panel;
		}

		static UIButton Button(Transform a_parent, string a_name, GameObject a_target, string a_function, string a_key = null, float a_x = 0f, float a_y = 0f)
		{
			// The plain UIButton form of the generic builder below.
			return Button<UIButton>(a_parent, a_name, a_target, a_function, a_key, a_x, a_y);
		}

		/// <summary>
		/// A button with its "Background" and "Label" (the text of a_key in the game's language),
		/// whose click sends a_function to a_target.
		/// </summary>
		static T Button<T>(Transform a_parent, string a_name, GameObject a_target, string a_function, string a_key = null, float a_x = 0f, float a_y = 0f) where T : UIButton
		{
			GameObject go = Make(a_parent, a_name, a_x, a_y);
			// The collider makes the button touchable: Session.Send refuses any object without a
			// Collider.
			go.AddComponent<BoxCollider>();
			UIButtonMessage message = go.AddComponent<UIButtonMessage>();
			// a_target may be null, as ButtonPrefab passes it; then the owner that instantiates
			// the button has to set the target.
			message.target = a_target;
			message.functionName = a_function;
			Make<UISprite>(go.transform, "Background").height = 40;
			UILabel label = Label(go.transform, "Label");
			// With no key the label gets no UILocalize, so its text comes only from whatever code
			// writes it.
			if (a_key != null)
			{
				Localize(label, a_key);
			}
			return go.AddComponent<T>();
		}

		static void Localize(UILabel a_label, string a_key)
		{
			// UILocalize fills the label from the game's language table by this key.
			a_label.gameObject.AddComponent<UILocalize>().key = a_key;
		}

		#endregion

		public static void Register()
		{
			// The font, the four tray and background prefabs are all created inside this scope;
			// the scene builders are registered after it closes.
			using (Engine.BuildAssets())
			{
				s_font = new GameObject("Font").AddComponent<UIFont>();
				s_font.pixelSize = 1f;
				foreach (string path in new[] { "TileSets/wood", "TileSets/stone" })
				{
					// The name after the slash names the prefab and its art child: "TileSets/wood"
					// gives "wood". The full path is the key that Resources.Load uses.
					Resources.Register(path, TrayPrefab(path.Substring(path.IndexOf('/') + 1)).gameObject);
				}
				foreach (string path in new[] { "Backgrounds/modernwood", "Backgrounds/slate" })
				{
					// "Backgrounds/slate" gives an object named "slate" holding only a
					// BackgroundBehaviour.
					Resources.Register(path, new GameObject(path.Substring(path.IndexOf('/') + 1), typeof(BackgroundBehaviour)));
				}
			}
			// The engine builds a scene by its name through these builders; "4x4" is the name of
			// the game scene.
			Engine.RegisterScene(first, BuildLoadingScene);
			Engine.RegisterScene("4x4", BuildGameScene);
		}

		#region Loading scene

		static void BuildLoadingScene()
		{
			GameObject rig = Make(null, "Loading Camera Rig");
			// Six up and six back with a 45 degree pitch, the camera looks down along (0, -0.71,
			// 0.71); about 8.5 units along that line it reaches the rig's origin.
			GameObject camera = Make(rig.transform, "Camera", 0f, 6f, -6f);
			camera.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
			camera.AddComponent<Camera>();
			LoadingScreenBehaviour loading = camera.AddComponent<LoadingScreenBehaviour>();

			UIRoot root = Make<UIRoot>(null, "Loading Screen UI Root (2D)");
			GameObject uiCamera = Make(root.transform, "Camera");
			uiCamera.AddComponent<Camera>().orthographic = true;
			// The loading behaviour's fields are wired here rather than found by name, so each
			// widget it uses must be assigned before the scene runs.
			loading.loadingGraphicsPanel = Panel(uiCamera.transform, "Loading Graphics");
			loading.tipLabel = Label(loading.loadingGraphicsPanel.transform, "Tip", 0f, -200f);
			loading.tipLabel.width = 800;
			// The tip starts hidden.
			loading.tipLabel.gameObject.SetActive(false);
			loading.loadingBarFill = Make<UISprite>(loading.loadingGraphicsPanel.transform, "Loading Bar", 0f, -300f);
		}

		#endregion

		#region Tray prefabs

		/// <summary>
		/// Indexed by the TileType value, so TileType 0 to 3 map to Diagonal, Straight, Puller and
		/// Pusher; a TileType outside 0 to 3 would fall off this table.
		/// </summary>
		static readonly string[] s_tileNames = { "Diagonal", "Straight", "Puller", "Pusher" };

		/// <summary>
		/// Called once per tile set, so each set gets its own eight tile prefabs, its own board
		/// prefab and its own physic materials; nothing is shared between sets.
		/// </summary>
		static TrayBehaviour TrayPrefab(string a_name)
		{
			TrayBehaviour tray = new GameObject(a_name).AddComponent<TrayBehaviour>();
			// The set's art, blank, under its name.
			Make(tray.transform, a_name);
			tray.lightStack = Make(tray.transform, "Light Stack").transform;
			tray.darkStack = Make(tray.transform, "Dark Stack").transform;
			// The cursor starts inactive.
			tray.cursor = Make<CursorBehaviour>(tray.transform, "Cursor");
			tray.cursor.gameObject.SetActive(false);
			// The drag zone sits 0.05 below the tray's origin and is 0.1 high, so its box spans y
			// -0.1 to 0; it is on layer 10, apart from tiles on 9 and the board on 8.
			tray.dragZone = Make(tray.transform, "Drag Zone", 0f, -0.05f);
			tray.dragZone.layer = 10;
			tray.dragZone.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 1f);
			// The table under everything, where a tile dropped off the board comes to rest.
			BoxCollider table = Make(tray.transform, "Table", 0f, -0.6f).AddComponent<BoxCollider>();
			// Centred 0.6 down and 1 high, the table's top is at y -0.1, and at 40 by 40 it
			// reaches far beyond the 2 by 2 board.
			table.size = new Vector3(40f, 1f, 40f);
			tray.lightTilePrefab = new TileBehaviour[4];
			tray.darkTilePrefab = new TileBehaviour[4];
			// Slot i of each array holds the tile of TileType i, for both colours.
			for (int i = 0; i < 4; i++)
			{
				tray.lightTilePrefab[i] = TilePrefab(TileColour.Light, (TileType)i);
				tray.darkTilePrefab[i] = TilePrefab(TileColour.Dark, (TileType)i);
			}
			tray.boardPrefab = BoardPrefab();
			// Effects are a bare object with a ParticleSystem; both physic materials below keep
			// their default values.
			tray.effectsPrefab = new GameObject("Effects", typeof(ParticleSystem));
			tray.bouncyTilePhysic = new PhysicMaterial();
			tray.initialTilePhysic = new PhysicMaterial();
			return tray;
		}

		static TileBehaviour TilePrefab(TileColour a_colour, TileType a_type)
		{
			// The name joins the colour and the type, as "Light Diagonal" for TileColour.Light and
			// TileType 0.
			GameObject go = new GameObject(a_colour + " " + s_tileNames[(int)a_type], typeof(Rigidbody), typeof(AudioSource));
			go.layer = 9;
			// Tiles are on layer 9 with a 0.8 by 0.06 by 0.8 box, narrower than the board's
			// one-unit cells.
			go.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.06f, 0.8f);
			TileBehaviour tile = go.AddComponent<TileBehaviour>();
			tile.colour = a_colour;
			tile.type = a_type;
			return tile;
		}

		/// <summary>
		/// A 2x2 board on layer 8, its top at the table's height, with a highlight and a blocked
		/// mark over each of its cells.
		/// </summary>
		static BoardBehaviour BoardPrefab()
		{
			BoardBehaviour board = new GameObject("Board").AddComponent<BoardBehaviour>();
			board.gameObject.layer = 8;
			BoxCollider box = board.gameObject.AddComponent<BoxCollider>();
			// A box 0.1 high centred at y -0.05 spans -0.1 to 0, so the board's top face is at its
			// origin and the cell marks at 0.01 lie just above it.
			box.size = new Vector3(2f, 0.1f, 2f);
			box.center = new Vector3(0f, -0.05f, 0f);
			board.tileHightlight = new GameObject[4];
			board.tileBlocked = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				// Cells run left to right, then near to far: i=0 gives (-0.5, 0.5), i=1 (0.5,
				// 0.5), i=2 (-0.5, -0.5), i=3 (0.5, -0.5).
				float x = (i % 2 == 0) ? -0.5f : 0.5f, z = (i < 2) ? 0.5f : -0.5f;
				board.tileHightlight[i] = Make(board.transform, "Highlight", x, 0.01f, z);
				board.tileBlocked[i] = Make(board.transform, "Blocked", x, 0.01f, z);
				// Every highlight starts visible and every blocked mark hidden.
				board.tileBlocked[i].SetActive(false);
			}
			return board;
		}

		#endregion

		#region Game scene prefabs

		/// <summary>
		/// Built once by BuildPrefabs and shared by every later build of the game scene;
		/// s_gameEntry also serves as the sign that they exist.
		/// </summary>
		static GameObject s_statusRematch, s_statusAccept, s_statusRemove, s_statusChallenge, s_statusNudge;
		static GameObject s_rematchPanel, s_challengePanel, s_tutorialLabel, s_gameEntry, s_title, s_findFriends, s_logOut, s_invite, s_unlockSlots, s_networkError, s_storeEntry;
		static GameObject[] s_chatChoosers, s_chatBubbles;
		static LayoutCheckboxBehaviour s_layoutCheckbox;

		static T Tween<T>(GameObject a_go) where T : UITweener
		{
			// Added disabled so the tween does nothing until its owner enables it.
			T tween = a_go.AddComponent<T>();
			tween.enabled = false;
			return tween;
		}

		/// <summary>
		/// A button prefab whose click its owner aims at a handler.
		/// </summary>
		static GameObject ButtonPrefab(string a_name, string a_function, string a_key)
		{
			// Made at the root with no target, so the owner that copies it must aim the click.
			return Button(null, a_name, null, a_function, a_key).gameObject;
		}

		static void BuildPrefabs()
		{
			using (Engine.BuildAssets())
			{
				s_statusRematch = ButtonPrefab("Rematch Button", "OnRematchButtonPressed", "GameOverButton_Rematch");
				// Each status prefab sends its own handler; the owner later supplies the target.
				s_statusAccept = ButtonPrefab("Accept Rematch Button", "OnRematchAcceptButtonPressed", "GameOverButton_AcceptRematch");
				s_statusRemove = ButtonPrefab("Remove Button", "OnRemoveMatchButtonPressed", "GameOverButton_Remove");
				// No UILocalize: StatusPanelBehaviour writes this label with the next viking's name.
				s_statusChallenge = ButtonPrefab("Challenge Viking Button", "OnChallengeButtonPressed", null);
				s_statusNudge = ButtonPrefab("Nudge Button", "OnNudgeButtonPressed", "GameOverButton_Nudge");
				s_title = new GameObject("Title");
				// Title is a bare object whose only child is a label also named "Title".
				Label(s_title.transform, "Title");
				s_findFriends = ButtonPrefab("Find Friends", "OnFacebookButtonPressed", "GamesList_FindFriends");
				Make<UISprite>(s_findFriends.transform, "Service Logo 1");
				Make<UISprite>(s_findFriends.transform, "Service Logo 2");
				s_logOut = ButtonPrefab("Log Out", "OnFacebookButtonPressed", "GamesList_LogOut");
				// UIDragScrollView lets a drag that starts on this entry scroll the list it sits
				// in.
				s_logOut.AddComponent<UIDragScrollView>();
				s_invite = ButtonPrefab("Invite Friends", "OnInviteFriendsButtonPressed", "GamesList_InviteFriends");
				s_invite.AddComponent<UIDragScrollView>();
				// The label is renamed "Name" before the centred copy is added, so that the lookup
				// by "Label" finds the only label, and the later lookups by name find exactly one
				// child each.
				s_invite.transform.Find("Label").name = "Name";
				Localize(Label(s_invite.transform, "Name (centred)"), "GamesList_InviteFriends");
				// The centred name starts hidden; the status label sits 20 below the name.
				s_invite.transform.Find("Name (centred)").gameObject.SetActive(false);
				Label(s_invite.transform, "Status", 0f, -20f);
				s_unlockSlots = ButtonPrefab("Unlock Slots", "OnUnlockSlotsButtonPressed", "GamesList_UnlockSlots");
				s_networkError = ButtonPrefab("Network Error", "OnNetworkErrorButtonPressed", "GamesList_NetworkError");
				// Renamed to "Name" like the invite entry, but with no centred copy.
				s_networkError.transform.Find("Label").name = "Name";
				s_gameEntry = GameEntryPrefab();
				// Built before the rematch and challenge panels, which copy this field; in the
				// other order they would hold null.
				s_layoutCheckbox = LayoutCheckboxPrefab();
				s_rematchPanel = RematchPanelPrefab();
				s_challengePanel = ChallengePanelPrefab();
				// Slot 0 is the left-hand chooser and slot 1 the right-hand one.
				s_chatChoosers = new[] { ChatChooserPrefab("left"), ChatChooserPrefab("right") };
				s_chatBubbles = new[] { ChatBubblePrefab(), ChatBubblePrefab() };
				// A bare object, with no label component.
				s_tutorialLabel = new GameObject("Tutorial Label");
				// No key, so the store entry's label gets no UILocalize.
				s_storeEntry = ButtonPrefab("Store Entry", "OnProductPressed", null);
				Make<UISprite>(s_storeEntry.transform, "Sprite");
			}
		}

		/// <summary>
		/// A row of the games list, its widgets right of its origin, as the table lays rows out;
		/// the remove button lies under its left end until the row slides right.
		/// </summary>
		static GameObject GameEntryPrefab()
		{
			// The row's own collider and UIButtonMessage make a tap on it send
			// OnEntryButtonPressed, to a target that is not set here.
			GameEntryBehaviour entry = new GameObject("Game Entry", typeof(BoxCollider), typeof(UIDragScrollView)).AddComponent<GameEntryBehaviour>();
			UIButtonMessage message = entry.gameObject.AddComponent<UIButtonMessage>();
			message.functionName = "OnEntryButtonPressed";
			// Centred at x 300 and 600 wide, the background spans 0 to 600 from the row's origin.
			UISprite background = Make<UISprite>(entry.transform, "Background", 300f);
			background.width = 600;
			background.height = 60;
			// At x 48 and 96 wide, the remove button spans 0 to 96, under the row's left end.
			entry.removeButton = Button(entry.transform, "Remove Button", entry.gameObject, "OnRemoveButtonPressed", "GamesList_Remove", 48f);
			// Its collider starts disabled, so a "send" to it reports that it can't be pressed
			// until something enables the collider.
			entry.removeButton.collider.enabled = false;
			entry.removeButton.transform.Find("Background").GetComponent<UISprite>().width = 96;
			entry.removeButton.transform.Find("Label").GetComponent<UILabel>().width = 96;
			// The profile texture is 50 wide at x 50, spanning 25 to 75; the name and status
			// labels sit 10 above and 15 below the row's middle.
			entry.profileTexture = Make<ProfileTextureBehaviour>(entry.transform, "Profile", 50f);
			entry.profileTexture.gameObject.AddComponent<UITexture>().width = 50;
			entry.nameLabel = Label(entry.transform, "Name", 300f, 10f);
			entry.statusLabel = Label(entry.transform, "Status", 300f, -15f);
			// The "Drag" child has its own collider at the row's origin.
			Make<GameEntryDragBehaviour>(entry.transform, "Drag").gameObject.AddComponent<BoxCollider>();
			return entry.gameObject;
		}

		static LayoutCheckboxBehaviour LayoutCheckboxPrefab()
		{
			LayoutCheckboxBehaviour box = new GameObject("Layout Checkbox", typeof(UIToggle), typeof(BoxCollider)).AddComponent<LayoutCheckboxBehaviour>();
			UIButtonMessage message = box.gameObject.AddComponent<UIButtonMessage>();
			message.functionName = "OnDisabledBoardPressed";
			// The checkbox's UIButtonMessage starts disabled.
			message.enabled = false;
			box.backgroundSprite = Make<UISprite>(box.transform, "Background");
			box.boardSprites = new UISprite[4];
			for (int i = 0; i < 4; i++)
			{
				// Four sprites named "Board 0" to "Board 3", each 34 high.
				box.boardSprites[i] = Make<UISprite>(box.transform, "Board " + i);
				box.boardSprites[i].height = 34;
			}
			// The "Disabled" mark starts hidden and the checkmark shown.
			Make(box.transform, "Disabled").SetActive(false);
			Make(box.transform, "Checkmark");
			return box;
		}

		static GameObject RematchPanelPrefab()
		{
			RematchPanelBehaviour panel = new GameObject("Rematch Panel", typeof(UIPanel), typeof(BoxCollider)).AddComponent<RematchPanelBehaviour>();
			panel.layoutCheckboxesParent = Make(panel.transform, "Layouts").transform;
			panel.backgroundSprite = Make<UISprite>(panel.transform, "Background");
			// The phone and tablet checkbox prefabs are the same object.
			panel.layoutCheckboxPrefab = panel.layoutCheckboxTabletPrefab = s_layoutCheckbox;
			return panel.gameObject;
		}

		static GameObject ChallengePanelPrefab()
		{
			ChallengeFriendPanelBehaviour panel = new GameObject("Challenge Panel", typeof(UIPanel)).AddComponent<ChallengeFriendPanelBehaviour>();
			panel.nameLabel = Label(panel.transform, "Name", 0f, 150f);
			panel.layoutCheckboxesParent = Make(panel.transform, "Layouts").transform;
			panel.layoutCheckboxPrefab = s_layoutCheckbox;
			panel.okButton = Button(panel.transform, "Play Button", panel.gameObject, "OnPlayPressed", "Challenge_Play", 100f, -150f);
			panel.cancelButton = Button(panel.transform, "Cancel Button", panel.gameObject, "OnCancelPressed", "Alert_Cancel", -100f, -150f);
			return panel.gameObject;
		}

		static GameObject ChatChooserPrefab(string a_side)
		{
			ChatChooserBehaviour chooser = new GameObject("Chat Chooser", typeof(UIPanel)).AddComponent<ChatChooserBehaviour>();
			chooser.entriesParent = Make(chooser.transform, "Entries").transform;
			chooser.background = Make<UISprite>(chooser.transform, "Background");
			// The side picks the sprite name, giving "Speech Bubble (left)" or "Speech Bubble
			// (right)"; the atlas is a UIAtlas on a child of the chooser.
			chooser.background.spriteName = "Speech Bubble (" + a_side + ")";
			chooser.background.atlas = Make<UIAtlas>(chooser.transform, "Atlas");
			// The "Outside" button sits at the chooser's origin, with no localized text.
			Button(chooser.transform, "Outside", chooser.gameObject, "OnOutsidePressed");
			// The chat entry is its own root object, not a child of the chooser; its click sends
			// OnEntryPressed to a target not set here.
			UISprite entry = new GameObject("Chat Entry", typeof(BoxCollider)).AddComponent<UISprite>();
			entry.height = 40;
			entry.gameObject.AddComponent<UIButtonMessage>().functionName = "OnEntryPressed";
			Make<UISprite>(entry.transform, "Sprite");
			Label(entry.transform, "Label", 40f);
			chooser.chatEntryPrefab = entry.gameObject;
			return chooser.gameObject;
		}

		static GameObject ChatBubblePrefab()
		{
			ChatBubbleBehaviour bubble = new GameObject("Chat Bubble", typeof(UIPanel)).AddComponent<ChatBubbleBehaviour>();
			bubble.emoticonSprite = Make<UISprite>(bubble.transform, "Emoticon");
			bubble.emoticonLabel = Label(bubble.transform, "Label", 40f);
			return bubble.gameObject;
		}

		#endregion

		#region Game scene

		static void BuildGameScene()
		{
			// Only the first build makes the prefabs; each later build reuses them.
			if (s_gameEntry == null)
			{
				BuildPrefabs();
			}
			GameController game = Make<GameController>(null, "GameController");
			// Three audio sources on the controller.
			for (int i = 0; i < 3; i++)
			{
				game.gameObject.AddComponent<AudioSource>();
			}
			// All six sounds share one blank clip.
			game.lineSound = game.blockSound = game.winSound = game.drawSound = game.loseSound = game.purchaseSound = new AudioClip();
			Make(null, "Background");

			GameObject rig = Make(null, "Camera Rig");
			game.cameraMovement = rig.AddComponent<CameraMovement>();
			GameObject cameraObject = Make(rig.transform, "Main Camera", 0f, 0f, 0f);
			cameraObject.transform.localRotation = Quaternion.Euler(55f, 0f, 0f);
			// The MainCamera tag is what Camera.main finds, which the session's "where" command
			// uses for screen positions.
			cameraObject.tag = "MainCamera";
			cameraObject.AddComponent<Camera>();
			game.mainCamera = cameraObject.AddComponent<CameraBehaviour>();

			game.lightsBehaviour = Make<LightsBehaviour>(null, "Lights");
			game.lightsBehaviour.pointLight = Make<Light>(game.lightsBehaviour.transform, "Point Light");
			game.lightsBehaviour.directionalLight = Make<Light>(game.lightsBehaviour.transform, "Directional Light");

			game.cloudClient = Make<CloudClientBehaviour>(null, "CloudBuilder");
			// The cloud client is linked back to the controller, and the games window below copies
			// the client from the controller, so this has to come first.
			game.cloudClient.gameController = game;

			UIRoot root = Make<UIRoot>(null, "UI Root (2D)");
			game.mainCamera.uiRoot = root;
			GameObject uiCamera = Make(root.transform, "Camera");
			uiCamera.AddComponent<Camera>().orthographic = true;
			// The UI camera is orthographic and holds the UICamera component.
			uiCamera.AddComponent<UICamera>();
			game.centreAnchor = Make<UIAnchor>(uiCamera.transform, "Centre Anchor");
			// The bottom anchor is 300 below the centre.
			game.bottomAnchor = Make<UIAnchor>(uiCamera.transform, "Bottom Anchor", 0f, -300f);
			Transform centre = game.centreAnchor.transform, bottom = game.bottomAnchor.transform;

			// 60 above the bottom anchor, so 240 below the centre; its left and right anchors sit
			// 120 either side.
			StatusPanelBehaviour status = game.statusPanel = Make<StatusPanelBehaviour>(bottom, "Status Panel", 0f, 60f);
			status.gameObject.AddComponent<UIPanel>();
			status.gameController = game;
			status.leftAnchor = Make(status.transform, "Left", -120f).transform;
			status.centreAnchor = Make(status.transform, "Centre").transform;
			status.rightAnchor = Make(status.transform, "Right", 120f).transform;
			status.buttonsParent = Make(status.transform, "Buttons").transform;
			status.rematchButtonPrefab = s_statusRematch;
			status.rematchAcceptButtonPrefab = s_statusAccept;
			status.removeButtonPrefab = s_statusRemove;
			status.challengeButtonPrefab = s_statusChallenge;
			status.pokeButtonPrefab = s_statusNudge;

			UIPanel statusLabelPanel = Panel(uiCamera.transform, "Status Label Panel");
			statusLabelPanel.transform.localPosition = new Vector3(0f, 320f, 0f);
			Label(statusLabelPanel.transform, "Status Label");
			// The label is found by name after Label builds it; the alpha tween and
			// StatusLabelBehaviour both go on that label's object.
			Tween<TweenAlpha>(statusLabelPanel.transform.Find("Status Label").gameObject);
			game.statusLabel = statusLabelPanel.transform.Find("Status Label").gameObject.AddComponent<StatusLabelBehaviour>();
			game.statusLabel.phoneStatusFont = s_font;

			ScoresPanelBehaviour scores = game.scoresPanel = Make<ScoresPanelBehaviour>(bottom, "Scores Panel");
			scores.gameObject.AddComponent<UIPanel>();
			Tween<TweenAlpha>(scores.gameObject);
			scores.gameObject.AddComponent<BoxCollider>();
			// Collider plus UIButtonMessage: a tap on the scores panel sends OnScorePanelPressed
			// to the controller.
			UIButtonMessage scoresMessage = scores.gameObject.AddComponent<UIButtonMessage>();
			scoresMessage.target = game.gameObject;
			scoresMessage.functionName = "OnScorePanelPressed";
			scores.scoresLabels = new UILabel[2];
			scores.scoresEffects = new ParticleSystem[2];
			scores.hudIconList = new HudIconBehaviour[2];
			Make<UISprite>(scores.transform, "Sprite");
			for (int i = 0; i < 2; i++)
			{
				// Player 0 is on the left: x -300 puts the icon at -300 and the score label and
				// its effect halfway, at -150; player 1 mirrors this at 300 and 150.
				float x = (i == 0) ? -300f : 300f;
				scores.scoresLabels[i] = Label(scores.transform, "Score " + i, x / 2f);
				Tween<TweenScale>(scores.scoresLabels[i].gameObject);
				scores.scoresEffects[i] = Make<ParticleSystem>(scores.transform, "Score Effect " + i, x / 2f);
				HudIconBehaviour icon = scores.hudIconList[i] = Make<HudIconBehaviour>(scores.transform, "HUD Icon " + i, x);
				Tween<TweenScale>(icon.gameObject);
				// The clock's foreground sprite is a child of an empty "Clock" object under the
				// icon.
				icon.clockForeground = Make<UISprite>(Make(icon.transform, "Clock").transform, "Foreground");
				Make<UITexture>(icon.transform, "Profile").gameObject.AddComponent<ProfileTextureBehaviour>();
				Tween<TweenAlpha>(Make<UISprite>(icon.transform, "Arrow").gameObject);
			}

			// The strip under the advert banner: a camera of its own under a UIRoot, which its
			// script turns on exactly while adverts are on.
			UIRoot advertRoot = Make<UIRoot>(null, "Advert UI Root");
			Camera advertCamera = Make<Camera>(advertRoot.transform, "Camera");
			advertCamera.orthographic = true;
			// The advert camera starts off.
			advertCamera.enabled = false;
			AdvertCameraBehaviour advert = advertCamera.gameObject.AddComponent<AdvertCameraBehaviour>();
			advert.background = Make<UITexture>(advertCamera.transform, "Background");
			advert.text = Make<UITexture>(advertCamera.transform, "Text");
			// A 1 by 1 texture serves as the black background.
			advert.blackBackground = new Texture2D(1, 1);

			// Both windows are built before the dismiss button, which reads the windows from the
			// controller; in the other order it would get null.
			BuildGamesWindow(game, uiCamera.transform);
			BuildMenuWindow(game, uiCamera.transform);
			MenuDismissButtonBehaviour dismiss = Make<MenuDismissButtonBehaviour>(uiCamera.transform, "Menu Dismiss Button");
			dismiss.menuWindow = game.menuWindowBehaviour;
			dismiss.gamesWindow = game.gamesWindowBehaviour;
			game.gamesWindowBehaviour.outsideButton = dismiss;
			dismiss.gameObject.AddComponent<BoxCollider>();
			// The dismiss button's message has no target set here.
			UIButtonMessage dismissMessage = dismiss.gameObject.AddComponent<UIButtonMessage>();
			dismissMessage.functionName = "OnButtonPressed";

			// The skip panel starts inactive, near the top right at (560, 300).
			UIPanel skipPanel = Panel(uiCamera.transform, "Skip Panel", false);
			skipPanel.transform.localPosition = new Vector3(560f, 300f, 0f);
			game.skipButton = Button<UIImageButton>(skipPanel.transform, "Skip Button", game.gameObject, "OnSkipButtonPressed", "Tutorial_Skip");

			// The notification panel sits under the UI camera, the other three panels under the
			// centre anchor.
			BuildNotificationPanel(game, uiCamera.transform);
			BuildAlertPanel(game, centre);
			BuildRatePanel(game, centre);
			BuildVikingIntroPanel(game, centre);

			game.networkBlockingPanel = Make<AlertPanelBaseBehaviour>(centre, "Network Blocking Panel");
			game.networkBlockingPanel.gameObject.AddComponent<UIPanel>();
			// The network blocking panel starts inactive.
			game.networkBlockingPanel.gameObject.SetActive(false);

			FindFriendsPanelBehaviour findFriends = game.findFriendsPanel = Make<FindFriendsPanelBehaviour>(centre, "Find Friends Panel");
			findFriends.gameObject.AddComponent<UIPanel>();
			Localize(Label(findFriends.transform, "Text", 0f, 60f), "FindFriends_Text");
			findFriends.okButton = Button(findFriends.transform, "Log In Button", findFriends.gameObject, "OnLogInPressed", "FindFriends_LogIn", 100f, -60f);
			findFriends.cancelButton = Button(findFriends.transform, "Cancel Button", findFriends.gameObject, "OnCancelPressed", "Alert_Cancel", -100f, -60f);
			// The find friends panel starts inactive, its two buttons 100 either side of its
			// middle and 60 below it.
			findFriends.gameObject.SetActive(false);

			game.rematchPhonePanelPrefab = s_rematchPanel;
			// The portrait and landscape tutorial labels are the same bare object.
			game.tutorialLabelPortraitPrefab = game.tutorialLabelLandscapePrefab = s_tutorialLabel;
			game.chatChooserPanelPrefab = s_chatChoosers;
			game.chatBubblePanelPrefab = s_chatBubbles;
		}

		static void BuildGamesWindow(GameController a_game, Transform a_parent)
		{
			GamesWindowBehaviour games = a_game.gamesWindowBehaviour = Make<GamesWindowBehaviour>(a_parent, "Games Window");
			// Linked to the controller and its cloud client, which BuildGameScene creates before
			// this call.
			games.gameController = a_game;
			games.cloudClient = a_game.cloudClient;
			games.backgroundPanel = Panel(games.transform, "Background Panel");
			Tween<TweenPosition>(games.backgroundPanel.gameObject);
			games.backgroundSprite = Make<UISprite>(games.backgroundPanel.transform, "Background");
			games.backgroundSprite.width = 640;
			// The background panel starts inactive.
			games.backgroundPanel.gameObject.SetActive(false);
			games.titlePanel = Panel(games.transform, "Title Panel");
			Tween<TweenPosition>(games.titlePanel.gameObject);
			Make<NetworkSpinnerBehaviour>(games.titlePanel.transform, "Mini Spinner");
			Make<NetworkSpinnerBehaviour>(games.titlePanel.transform, "Maxi Spinner");
			// The people button sits at the bottom right, at (560, -300), opposite the menu
			// button's (-560, -300).
			UIImageButton people = games.peopleButton = Button<UIImageButton>(games.titlePanel.transform, "People Button", games.gameObject, "OnPeopleButtonPressed", null, 560f, -300f);
			Make<UITexture>(people.transform, "Profile").gameObject.AddComponent<ProfileTextureBehaviour>();
			// Its profile texture starts hidden.
			people.transform.Find("Profile").gameObject.SetActive(false);
			games.miniNetworkErrorSprite = Make<UISprite>(people.transform, "Network Error");
			games.miniUpdatesStarSprite = Make<UISprite>(people.transform, "Updates Star");
			games.clippedPanelSlider = Make(games.transform, "Slider");
			Tween<TweenPosition>(games.clippedPanelSlider);
			// The games list panel lies under the slider, so moving the slider with its position
			// tween moves the whole list.
			games.clippedPanel = Panel(games.clippedPanelSlider.transform, "Games List");
			games.clippedPanel.gameObject.AddComponent<UIScrollView>();
			games.clippedPanel.gameObject.AddComponent<GamesPanelBehaviour>();
			games.table = Make<UITable>(games.clippedPanel.transform, "Table");
			// One column, so the table stacks rows in a single column.
			games.table.columns = 1;
			games.clippedPanel.gameObject.SetActive(false);
			games.menuTitlePanel = Make(games.transform, "Menu Title Panel");
			Tween<TweenPosition>(games.menuTitlePanel);
			games.gameEntryCache = Make(games.transform, "Entry Cache");
			// Kept inactive, so anything parented under the entry cache is inactive too.
			games.gameEntryCache.SetActive(false);
			// Games and people share one row prefab.
			games.gameEntryPrefab = games.personEntryPrefab = s_gameEntry;
			games.titlePrefab = s_title;
			games.findFriendsPrefab = s_findFriends;
			games.logOutPrefab = s_logOut;
			games.inviteFriendsPrefab = s_invite;
			games.unlockSlotsPrefab = s_unlockSlots;
			games.networkErrorPrefab = s_networkError;
			games.challengeFriendsPhonePanelPrefab = games.challengeFriendsTabletPanelPrefab = s_challengePanel;
			games.notifySound = new AudioClip();
		}

		static void BuildMenuWindow(GameController a_game, Transform a_parent)
		{
			MenuWindowBehaviour menu = a_game.menuWindowBehaviour = Make<MenuWindowBehaviour>(a_parent, "Menu Window");
			menu.gameController = a_game;
			menu.menuButton = Button<UIImageButton>(menu.transform, "Menu Button", menu.gameObject, "OnMenuButtonPressed", null, -560f, -300f);
			menu.menuNotificationBadge = Make(menu.menuButton.transform, "Badge");
			Label(menu.menuNotificationBadge.transform, "Label");
			Make<UISprite>(menu.menuNotificationBadge.transform, "Sprite");
			menu.menuNotificationBadge.AddComponent<NotificationBadgeScript>();
			menu.mainPanel = Panel(menu.transform, "Main Panel").gameObject;
			// The main and store panels both sit at x -900, the store panel one unit nearer in z.
			menu.mainPanel.transform.localPosition = new Vector3(-900f, 0f, 0f);
			Button(menu.mainPanel.transform, "Store Button", menu.gameObject, "OnStoreButtonPressed", "Menu_Store");
			menu.storePanel = Panel(menu.transform, "Store Panel").gameObject;
			menu.storePanel.transform.localPosition = new Vector3(-900f, 0f, -1f);
			menu.storeTable = Make<UITable>(menu.storePanel.transform, "Store Table", 0f, 200f);
			// One column of store entries, starting 200 above the panel's middle.
			menu.storeTable.columns = 1;
			// Restore and back sit 250 below the middle, 100 either side.
			Button(menu.storePanel.transform, "Restore Button", menu.gameObject, "OnRestorePressed", "Store_Restore", 100f, -250f);
			Button(menu.storePanel.transform, "Back Button", menu.gameObject, "OnSubmenuBack", "Store_Back", -100f, -250f);
			menu.storeEntryPrefab = s_storeEntry;
		}

		static void BuildNotificationPanel(GameController a_game, Transform a_parent)
		{
			NotificationPanelBehaviour notification = a_game.notificationPanel = Make<NotificationPanelBehaviour>(a_parent, "Notification Panel", 0f, 250f);
			notification.gameObject.AddComponent<UIPanel>();
			notification.gameObject.AddComponent<BoxCollider>();
			UIButtonMessage message = notification.gameObject.AddComponent<UIButtonMessage>();
			// The panel's own collider and message send OnNotificationPressed to a target not set
			// here.
			message.functionName = "OnNotificationPressed";
			notification.textLabel = Label(notification.transform, "Text");
			notification.iconSprite = Make<UISprite>(notification.transform, "Icon", -250f);
			// The screen hider is a sibling of the panel, under the same parent, not a child of
			// it.
			notification.screenHider = Make(a_parent, "Screen Hider");
		}

		static void BuildAlertPanel(GameController a_game, Transform a_parent)
		{
			AlertPanelBehaviour alert = a_game.alertPanel = Make<AlertPanelBehaviour>(a_parent, "Alert Panel");
			alert.gameObject.AddComponent<UIPanel>();
			alert.titleLabel = Label(alert.transform, "Title");
			alert.contentLabel = Label(alert.transform, "Content");
			alert.background = Make<UISprite>(alert.transform, "Background");
			alert.leftButton = Button(alert.transform, "Left Button", alert.gameObject, "OnLeftButtonPressed", null, -100f);
			alert.rightButton = Button(alert.transform, "Right Button", alert.gameObject, "OnRightButtonPressed", null, 100f);
			// The centre button sends OnLeftButtonPressed, the same handler as the left button.
			alert.centreButton = Button(alert.transform, "Centre Button", alert.gameObject, "OnLeftButtonPressed");
			// buttonPressed starts at -1, and the panel starts inactive.
			alert.buttonPressed = -1;
			alert.gameObject.SetActive(false);
		}

		static void BuildRatePanel(GameController a_game, Transform a_parent)
		{
			RatePanelBehaviour rate = a_game.ratePanel = Make<RatePanelBehaviour>(a_parent, "Rate Panel");
			rate.gameObject.AddComponent<UIPanel>();
			// The title is assigned inside the Localize call, so the field and the localized label
			// are the same object.
			Localize(rate.titleLabel = Label(rate.transform, "Title"), "RateForm_Title");
			rate.contentLabel = Label(rate.transform, "Content");
			rate.background = Make<UISprite>(rate.transform, "Background");
			rate.viking = Make<UISprite>(rate.transform, "Viking");
			rate.rateNowButton = Button(rate.transform, "Rate Now Button", rate.gameObject, "OnRateNowButtonPressed", "RateForm_Now");
			rate.rateLaterButton = Button(rate.transform, "Rate Later Button", rate.gameObject, "OnRateLaterButtonPressed", "RateForm_Later");
			rate.rateNeverButton = Button(rate.transform, "Rate Never Button", rate.gameObject, "OnRateNeverButtonPressed", "RateForm_Never");
			// The three rate buttons all sit at the panel's origin, and the panel starts inactive.
			rate.gameObject.SetActive(false);
		}

		static void BuildVikingIntroPanel(GameController a_game, Transform a_parent)
		{
			VikingIntroPanelBehaviour intro = a_game.vikingIntroPanel = Make<VikingIntroPanelBehaviour>(a_parent, "Viking Intro Panel");
			// The intro panel stays active but starts at alpha 0, so Scene.Print, which skips
			// panels with alpha at or below 0.01, does not list it until it fades in.
			intro.gameObject.AddComponent<UIPanel>().alpha = 0f;
			Tween<TweenAlpha>(intro.gameObject);
			intro.gameController = a_game;
			intro.vikingNameLabel = Label(intro.transform, "Name", 0f, 250f);
			intro.biographyLabel = Label(intro.transform, "Biography", 0f, 200f);
			intro.vikingSprite = Make<UISprite>(intro.transform, "Viking");
			intro.layoutCheckboxesParent = Make(intro.transform, "Layouts").transform;
			intro.defeatToUnlockLabel = Label(intro.transform, "Defeat To Unlock");
			intro.backgroundTexture = Make<UITexture>(intro.transform, "Background");
			intro.hilltopSprite = Make<UISprite>(intro.transform, "Hilltop");
			intro.foregroundContainer = Make(intro.transform, "Foreground").transform;
			intro.layoutCheckboxPrefab = intro.layoutCheckboxTabletPrefab = s_layoutCheckbox;
			intro.phoneBiographyFont = s_font;
			// Back, Tutorial and Play sit 250 below the middle, at x -200, 0 and 200; only the
			// tutorial button is stored on the behaviour.
			Button(intro.transform, "Play Button", intro.gameObject, "OnPlayPressed", "VikingIntro_Play", 200f, -250f);
			Button(intro.transform, "Back Button", intro.gameObject, "OnBackPressed", "VikingIntro_Back", -200f, -250f);
			intro.ReplayTutorialButtonObject = Button(intro.transform, "Tutorial Button", intro.gameObject, "OnTutorialPressed", "VikingIntro_Tutorial", 0f, -250f).gameObject;
		}

		#endregion
	}
}
