/*
 * Shows the intro panel for one opponent before a match. SlideIn stores the GameSummary, fills in
 * the name, biography and portrait, and sizes the hilltop and viking sprites to the screen. It
 * then rebuilds the board-layout toggles and fades the panel in. The Play, Back, Tutorial and
 * store paths all end in SlideOut, and TweenAlpha finish callbacks move panelState on to Open or
 * Closed. The button handlers and SetupLayoutCheckboxes read summary, so SlideIn has to run before
 * any of them.
 */
using UnityEngine;
using System;
using Mijnlieff.Model;

public class VikingIntroPanelBehaviour : MonoBehaviour {
	public GameController gameController;
	public GameObject ReplayTutorialButtonObject;
	public UILabel vikingNameLabel;
	public UILabel biographyLabel;
	public UISprite vikingSprite;
	public Transform layoutCheckboxesParent;
	public UILabel defeatToUnlockLabel;
	public UITexture backgroundTexture;
	public UISprite hilltopSprite;
	public Transform foregroundContainer;
	public LayoutCheckboxBehaviour layoutCheckboxPrefab;
	public LayoutCheckboxBehaviour layoutCheckboxTabletPrefab;
	public UIFont phoneBiographyFont;
	
	/// <summary>
	/// Moves Opening to Open through OnSlideInComplete, and Closing to Closed through
	/// OnSlideOutComplete.
	/// </summary>
	public PanelState panelState;

	/// <summary>
	/// Set only in SlideIn and read by the layout setup and the button handlers.
	/// </summary>
	private GameSummary summary;
	
	/// <summary>
	/// Portrait screens get the phone font, and the biography wraps at 90% of the NGUI screen
	/// width, so a 1000-unit-wide screen gives 900.
	/// </summary>
	void Start () {
		bool isPortrait = CameraBehaviour.instance.IsPortrait();
		if (isPortrait) {
			biographyLabel.font = phoneBiographyFont;
		}
		var screenSize = CameraBehaviour.instance.GetNGUIScreenSize();
		biographyLabel.width = (int)(screenSize.x * 0.9f);
		biographyLabel.MakePixelPerfect();
		
	}

	/// <summary>
	/// Old toggles are destroyed first so that a repeated SlideIn doesn't stack a second set under
	/// the same parent.
	/// </summary>
	private void SetupLayoutCheckboxes (bool a_isPortrait) {
		foreach (Transform child in layoutCheckboxesParent) {
			Destroy (child.gameObject);
		}

		var prefabLayoutCheckbox = a_isPortrait? layoutCheckboxPrefab: layoutCheckboxTabletPrefab;
		var viking = VikingModel.GetVikingByIconName(summary.opponent.iconName);
		// By default only the viking's own board, picked by index aiPreferredBoard, is offered.
		var preferredBoard = new TrayLayout[] {TrayLayout.standardLayoutArray[viking.aiPreferredBoard]};

		// For the first board, if the player hasn't *won* the first game, disable it:
		Statistics stats;
		if (gameController.statisticsModel.TryGetValue(summary.opponent, out stats)) {
			// Only a strict win unlocks the full list; a best result of 3 to 3 still leaves the
			// single preferred board.
			if (stats.bestResult != null && stats.bestResult[0] > stats.bestResult[1]) {
				preferredBoard = TrayLayout.standardLayoutArray;
			}
		}

		// Integer math sets the step between boards; a background 100 wide gives 125, and one 90
		// wide gives 112.
		var maxBoardWidth = prefabLayoutCheckbox.backgroundSprite.width * 5/4;
		var x = 0;
		var y = 0;
		var count = 0;
		// Boards wrap once, after `boardsPerRow` entries. For example, 6 layouts give 3 per row, so boards
		// 0–2 form the top row and 3–5 the second. The equality test fires only once, so 5 layouts
		// give rows of 2 and 3.
		var boardsPerRow = TrayLayout.standardLayoutArray.Length / 2;
		var selected = false;
		foreach (var board in preferredBoard) {
			var boardGO = (GameObject)Instantiate(prefabLayoutCheckbox.gameObject, Vector3.zero, Quaternion.identity);
			
			boardGO.transform.parent = layoutCheckboxesParent;
			boardGO.transform.localPosition = new Vector3(x, y, 0);
			boardGO.transform.localScale = Vector3.one;
			
			var script = boardGO.GetComponent<LayoutCheckboxBehaviour>();
			script.SetLayout(board);
			// When the full list is shown, count equals the array index, so without the "boards"
			// purchase every board except the preferred one is disabled.
			if (preferredBoard.Length > 1 && !gameController.appStore.HasPurchasedProduct("boards")) {
				if (count != viking.aiPreferredBoard) {
					script.SetDisabled(gameObject);
				}
			}		

			var cb = boardGO.GetComponent<UIToggle> ();
			cb.group = 1;
			// Group 1 makes the toggles mutually exclusive, and the first board that can be played
			// starts selected.
			cb.value = cb.enabled && !selected;
			selected |= cb.value;

			x += maxBoardWidth;
			count++;

			// If we have more than we need, start a second row
			if (count == boardsPerRow) {
				x = 0;
				y -= maxBoardWidth;
			}
		}
		
		// With a single board, the unlock hint sits one step below the last row, with #N replaced
		// by the viking's name and #L by the localized layout name.
		if (preferredBoard.Length == 1) {
			defeatToUnlockLabel.gameObject.SetActive (true);
			defeatToUnlockLabel.transform.localPosition = new Vector3 (0, layoutCheckboxesParent.localPosition.y + y - maxBoardWidth, layoutCheckboxesParent.localPosition.z);
			string unlockText = Localization.Localize(viking.sex == VikingModel.Sex.Male? "VikingIntro_DefeatToUnlockMale": "VikingIntro_DefeatToUnlockFemale");
			unlockText = unlockText.Replace("#N", viking.identity.name);
			unlockText = unlockText.Replace("#L", Localization.Localize ("TrayLayout_" + preferredBoard[0].name));
			defeatToUnlockLabel.text = unlockText;
			var screenSize = CameraBehaviour.instance.GetNGUIScreenSize();
			defeatToUnlockLabel.width = (int)(screenSize.x * 0.55f);
		} else {
			defeatToUnlockLabel.gameObject.SetActive (false);
		}
	}
	
	/// <summary>
	/// Stays true while the panel is opening or closing, not only when it is fully open.
	/// </summary>
	public bool IsOpen {
		get {
			return (panelState != PanelState.Closed);
		}
	}
	
	//
	// BUTTON FUNCTIONS
	//
	public void OnBackPressed () {
		// Fades this panel out and brings the games window back in.
		SlideOut ();
		gameController.gamesWindowBehaviour.SlideIn ();
	}
	
	private void OnPlayPressed () {
		Debug.Log ("OnPlayPressed");

		// A finished game is found in gameSummaryList by reference, loaded by its index and then
		// replayed as a return match.
		if (summary != null && summary.state.IsGameOver()) {
			// Player is starting a return match.
			int gameIndex = gameController.gameSummaryList.FindIndex(s => s == summary);
			Debug.Log ("Game is index " + gameIndex);
			gameController.LoadGame(gameIndex, true);
			gameController.PlayReturnMatch();
		} else {
			// The local player is always Light and the opponent Dark; an opponent that is neither
			// Remote nor AI leaves models[1] null.
			var models = new PlayerModel[2];
			models[0] = new PlayerModel (TileColour.Light, gameController.localPlayer);
			if (summary.opponent.type == PlayerType.Remote) {
				models[1] = new PlayerModel (TileColour.Dark, summary.opponent);
			} else if (summary.opponent.type == PlayerType.AI) {
				models[1] = new PlayerModel (TileColour.Dark, VikingModel.GetVikingByIconName (summary.opponent.iconName));
			}

			TrayLayout layout = null;
			
			// The last toggle that is both checked and enabled wins, and layout stays null if none
			// qualifies.
			for (int i = 0; i < layoutCheckboxesParent.childCount; i++) {
				var child = layoutCheckboxesParent.GetChild (i);
				var cb = child.GetComponent<UIToggle>();
				
				Debug.Log ("cb: " + cb + "; value=" + cb.value +  "; enabled=" + cb.enabled);
				
				if (cb.value && cb.enabled) {
					layout = child.GetComponent<LayoutCheckboxBehaviour>().layout;
				}
			}
			
			// Portrait screens play the portrait form of the chosen layout.
			if (CameraBehaviour.instance.IsPortrait()) {
				layout = layout.GetPortraitLayout();
			}
			gameController.NewGame (models[0], models[1], layout, true);
		}
		
		SlideOut ();
	}
	
	private void OnTutorialPressed () {
		Debug.Log ("OnTutorialPressed");
		gameController.DisplayTutorial();
		SlideOut ();
	}

	/// <summary>
	/// The alert calls OnGoToStorePressed on this panel's gameObject when a button is pressed.
	/// </summary>
	private void OnDisabledBoardPressed (GameObject a_object) {
		gameController.alertPanel.Open (
			gameObject, "OnGoToStorePressed", 
			Localization.Localize("UnlockBoards_Title"), 
			Localization.Localize("UnlockBoards_Text"),
			Localization.Localize("Alert_Yes"),
			Localization.Localize("Alert_No")
			);
	}

	private void OnGoToStorePressed (AlertPanelBehaviour a_alertPanel) {
		// Index 0 closes this panel and opens the store submenu; any other index leaves the panel
		// as it is.
		if (a_alertPanel.buttonPressed == 0) {
			SlideOut ();
			gameController.menuWindowBehaviour.SlideInStoreSubMenu(false);
		}
	}

	//
	// ANIMATION SCRIPTS
	//
	public void SlideIn (GameSummary a_summary) {
		summary = a_summary;
		
		vikingNameLabel.text = a_summary.opponent.name;

		biographyLabel.text = Localization.Localize("VikingIntro_" + a_summary.opponent.iconName);
		
		vikingSprite.spriteName = a_summary.opponent.iconName;
		vikingSprite.MakePixelPerfect();

		gameObject.SetActive (true);
		// The replay-tutorial button appears only for the opponent of rank 7.
		ReplayTutorialButtonObject.SetActive(a_summary.opponent.rank == 7);

		hilltopSprite.MakePixelPerfect();
		var currentScreenSize = (Vector3)CameraBehaviour.instance.GetNGUIScreenSize();
		var aspect = currentScreenSize.x / currentScreenSize.y;
		int spriteWidth;
		int spriteHeight;
		// In portrait, width is x divided by the aspect, which is the screen height; on 768×1024
		// that gives 1024, and a height of 256 scales to 256/(1024/768) = 192.
		if (aspect < 1) {
			spriteWidth = (int)(currentScreenSize.x / aspect);
			// Force the nominal 1/512th blank at the top of the image to be above the canvas
			spriteHeight = (int)(hilltopSprite.height / (spriteWidth / currentScreenSize.x));
		} else {
			spriteWidth = (int)currentScreenSize.x;
			spriteHeight = hilltopSprite.height;
		}
		var newScale = new Vector3(spriteWidth, spriteHeight, 1);

		hilltopSprite.width = spriteWidth;
		hilltopSprite.height = spriteHeight;
		
		var isPortrait = CameraBehaviour.instance.IsPortrait();
		SetupLayoutCheckboxes (isPortrait);
		
		// Puts the panel back at the origin, keeping its z depth.
		var position = new Vector3(0, 0, this.transform.localPosition.z);
		this.transform.localPosition = position;

		// Clear the existing tween
		GetComponent<TweenAlpha> ().enabled = true;
		// Alpha starts at 0 and tweens to 1 over one second, and the callback name makes the tween
		// call OnSlideInComplete.
		GetComponent<UIPanel>().alpha = 0;
		var tweenAlpha = TweenAlpha.Begin(gameObject, 1, 1);
		tweenAlpha.method = UITweener.Method.EaseInOut;
		tweenAlpha.eventReceiver = gameObject;
		tweenAlpha.callWhenFinished = "OnSlideInComplete";
		
		
		var viking = VikingModel.GetVikingByIconName(summary.opponent.iconName);
		var vikingHeight = viking.height;
		
		// The viking takes a third of its height in portrait or on screens under 640 tall,
		// otherwise half; a height of 900 gives 297 or 450.
		var vikingHeightRatio = isPortrait || currentScreenSize.y < 640? 0.33f: 0.5f;
		
		// Setup the vikingSprite in the correct position
		var vikingPosition = vikingSprite.transform.localPosition;
		vikingPosition.y = currentScreenSize.y * -0.45f;
		// The width keeps the sprite's pixel-perfect aspect ratio, taken before its height is
		// changed.
		var widthToHeightRatio = (float)vikingSprite.width / vikingSprite.height;
		vikingSprite.height = (int)(vikingHeight * vikingHeightRatio);
		vikingSprite.width = (int)(vikingHeight * vikingHeightRatio * widthToHeightRatio);
		if (isPortrait) {
			// The right edge meets the screen centre. If x falls under a tenth of the width, it is
			// pulled back halfway: on a 600-wide screen with a 400-wide sprite, x = -100, min is
			// 60, diff is 160, giving -20.
			vikingPosition.x = currentScreenSize.x / 2 - vikingSprite.width;

			// If the boards on the right would go off screen, move it
			var minBoardX = currentScreenSize.x / 10;
			if (vikingPosition.x < minBoardX) {
				var diff = minBoardX - vikingPosition.x;
				vikingPosition.x = minBoardX - diff / 2;
			}
		} else {
			// In landscape the sprite is centred on the left quarter; on a 1024-wide screen with a
			// 200-wide sprite, x is 256 - 100 = 156.
			vikingPosition.x = currentScreenSize.x * 0.25f - vikingSprite.width / 2f;
		}
		
		var spriteTarget = vikingPosition;
		spriteTarget.x = currentScreenSize.x / 2;
		vikingSprite.transform.localPosition = vikingPosition;
		
		// Stays Opening until the fade-in tween calls OnSlideInComplete.
		panelState = PanelState.Opening;
	}
	
	void OnSlideInComplete () {
		var panel = GetComponent<UIPanel>();
		// Clipping is switched off once the fade-in is done.
		panel.clipping = UIDrawCall.Clipping.None;
		panelState = PanelState.Open;
	}
	
	public void SlideOut () {
		var currentScreenSize = (Vector3)CameraBehaviour.instance.GetNGUIScreenSize();
		GetComponent<TweenAlpha> ().enabled = true;
		// Fades from 1 to 0 over half a second, and OnSlideOutComplete then marks the panel
		// Closed.
		GetComponent<UIPanel>().alpha = 1;
		var tweenAlpha = TweenAlpha.Begin(gameObject, 0.5f, 0);
		tweenAlpha.method = UITweener.Method.EaseInOut;
		tweenAlpha.eventReceiver = gameObject;
		tweenAlpha.callWhenFinished = "OnSlideOutComplete";
		
		panelState = PanelState.Closing;
	}
	
	void OnSlideOutComplete () {
		// Once Closed, IsOpen becomes false.
		panelState = PanelState.Closed;
	}
}
