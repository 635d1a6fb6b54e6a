using System.IO;
using System.Linq;
using System.Text;
using Mijnlieff.Model;
using UnityEngine;
using Xunit;

public class GamesListTests
{
	readonly GameController controller;
	readonly GamesWindowBehaviour window;

	static T Add<T>(string a_name, Transform a_parent = null) where T : Component
	{
		GameObject go = new GameObject(a_name);
		go.transform.parent = a_parent;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// The object is made inactive before the component is added, so the component's Awake waits
	/// until a test activates the object.
	/// </summary>
	static T Hidden<T>(string a_name) where T : Component
	{
		GameObject go = new GameObject(a_name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	public GamesListTests()
	{
		Engine.Reset();
		// Each test gets its own new data folder. The config is loaded from a base that holds only
		// a null AppStore, with no overlay.
		Application.dataFolder = Directory.CreateTempSubdirectory().FullName;
		SELROZA.Exoset.SetBaseTextAsset(new TextAsset { data = Encoding.UTF8.GetBytes("{\"AppStore\":null}") });
		SELROZA.Exoset.SetOverlayTextAsset(null);
		SELROZA.Exoset.Load();

		// Its Awake loads the whole theme; the list needs only its games and identities.
		controller = Hidden<GameController>("GameController");
		// This is set while the object is still inactive, so it already holds when activation
		// wakes the controller.
		controller.awoken = true;
		controller.gameObject.SetActive(true);
		DataStorage.gameController = controller;
		controller.appStore = new SELROZA.AppStore.FakeAppStore();
		controller.mainCamera = Hidden<CameraBehaviour>("Camera");
		controller.localPlayer = new Identity("Player", "p", "player", PlayerType.Local, 3) { pseudo = "me" };
		controller.cloudClient = Hidden<CloudClientBehaviour>("Cloud");
		// Both friends also have games below, so the expected list shows them under the game
		// sections and not under Friends.
		controller.cloudClient.friendSet.Add(Friend("anna"));
		controller.cloudClient.friendSet.Add(Friend("bo"));

		window = Hidden<GamesWindowBehaviour>("Games Window");
		controller.gamesWindowBehaviour = window;
		window.gameController = controller;
		window.cloudClient = controller.cloudClient;
		window.clippedPanel = Add<UIPanel>("Clipped Panel");
		window.clippedPanel.gameObject.AddComponent<UIScrollView>();
		window.table = Add<UITable>("Table", window.clippedPanel.transform);
		window.gameEntryCache = new GameObject("Cache");
		window.peopleButton = Add<UIImageButton>("People");
		Add<UITexture>("Profile", window.peopleButton.transform).gameObject.AddComponent<ProfileTextureBehaviour>();

		// The row and title prefabs are built within this scope; afterwards the window's fields
		// only refer to them.
		using(Engine.BuildAssets())
		{
			window.titlePrefab = new GameObject("Title Item");
			Add<UILabel>("Title", window.titlePrefab.transform);
			window.logOutPrefab = Add<UIButtonMessage>("Log Out").gameObject;
			window.logOutPrefab.AddComponent<UIDragScrollView>();
			GameEntryBehaviour entry = Add<GameEntryBehaviour>("Entry");
			entry.gameObject.AddComponent<UIButtonMessage>();
			entry.gameObject.AddComponent<UIDragScrollView>();
			entry.nameLabel = Add<UILabel>("Name", entry.transform);
			entry.statusLabel = Add<UILabel>("Status", entry.transform);
			entry.profileTexture = Add<UITexture>("Profile", entry.transform).gameObject.AddComponent<ProfileTextureBehaviour>();
			entry.removeButton = Add<UIButton>("Remove", entry.transform);
			window.gameEntryPrefab = entry.gameObject;
		}

		Identity olaf = VikingModel.GetVikingByIconName("olaf").identity;
		// Olaf's game waits on the player, anna's carries a match ID and a true flag, and bo's is
		// lost. The test expects anna's row under Playing and bo's under GameOver.
		controller.gameSummaryList.Add(new GameSummary(olaf, GameState.YourTurn, System.DateTime.UtcNow));
		controller.gameSummaryList.Add(new GameSummary(Friend("anna"), GameState.YouWon, System.DateTime.UtcNow, "m1", true));
		controller.gameSummaryList.Add(new GameSummary(Friend("bo"), GameState.OpponentWon, System.DateTime.UtcNow, "m2"));
	}

	static Identity Friend(string a_pseudo)
	{
		return new Identity(a_pseudo, a_pseudo, a_pseudo, PlayerType.Remote, 1) { pseudo = a_pseudo };
	}

	/// <summary>
	/// Each row's name is cut to the text between its first '(' and its first ')', so 'Item 3
	/// (game:olaf)' gives 'game:olaf'. The names are sorted whole before the cut, so the order
	/// checked is that of the full names.
	/// </summary>
	string[] Rows()
	{
		return window.table.transform.Cast<Transform>().Select(t => t.name).OrderBy(n => n)
			.Select(n => n.Substring(n.IndexOf('(') + 1, n.IndexOf(')') - n.IndexOf('(') - 1)).ToArray();
	}

	/// <summary>
	/// First throws when no child's name holds the key in parentheses, so a missing row fails the
	/// test at this point.
	/// </summary>
	GameEntryBehaviour Row(string a_key)
	{
		return window.table.transform.Cast<Transform>().First(t => t.name.Contains("(" + a_key + ")")).GetComponent<GameEntryBehaviour>();
	}

	[Fact]
	public void ReloadListGroupsEachOpponentOnceAndOffersTheRest()
	{
		window.ReloadList();

		// Games that need the player come first in Playing; every opponent with a game is left
		// out of the sections below, and only vikings up to the player's rank are offered.
		Assert.Equal(new[] {
			"title:Playing", "game:olaf", "game:anna", "title:GameOver", "game:bo",
			"title:Friends", "person:unknown", "person:localgame",
			"title:Vikings", "person:gunnar", "person:helga", "title:Tutorial", "person:ulfrik",
			"title:LogOut", "facebooklogout" }, Rows());

		GameEntryBehaviour olafRow = Row("game:olaf");
		Assert.Equal("Olaf", olafRow.nameLabel.text);
		Assert.Equal("Your turn", olafRow.statusLabel.text);
		Assert.Equal("bo wins", Row("game:bo").statusLabel.text);
		// Game rows keep their remove button, while the local game row under Friends has none.
		Assert.NotNull(olafRow.removeButton);
		Assert.Null(Row("person:localgame").removeButton);
	}
}
