using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Mijnlieff.Model;

/// <summary>
/// Board picker for a new game from the games list: a local game, a challenge to a friend, or,
/// for the "_findopponent" entry, a random match. The panel destroys itself after closing, unless
/// it still waits for the cloud's answer to a random match search.
/// </summary>
public class ChallengeFriendPanelBehaviour : AlertPanelBaseBehaviour {

	public UILabel						nameLabel;
	public Transform					layoutCheckboxesParent;
	public LayoutCheckboxBehaviour		layoutCheckboxPrefab;

	private GameSummary					summary;
	private TrayLayout					selectedLayout;
	private bool						isFindingMatch;

	public override void Awake()
	{
		gameController = GameObject.Find("GameController").GetComponent<GameController>();

		base.Awake();
	}

	public void Open(GameSummary a_summary)
	{
		summary = a_summary;
		nameLabel.text = a_summary.opponent.name;

		SetupLayoutCheckboxes();

		base.Open();
	}

	protected override void OnCloseComplete()
	{
		base.OnCloseComplete();

		if(!isFindingMatch)
		{
			Destroy(gameObject);
		}
	}

	void SetupLayoutCheckboxes()
	{
		// Two rows, centred, with the same pitch as the rematch panel's boxes.
		int width = layoutCheckboxPrefab.backgroundSprite.width * 5 / 4;
		int layoutCountPerRow = TrayLayout.standardLayoutArray.Length / 2;

		for(int i = 0; i < TrayLayout.standardLayoutArray.Length; i++)
		{
			GameObject layoutCheckbox = NGUITools.AddChild(layoutCheckboxesParent.gameObject, layoutCheckboxPrefab.gameObject);
			layoutCheckbox.transform.localPosition = new Vector3((i % layoutCountPerRow - (layoutCountPerRow - 1) / 2.0f) * width, -(i / layoutCountPerRow) * width, 0.0f);

			LayoutCheckboxBehaviour layoutCheckboxBehaviour = layoutCheckbox.GetComponent<LayoutCheckboxBehaviour>();
			layoutCheckboxBehaviour.SetLayout(TrayLayout.standardLayoutArray[i]);

			UIToggle checkbox = layoutCheckbox.GetComponent<UIToggle>();
			checkbox.group = 1;
			checkbox.value = (i == 0);

			// As in the rematch panel, a game against a person offers only board 0 without the
			// "boards" purchase.
			if(i != 0 && !gameController.appStore.HasPurchasedProduct("boards"))
			{
				layoutCheckboxBehaviour.SetDisabled(gameObject);
			}
		}
	}

	void OnPlayPressed()
	{
		selectedLayout = TrayLayout.standardLayoutArray[0];
		foreach(Transform child in layoutCheckboxesParent)
		{
			UIToggle checkbox = child.GetComponent<UIToggle>();

			if(checkbox.value && checkbox.enabled)
			{
				selectedLayout = child.GetComponent<LayoutCheckboxBehaviour>().layout;
			}
		}

		if(CameraBehaviour.instance.IsPortrait())
		{
			selectedLayout = selectedLayout.GetPortraitLayout();
		}

		if(summary.matchID == "_findopponent")
		{
			// The properties are those that StartMove gives a random match it creates, so an open
			// match on the same layout is found.
			Dictionary<string, object> matchProperties = new Dictionary<string, object>();
			matchProperties["traylayout"] = selectedLayout.GetHashCode();

			isFindingMatch = true;
			CloudClientBehaviour cloudClient = gameController.cloudClient;
			cloudClient.PushRequest(new CloudClientBehaviour.FindMatchRequest(cloudClient, true, Json.Serialize(matchProperties), this));
		}
		else
		{
			NewGame();
		}

		Close();
	}

	void NewGame()
	{
		PlayerModel player1 = new PlayerModel(TileColour.Light, gameController.localPlayer);
		PlayerModel player2 = (summary.opponent.type == PlayerType.Local) ?
			new PlayerModel(TileColour.Dark, PlayerType.Local, "Player 2", "player2") :
			new PlayerModel(TileColour.Dark, summary.opponent);

		gameController.NewGame(player1, player2, selectedLayout, true);
	}

	/// <summary>
	/// The cloud's answer to the random match search: the match joined, or null when none was
	/// open, which starts a new random match for others to find.
	/// </summary>
	public void OnReceivedRequestResponse(string a_matchID)
	{
		if(a_matchID == null)
		{
			NewGame();
			gameController.gameModel.isRandomMatch = true;
			DataStorage.SaveModel();
		}
		else
		{
			// The match data adds the game to the list; it is loaded once that has happened.
			CloudClientBehaviour cloudClient = gameController.cloudClient;
			CloudClientBehaviour.Request request = new CloudClientBehaviour.GetMatchDataRequest(cloudClient, true, a_matchID);
			request.SetCallback(r => gameController.LoadGame(gameController.GetSummaryIndexByMatchID(a_matchID), true));
			cloudClient.PushRequest(request);
		}

		Destroy(gameObject);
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
		if(a_alertPanel.buttonPressed == 0)
		{
			Close();

			gameController.menuWindowBehaviour.SlideInStoreSubMenu(false);
		}
	}
}
