using UnityEngine;
using Mijnlieff.Model;

/// <summary>
/// One row of the games list. GameEntryDragBehaviour slides it right; at removeX or more the
/// remove button underneath is uncovered and deletes the game.
/// </summary>
public class GameEntryBehaviour : MonoBehaviour {

	public GameSummary gameSummary;
	public UIButton removeButton;
	public UIScrollView draggablePanel;
	public bool slideEnabled = true;

	public ProfileTextureBehaviour profileTexture;
	public UILabel nameLabel;
	public UILabel statusLabel;

	public const float removeX = 96f;
	bool isSlid;

	// The game's short status texts, in GameState's order; a resigned game is one the opponent left.
	static readonly string[] statusKeys = { null, "GameStatus_Short_WaitingForPlayer", "GameStatus_Short_YourTurn",
		"GameStatus_Short_YourTurn", "GameStatus_Short_PlayerTurn", "GameStatus_Short_YourTurn", "GameStatus_Short_YouWin",
		"GameStatus_Short_YouLose", "GameStatus_Short_Draw", "GameStatus_Short_LightWins", "GameStatus_Short_DarkWins",
		"GameStatus_Short_OpponentResigned", "GameStatus_Short_OpponentResigned", null, null };

	void Start()
	{
		draggablePanel = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void Update()
	{
		// Once released, a slid row slides shut, or back to removeX if it was dragged past it.
		float x = transform.localPosition.x;
		float target = (x < removeX) ? 0 : removeX;
		if(isSlid && !Input.GetMouseButton(0) && x != target)
		{
			x = Mathf.Lerp(x, target, Time.deltaTime * 30f);
			SetX((Mathf.Abs(x - target) < 1f) ? target : x);
		}
	}

	public void SetSummary(GameSummary a_summary)
	{
		gameSummary = a_summary;
		profileTexture.Load(a_summary.opponent, this);
		nameLabel.text = a_summary.opponent.name;
		string key = a_summary.isOutOfDate ? "GamesList_Status_Synchronizing" : statusKeys[(int)a_summary.state];
		statusLabel.text = (key == null) ? string.Empty : Localization.Localize(key).Replace("#N", a_summary.opponent.name);
	}

	public void SetX(float a_x)
	{
		isSlid = (a_x != 0);
		Vector3 pos = transform.localPosition;
		pos.x = a_x;
		transform.localPosition = pos;
	}

	public void RemoveRemoveButton()
	{
		// A cached entry is handed back without its button, so it may already be gone.
		if(removeButton != null)
		{
			Destroy(removeButton.gameObject);
			removeButton = null;
		}
	}

	void DisableSlide()
	{
		slideEnabled = false;
	}

	void EnableSlide()
	{
		slideEnabled = true;
	}

	void OnRemoveButtonPressed()
	{
		GameController gameController = GameObject.Find("GameController").GetComponent<GameController>();
		// A remote match still being played is resigned, so the opponent hears of it.
		bool resign = gameSummary.opponent.type == PlayerType.Remote && !gameSummary.state.IsGameOver();
		gameController.DeleteGame(gameSummary, resign, false);
		gameController.gamesWindowBehaviour.ReloadList();
	}
}
