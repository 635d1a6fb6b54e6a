/*
 * Builds a board-picker panel for a rematch. It fills a two-row grid with one checkbox per
 * standard tray layout, locks all but one unless the "boards" product is bought, and places itself
 * below the first status button. Picking a board swaps the two players of the finished game,
 * starts a new game through GameController and closes the panel. OnCloseComplete destroys the
 * object only when readyToBeDestroyed has been set, which each closing path here does.
 */
using UnityEngine;
using Mijnlieff.Model;

public class RematchPanelBehaviour : AlertPanelBaseBehaviour {

	public Transform					layoutCheckboxesParent;
	public UISprite						backgroundSprite;
	public LayoutCheckboxBehaviour		layoutCheckboxPrefab;
	public LayoutCheckboxBehaviour		layoutCheckboxTabletPrefab;

	public GameModel					oldGameModel;
	
	private bool						readyToBeDestroyed;
	private TrayLayout					selectedLayout;

	public void Awake()
	{
		gameController = GameObject.Find("GameController").GetComponent<GameController>();
		transform.name = "Rematch Panel";
	}

	public override void Open()
	{
		gameObject.SetActive(true);
		
		// Captured on Open; NewGame later takes both players from this model.
		oldGameModel = gameController.gameModel;
		
		bool isPortrait = CameraBehaviour.instance.IsPortrait();
		
		SetupLayoutCheckboxes(isPortrait);

		base.Open();
		
		Debug.Log("Bounds: "+NGUIMath.CalculateAbsoluteWidgetBounds(backgroundSprite.transform));
	}

	protected override void OnCloseComplete()
	{
		if(readyToBeDestroyed)
		{
			Destroy(gameObject, 0.1f);
		}
	}

	void OnPlayPressed()
	{
		print("OnPlayPressed");
		// The last child whose toggle is both checked and enabled wins. If none qualifies,
		// selectedLayout keeps its earlier value.
		foreach(Transform child in layoutCheckboxesParent)
		{
			UIToggle checkbox = child.GetComponent<UIToggle>();
			
			if(checkbox.isChecked && checkbox.enabled)
			{
				selectedLayout = child.GetComponent<LayoutCheckboxBehaviour>().layout;
			}
		}
		
		// If the camea is in portrait
		if(CameraBehaviour.instance.IsPortrait())
		{
			selectedLayout = selectedLayout.GetPortraitLayout();
		}

		NewGame();
		
		readyToBeDestroyed = true;
	
		Close();
	}
	
	void NewGame()
	{
		// Seats are swapped: the former second player becomes player one with light tiles, and the
		// former first player takes dark tiles.
		PlayerModel player1 = oldGameModel.players[1];
		PlayerModel player2 = oldGameModel.players[0];
		
		player1.tileColour = TileColour.Light;
		player1.Initialise();

		player2.tileColour = TileColour.Dark;
		player2.Initialise();

		
		gameController.NewGame(
			gameController.currentGameIndex,
			player1, player2,
			selectedLayout,
			true
			);
	}

	void SetupLayoutCheckboxes(bool a_isPortrait)
	{
		// Clear out any child checkboxes
		foreach(Transform child in layoutCheckboxesParent)
		{
			Destroy(child.gameObject);
		}
		
		// Which prefab to use; tablet or phone
		LayoutCheckboxBehaviour boxPrefab = (a_isPortrait)? layoutCheckboxPrefab : layoutCheckboxTabletPrefab;
		
		// Each cell is the sprite width plus a quarter-width gap. Example: a sprite width of 80
		// gives width 100 and border 20. With 8 layouts, 4 go per row and the grid is 380 by 180.
		// Cells start at x -190, y 90, step 100 to the right, and the second row sits at y -10.
		int width = boxPrefab.backgroundSprite.width * 5 / 4;
		int border = boxPrefab.backgroundSprite.width / 4;
		
		// Half the layouts go in each row, giving the two rows that containerHeight assumes.
		int layoutCountPerRow = TrayLayout.standardLayoutArray.Length / 2;
		
		int containerHeight = width * 2 - border;
		int containerWidth = width * layoutCountPerRow - border;
		
		int xOffset = -containerWidth / 2;
		
		int yOffset = containerHeight / 2;
		
		int counter = 0;
		
		// Index 0 is the free board unless the opponent is an AI, in which case that viking's
		// preferred board index is used.
		int savedPrefferedBoardIndex = 0;
		if((oldGameModel.Opponent != null) && (oldGameModel.Opponent.type == PlayerType.AI))
		{
			VikingModel viking = VikingModel.GetVikingByIconName(oldGameModel.Opponent.iconName);
			savedPrefferedBoardIndex = viking.aiPreferredBoard;
		}
		
		foreach(TrayLayout layoutItem in TrayLayout.standardLayoutArray)
		{
			GameObject layoutCheckbox = (GameObject)Instantiate(boxPrefab.gameObject, Vector3.zero, Quaternion.identity);
			
			layoutCheckbox.transform.parent = layoutCheckboxesParent;

			layoutCheckbox.transform.localPosition = new Vector3(xOffset, yOffset, 0.0f);

			
			layoutCheckbox.transform.localScale = Vector3.one;
			
			LayoutCheckboxBehaviour layoutCheckboxBehaviour = layoutCheckbox.GetComponent<LayoutCheckboxBehaviour>();
			layoutCheckboxBehaviour.SetLayout(layoutItem);
			
			// Without the "boards" purchase, only the board at the free index is selectable, and
			// every other one gets SetDisabled with this panel. Selectable boards have their
			// toggle and checkmark turned off and send OnBoardPressed to this panel instead.
			if(!gameController.appStore.HasPurchasedProduct("boards") && (counter != savedPrefferedBoardIndex))
			{
				layoutCheckboxBehaviour.SetDisabled(gameObject);
			}
			else
			{
				layoutCheckbox.GetComponent<UIToggle>().enabled = false;

				layoutCheckbox.GetComponent<UIButtonMessage>().enabled = true;
				layoutCheckbox.GetComponent<UIButtonMessage>().target = gameObject;
				layoutCheckbox.GetComponent<UIButtonMessage>().functionName = "OnBoardPressed";
			
				layoutCheckbox.transform.Find("Checkmark").gameObject.SetActive(false);
			}			
			xOffset = xOffset + width;
			
			
			counter++;
			
			// Wraps to the second row once the first row is full.
			if(counter == layoutCountPerRow)
			{
				xOffset = -containerWidth / 2;
				yOffset = yOffset - width;
			}
		}
		
		// Set background panel size
		backgroundSprite.width = containerWidth + 60 + (border * 2);
		backgroundSprite.height = containerHeight + 60 + (border * 2);
		
		float z = transform.localPosition.z;
		
		GameObject playButton = gameController.statusPanel.currentButtons[0];
		
		int buttonBackgroundHeight = playButton.transform.Find("Background").GetComponent<UISprite>().height;

		// Moves to the first status button's world position, then shifts down by a third of that
		// button's height plus half the panel height, keeping the earlier z.
		transform.position = playButton.transform.position;
		
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - (buttonBackgroundHeight / 3.0f) - ((float)(containerHeight + 60) / 2.0f), z);
	}

	void OnBoardPressed(GameObject a_object)
	{
		selectedLayout = a_object.GetComponent<LayoutCheckboxBehaviour>().layout;
		
		if(CameraBehaviour.instance.IsPortrait())
		{
			selectedLayout = selectedLayout.GetPortraitLayout();
		}
		
		NewGame();
		
		Close();
		
		readyToBeDestroyed = true;
	}
	
	void OnDisabledBoardPressed(GameObject a_object)
	{
		gameController.alertPanel.Open(
			gameObject,
			"OnGoToStorePressed",
			Localization.Localize("UnlockBoards_Title"),
			Localization.Localize("UnlockBoards_Text"),
			Localization.Localize("Alert_Yes"),
			Localization.Localize("Alert_No"));
	}
	
	void OnGoToStorePressed(AlertPanelBehaviour a_alertPanel)
	{
		// Go to the store
		if(a_alertPanel.buttonPressed == 0)
		{
			readyToBeDestroyed = true;
			Close();
			
			gameController.menuWindowBehaviour.SlideInStoreSubMenu(false);
		}
	}
	
	void OnClick()
	{ 
		RaycastHit hit = UICamera.lastHit;
		Vector3 worldPosition = hit.point;
		Vector3 localPosition = transform.InverseTransformPoint(worldPosition);
		
		Debug.Log(localPosition);
		
		// A tap outside the background's half-extents in local space closes the panel for good.
		// For example, with a 480-wide background, a local x of 250 is outside.
		bool isTouchingMenu = (Mathf.Abs(localPosition.x) < backgroundSprite.width / 2.0f) &&
			(Mathf.Abs(localPosition.y) < backgroundSprite.height / 2.0f);

		if(!isTouchingMenu)
		{
			readyToBeDestroyed = true;
			Close();
		}
	}
}
