// The jobs played on one device, each run from the start as a user would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartShowsATipThenTheTutorialAndALaterStartRestoresTheGame()
	{
		string data = Device.NewFolder();
		using (Device device = new Device(data))
		{
			string shown = device.Run("wait 0.3", "screen", "wait 3", "screen");
			Assert.Contains("label Loading Screen UI Root (2D)/Camera/Loading Graphics/Tip: ", shown);
			Assert.Contains("Notification Panel/Text: Welcome!", shown);
			Assert.Contains("Skip Panel/Skip Button/Label: Skip tutorial", shown);
			device.Quit();
		}
		using (Device device = new Device(data))
		{
			string shown = device.Run("wait 3", "screen");
			Assert.Contains("Model loaded", shown);
			Assert.Contains("Skip Panel/Skip Button", shown);
			device.Quit();
		}
	}

	[Fact]
	public void TheTutorialTeachesAGameToItsEndAndCanBeSkipped()
	{
		Parallel.Invoke(() =>
		{
			using (Device device = new Device())
			{
				string shown = device.Run("wait 3");
				string played = Play(device, Piles(device, "Light"), shown, 1) + Dismiss(device, 1);
				Assert.Contains("Notification Panel/Text: Welcome!", played);
				Assert.Contains("Text: Pick up a tile from your stack and drag it onto a lit cell.", played);
				Assert.Contains("Setting status to 'Ulfrik is thinking...'", played);
				Assert.Contains("Text: Your tile decides where your opponent may place next", played);
				string skipped = device.Run("send \"Skip Button\" OnSkipButtonPressed", "wait 0.5", "screen", "send \"Alert Panel/Left Button\" OnLeftButtonPressed", "wait 1", "screen", "where \"People Button\"");
				Assert.Contains("Alert Panel/Content: Skip the tutorial and play the vikings?", skipped);
				Assert.Contains("Text: I am Olaf. Will you play me?", skipped);
				Assert.DoesNotContain("Skip Panel", skipped.Substring(skipped.LastIndexOf("> screen")));
				Assert.Contains("where People Button: ", skipped);
				Assert.Contains("\"r\":1", Pref(device.data, "localPlayer"));
				device.Quit();
			}
		}, () =>
		{
			// The tutorial's last move: light's Puller leaves Ulfrik nowhere to go.
			string data = Saved(0, "'tutorialHelper_0':" + Quote("{'hasBeenShown':['Welcome','InstructPickup','ExplainRestrict'],'hasPickedUpLightTile':true}") + ",", Game(c_me, c_tutor));
			using (Device device = new Device(data))
			{
				string shown = device.Run("wait 1.5");
				string ended = Play(device, Piles(device, "Light"), shown) + Dismiss(device, 4) + device.Run("send \"Challenge Viking Button\" OnChallengeButtonPressed", "wait 1.5", "screen");
				Assert.Contains("Text: Your opponent has nowhere to place a tile, so you go again.", ended);
				Assert.Contains("Text: The game ends when all the tiles are placed. Most lines wins.", ended);
				Assert.Contains("Text: Achievement unlocked: Finish the tutorial", ended);
				Assert.Contains("Text: You win! Now take on the vikings.", ended);
				Assert.Contains("Text: I am Olaf. Will you play me?", ended);
				Assert.Contains("Viking Intro Panel/Name: Olaf", ended);
				device.Quit();
			}
		});
	}

	[Fact]
	public void AVikingFromTheGamesListAnswersOnHisOwnThreadAndBeatingHimRaisesTheRank()
	{
		Parallel.Invoke(() =>
		{
			using (Device device = new Device(Folder("{'playerRank':1}")))
			{
				string shown = device.Run("wait 1.5", "screen", "send (person:olaf) OnEntryButtonPressed", "wait 1.5", "screen", "send \"Viking Intro Panel/Play Button\" OnPlayPressed", "wait 1.5");
				Assert.Contains("(title:Vikings)/Title: Vikings", shown);
				Assert.Contains("Viking Intro Panel/Biography: Olaf is new to the game", shown);
				Assert.Contains("Viking Intro Panel/Defeat To Unlock: Beat Olaf to unlock more boards. He plays on Square.", shown);
				Assert.Contains("cb: Layout Checkbox(Clone) (UIToggle); value=True; enabled=True", shown);
				string played = Play(device, Piles(device, "Light"), shown, 1);
				Assert.Matches(@"Dropping at (\d,\d)\n[\s\S]*Tile landed\nFinal position: \1", played);
				InOrder(played, "Dropping at", "Lines: 0", "'Olaf is thinking...'", "AI thread has started", "AI has finished!", "Tile landed", "'Your turn'");
				device.Quit();
			}
		}, () =>
		{
			string data = Saved(1, "", Game(c_me, c_olaf));
			using (Device device = new Device(data))
			{
				string shown = device.Run("wait 1.5");
				string ended = Play(device, Piles(device, "Light"), shown) + Dismiss(device, 4) + device.Run("send \"Challenge Viking Button\" OnChallengeButtonPressed", "wait 1.5", "screen");
				Assert.Contains("Lines: 2. Stack now has 0 tiles", ended);
				Assert.Contains("Setting status to 'Olaf is blocked.'", ended);
				Assert.Contains("Scores Panel/Score 0: 4", ended);
				Assert.Contains("Status Label: You win!", ended);
				Assert.Contains("Text: You beat Olaf!", ended);
				// The code writes the next viking's name into the button, and nothing localizes it over.
				Assert.Contains("Challenge Viking Button/Label: Challenge Helga", ended);
				Assert.Contains("Text: I am Helga. Come and play!", ended);
				Assert.Contains("Viking Intro Panel/Name: Helga", ended);
				Assert.Contains("\"r\":2", Pref(data, "localPlayer"));
				Assert.Contains("olaf", Pref(data, "statisticsModel"));
				Assert.NotEqual("[]", Pref(data, "learningModel"));
				device.Quit();
			}
		});
	}

	[Fact]
	public void TwoPlayersPlayALocalGameFromTheGamesListToItsEnd()
	{
		using (Device device = new Device(Folder("{'playerRank':1}")))
		{
			string shown = device.Run("wait 1.5", "send (person:localgame) OnEntryButtonPressed", "wait 1", "screen", "send \"Challenge Panel(Clone)/Play Button\" OnPlayPressed", "wait 1.5");
			Assert.Contains("Challenge Panel(Clone)/Name: Two players", shown);
			string played = Play(device, Piles(device, "Light", "Dark"), shown);
			InOrder(played, "'Light's turn'", "Dropping at", "'Dark's turn'", "Dropping at", "'Light's turn'");
			Assert.Matches(@"Lines: [1-9]", played);
			Assert.Contains("Setting status to 'Player 2 is blocked.'", played);
			Assert.Contains("Status Label: Dark wins!", played);
			Assert.Contains("Scores Panel/Score 1: 3", played);
			Assert.Contains("Status Panel/Buttons/Rematch Button/Label: Rematch", played);
			device.Quit();
		}
	}

	[Fact]
	public void AfterAGameARematchIsPlayedOnAPickedBoardOrAsAReturnMatch()
	{
		Parallel.Invoke(() =>
		{
			using (Device device = new Device(Saved(1, "", Game(c_me, c_player2, "LightWon"))))
			{
				string shown = Await(device, "", "New state: GameOverShown") + device.Run("screen", "send \"Rematch Button\" OnRematchButtonPressed", "wait 1", "screen",
					"send \"Rematch Panel/Layouts/Layout Checkbox(Clone)#2\" OnDisabledBoardPressed", "wait 0.5", "screen", "send \"Alert Panel/Right Button\" OnRightButtonPressed",
					"send \"Rematch Panel/Layouts/Layout Checkbox(Clone)\" OnBoardPressed", "wait 2.5", "screen");
				Assert.Contains("Status Label: Light wins!", shown);
				Assert.Contains("panel UI Root (2D)/Camera/Centre Anchor/Rematch Panel", shown);
				Assert.Contains("Alert Panel/Content: Go to the store to unlock every board?", shown);
				// The seats swap: the second player now has light and moves first.
				InOrder(shown, "> send \"Rematch Panel/Layouts/Layout Checkbox(Clone)\" OnBoardPressed", "Personality: Player 2", "Personality: Player\n", "Status Label: Light's turn");
				Assert.DoesNotContain("Rematch Panel", shown.Substring(shown.LastIndexOf("> screen")));
				device.Quit();
			}
		}, () =>
		{
			// Never yet beaten, Olaf plays the return match on the same board, the colours swapped.
			using (Device device = new Device(Saved(1, "", Game(c_olaf, c_me, "OpponentWon"))))
			{
				string shown = Await(device, "", "New state: GameOverShown") + device.Run("screen", "send \"Rematch Button\" OnRematchButtonPressed", "wait 2.5", "screen");
				Assert.Contains("Status Label: Olaf wins.", shown);
				InOrder(shown, "> send \"Rematch Button\"", "Personality: Player\n", "Personality: Olaf", "Status Label: Your turn");
				Assert.DoesNotContain("Rematch Panel", shown);
				device.Quit();
			}
		});
	}

	[Fact]
	public void TheGamesListGroupsTheGamesOpensOneAndASlidRowRemovesIt()
	{
		using (Device device = new Device(Saved(1, "", Game(c_me, c_olaf))))
		{
			string shown = device.Run("wait 1.5", "send \"People Button\" OnPeopleButtonPressed", "wait 1", "screen", "send (person:localgame) OnEntryButtonPressed", "wait 1",
				"send \"Challenge Panel(Clone)/Play Button\" OnPlayPressed", "wait 2", "send \"People Button\" OnPeopleButtonPressed", "wait 1", "screen");
			InOrder(shown, "(title:Playing)/Title: Playing", "(game:olaf) /Status: Your turn", "(title:Friends)/Title: Friends", "(person:localgame) /Name: Two players", "(title:Tutorial)/Title: Tutorial", "(person:ulfrik) /Name: Ulfrik");
			InOrder(shown.Substring(shown.LastIndexOf("> screen")), "Playing", "(game:olaf) /Name: Olaf", "(game:localgame) /Name: Two players", "Friends");
			string opened = device.Run("send (game:olaf) OnEntryButtonPressed", "wait 2", "screen");
			Assert.Contains("Model loaded", opened);
			Assert.Contains("Scores Panel/Score 0: 2", opened);
			// A row slid open closes when another is slid; a row slid back and let go takes a tap again.
			string slid = device.Run("send \"People Button\" OnPeopleButtonPressed", "wait 1", "where \"(game:localgame)/Drag\"",
				"send \"(game:localgame)/Drag\" OnPress true", "send \"(game:localgame)/Drag\" OnDrag 120", "send \"(game:localgame)/Drag\" OnPress false", "wait 0.5", "where \"(game:localgame)/Drag\"",
				"send \"(game:olaf)/Drag\" OnPress true", "send \"(game:olaf)/Drag\" OnDrag 120", "where \"(game:localgame)/Drag\"",
				"send \"(game:olaf)/Drag\" OnDrag -115", "send \"(game:olaf)/Drag\" OnPress false", "wait 0.5", "send (game:olaf) OnEntryButtonPressed", "wait 1", "screen");
			string[] rows = Points(slid);
			Assert.NotEqual(rows[0], rows[1]);
			Assert.Equal(rows[0], rows[2]);
			Assert.DoesNotContain("Games Window/Slider/Games List", slid.Substring(slid.LastIndexOf("> screen")));
			string removed = device.Run("send \"People Button\" OnPeopleButtonPressed", "wait 1", "send \"(game:olaf)/Remove Button\" OnRemoveButtonPressed",
				"send \"(game:olaf)/Drag\" OnPress true", "send \"(game:olaf)/Drag\" OnDrag 120", "send \"(game:olaf)/Drag\" OnPress false", "wait 0.5",
				"send \"(game:olaf)/Remove Button\" OnRemoveButtonPressed", "wait 1", "screen");
			Assert.Contains("! Remove Button can't be pressed now", removed);
			InOrder(removed, "(game:localgame) /Name", "(title:Vikings)/Title: Vikings", "(person:olaf) /Name: Olaf");
			Assert.DoesNotContain("(game:olaf)", removed.Substring(removed.LastIndexOf("> screen")));
			Assert.Null(Pref(device.data, "gameModel_0"));
			device.Quit();
		}
		// The game on screen is an empty slot of the saved list: the slot is dropped.
		using (Device device = new Device(Folder("{'playerRank':1,'currentGameIndex':0,'gameSummaryList':" + Quote("[null]") + "}")))
		{
			string shown = device.Run("wait 1.5", "screen");
			Assert.DoesNotContain("Exception", shown);
			Assert.Contains("(person:olaf) /Name: Olaf", shown);
			device.Quit();
			Assert.Equal("[]", Pref(device.data, "gameSummaryList"));
		}
	}

	[Fact]
	public void GamesRankStatisticsAchievementsAndLearningAreKeptBetweenStarts()
	{
		string data = Saved(1, "", Game(c_me, c_olaf), Game(c_me, "'vi':'helga','t':'AI','n':'Helga','i':'helga','p':null,'r':2"));
		using (Device device = new Device(data))
		{
			string shown = device.Run("wait 1.5");
			Assert.Contains("Text: Achievement unlocked: Beat an easy viking", Play(device, Piles(device, "Light"), shown));
			device.Quit();
		}
		using (Device device = new Device(data))
		{
			// Olaf was beaten before, so a rematch offers the board picker.
			string shown = Await(device, "", "New state: GameOverShown") + device.Run("screen", "send \"Rematch Button\" OnRematchButtonPressed", "wait 1", "screen", "send \"Rematch Panel/Layouts/Layout Checkbox(Clone)\" OnBoardPressed", "wait 1.5",
				"send \"People Button\" OnPeopleButtonPressed", "wait 1", "send (game:helga) OnEntryButtonPressed", "wait 1.5");
			InOrder(shown, "Status Label: You win!", "panel UI Root (2D)/Camera/Centre Anchor/Rematch Panel");
			// The rank is Helga's, so beating her raises it; an easy viking's achievement is had already.
			string played = Play(device, Piles(device, "Light"), shown) + Dismiss(device, 1);
			InOrder(played, "Lines: 2", "Status Label: You win!", "Text: You beat Helga!", "Text: I am Gunnar.");
			Assert.DoesNotContain("Achievement unlocked", played);
			Assert.Equal(2, Regex.Matches(Pref(data, "learningModel"), "\"tl\"").Count);
			device.Quit();
		}
	}

	[Fact]
	public void AnAchievementWonInPlayIsAnnouncedByTheNarrator()
	{
		// Light's Puller at 1,1, the one lit cell, makes four lines in one move.
		//   ^X vH vX .
		//   ^X .  ^+ ^+
		//   vX v+ ^H v+
		//   .  .  vH ^@
		string game = "{'m':null,'cp':0,'st':'YourTurn','sl':[0,0],'gt':50,'g':{'c':4,'r':4,'boards':[[0,0],[2,0],[0,2],[2,2]],'cells':['^X','vH','vX','','^X','','^+','^+','vX','v+','^H','v+','','','vH','^@'],"
			+ "'stacks':[['^H','^@'],['v@','v@']]},'pl':[{'c':'^'," + c_me + "},{'c':'v'," + c_olaf + "}],'turnList':[[1,1,0,'H']]}";
		using (Device device = new Device(Saved(1, "", new[] { game, Game(c_me, c_olaf)[1] })))
		{
			string shown = device.Run("wait 1.5");
			string played = Play(device, Piles(device, "Light"), shown, 1);
			Assert.Contains("Lines: 4. Stack now has 1 tiles", played);
			Assert.Contains("Scores Panel/Score 0: 4", played);
			Assert.Contains("Notification Panel/Text: Achievement unlocked: Make four lines in one move", played);
			Assert.Contains("FourScore", Pref(device.data, "achievementsManager"));
			device.Quit();
		}
	}

	[Fact]
	public void ABeatenVikingWithoutTheBoardsPurchaseIsPlayedOnTheirOwnBoardAndNoKeepsTheStoreClosed()
	{
		string leina = "'vi':'leina','t':'AI','n':'Leina','i':'leina','p':null,'r':8";
		using (Device device = new Device(Folder("{'playerRank':9,'statisticsModel':" + Quote("[{'i':{" + leina + "},'s':'40'}]") + "}")))
		{
			string shown = device.Run("wait 1.5", "send (person:leina) OnEntryButtonPressed", "wait 1.5",
				"send \"Viking Intro Panel/Layouts/Layout Checkbox(Clone)\" OnDisabledBoardPressed", "wait 0.5", "screen", "send \"Alert Panel/Right Button\" OnRightButtonPressed", "wait 1", "screen");
			Assert.Contains("Alert Panel/Content: Go to the store to unlock every board?", shown);
			Assert.DoesNotContain("Store Panel", shown.Substring(shown.LastIndexOf("> screen")));
			// Leina's own board, the second, is the one that can be played.
			shown = device.Run("send \"Viking Intro Panel/Play Button\" OnPlayPressed", "wait 1.5", "screen");
			Assert.Contains("cb: Layout Checkbox(Clone) (UIToggle); value=False; enabled=False\ncb: Layout Checkbox(Clone) (UIToggle); value=True; enabled=True", shown);
			Assert.Contains("Status Label: Your turn", shown);
			device.Quit();
		}
	}

	[Fact]
	public void SendDoesOnlyWhatATouchDoesAndTheAdvertStripIsOnWhileTheBannerIs()
	{
		using (Device device = new Device(Folder("{'playerRank':1}")))
		{
			string shown = device.Run("wait 1.5", "send GameController OnFacebookRequestSent f1,f2,f3,f4,f5", "send \"Status Label\" OnClick", "wait 0.5", "screen");
			Assert.Contains("! GameController takes no OnFacebookRequestSent from a touch", shown);
			Assert.Contains("! Status Label takes no OnClick from a touch", shown);
			Assert.DoesNotContain("ProductPurchased", shown);
			Assert.Contains("Advert banner: shown", shown);
			Assert.Contains("camera Advert UI Root/Camera", shown);
			device.Quit();
		}
	}

	[Fact]
	public void TheRatePromptComesAfterTheConfiguredWinsAndAsksLaterOrNever()
	{
		// Each choice on its own device, one win before the prompt is due; the devices run at once.
		Dictionary<string, string> after = new Dictionary<string, string> { { "Later", "5" }, { "Never", "-1" } };
		Parallel.ForEach(after.Keys, choice =>
		{
			using (Device device = new Device(Saved(1, "'winsUntilRate':1,", Game(c_me, c_olaf))))
			{
				string shown = device.Run("wait 1.5");
				string played = Play(device, Piles(device, "Light"), shown) + device.Run("send \"Rate " + choice + " Button\" OnRate" + choice + "ButtonPressed", "wait 0.6", "screen");
				Assert.Contains("Rate Panel/Content: Enjoying the game? Please rate it.", played);
				Assert.DoesNotContain("Rate Panel", played.Substring(played.LastIndexOf("> screen")));
				device.Quit();
				Assert.Equal(after[choice], Pref(device.data, "winsUntilRate"));
			}
		});
	}

	[Fact]
	public void TheNetworkConfigLayerOnceFetchedIsLaidOverTheBaseAndKept()
	{
		string data = Saved(1, "'winsUntilRate':1,", Game(c_me, c_olaf));
		string layer = Path.Combine(data, "network.json");
		File.WriteAllText(layer, "{\"Rate\": {\"URL\": \"http://network.example/rate\"}}");
		using (Device device = new Device(data, a_exoset: new Uri(layer).AbsoluteUri))
		{
			string shown = device.Run("wait 1.5");
			Assert.Contains("Enabling network Exoset parameters", shown);
			string played = Play(device, Piles(device, "Light"), shown) + device.Run("send \"Rate Now Button\" OnRateNowButtonPressed", "wait 0.6");
			Assert.Contains("OpenURL: http://network.example/rate", played);
			device.Quit();
			// Kept for the next start's config.
			Assert.Equal(File.ReadAllText(layer), File.ReadAllText(Path.Combine(data, "cache", "exoset.json")));
		}
	}

	[Fact]
	public void ThemesAreTheBackgroundAndTileSetOfPlayerPrefsTheFirstOfEachAsFallback()
	{
		string[][] themes = { new[] { "slate", "stone", "slate", "stone" }, new[] { "marble", "glass", "modernwood", "wood" } };
		Parallel.ForEach(themes, theme =>
		{
			using (Device device = new Device(Folder("{'Background':'" + theme[0] + "','TileSet':'" + theme[1] + "'}")))
			{
				string shown = device.Run("wait 2", "where \"Background/" + theme[2] + "\"", "where \"Tray 0/" + theme[3] + "\"");
				Assert.Contains("LoadTheme Background=" + theme[0] + ", TileSet=" + theme[1], shown);
				Assert.Contains("where Background/" + theme[2] + ": ", shown);
				Assert.Contains("where Tray 0/" + theme[3] + ": ", shown);
				device.Quit();
			}
		});
	}

	[Fact]
	public void TheLanguageIsTheSystemsUnlessOverriddenAndEnglishWhereThereIsNoText()
	{
		string before = Environment.GetEnvironmentVariable("LANG");
		try
		{
			// The engine stand-in reads the device's language from LANG; there is only English text.
			Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8");
			Parallel.ForEach(new[] { "", "English" }, language =>
			{
				using (Device device = new Device(Folder("{'_OverrideLanguage':'" + language + "'}")))
				{
					string shown = device.Run("wait 3", "screen");
					Assert.Contains("Language set to : English (System Language : German - Override Language : " + language + ")", shown);
					Assert.Contains("Notification Panel/Text: Welcome!", shown);
					device.Quit();
				}
			});
		}
		finally
		{
			Environment.SetEnvironmentVariable("LANG", before);
		}
	}

	[Fact]
	public void ATileReleasedOffTheBoardOrOnACellTheLastTileForbidsGoesBackToItsStack()
	{
		using (Device device = new Device(Folder("{'playerRank':1}")))
		{
			string shown = device.Run("wait 1.5", "send (person:localgame) OnEntryButtonPressed", "wait 1", "send \"Challenge Panel(Clone)/Play Button\" OnPlayPressed", "wait 1.5",
				"where \"Dark Stack/Dark Diagonal(Clone)\"", "where \"Drag Zone\"", "where Highlight#2");
			string[] p = Points(shown);
			// Light's first tile, a Diagonal at 0,0, leaves dark the diagonal only, not 1,0.
			Assert.Contains("Dropping at 0,0", Play(device, Piles(device, "Light"), shown, 1));
			foreach (string target in new[] { p[1], p[2] })
			{
				string refused = device.Run("press " + p[0], "drag " + target, "release", "wait 1.5");
				InOrder(refused, "picking up tile", "Moving to stack", "Tile landed", "New state: ChoosingTile");
				// The drag met the table, or the board, but no cell the tile may take.
				Assert.DoesNotContain("off tray", refused);
				Assert.DoesNotContain("Dropping at", refused);
				Assert.DoesNotContain("Light's turn", refused);
			}
			Assert.Contains("Dropping at 1,1", device.Run("press " + p[0], "drag " + Point(device.Run("where Highlight")), "release"));
			device.Quit();
		}
	}

	#region Playing

	static readonly string[] s_tiles = { "Diagonal", "Straight", "Puller", "Pusher" };

	/// <summary>
	/// The screen points, "X Y", that `where` printed, and the last of them.
	/// </summary>
	static string[] Points(string a_output)
	{
		return Regex.Matches(a_output, @"^where .*: (-?\d+ -?\d+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
	}

	static string Point(string a_output)
	{
		return Points(a_output).Last();
	}

	/// <summary>
	/// The screen points of the piles of a_colour's tiles (a pile stays where it is).
	/// </summary>
	static List<string> Piles(Device a_device, params string[] a_colours)
	{
		return a_colours.SelectMany(c => s_tiles.Select(t => Point(a_device.Run("where \"" + c + " Stack/" + c + " " + t + "(Clone)\"")))).ToList();
	}

	/// <summary>
	/// a_output and what the program prints as the frames run, until a line holding one of
	/// a_texts has come.
	/// </summary>
	static string Await(Device a_device, string a_output, params string[] a_texts)
	{
		for (int i = 0; i < 300 && !a_texts.Any(a_output.Contains); i++)
		{
			a_output += a_device.Run("wait 0.2");
		}
		Assert.Contains(a_texts, a_output.Contains);
		return a_output;
	}

	/// <summary>
	/// Plays a_turns of the user's turns (all, to the game's end, by default) as a new player
	/// would: a tile from the first of a_piles that gives one, pressed, dragged onto the first lit
	/// cell and released. a_output is what was printed since the game came on screen. Gives what
	/// the program printed, with the screen at each turn and at the end.
	/// </summary>
	static string Play(Device a_device, List<string> a_piles, string a_output, int a_turns = int.MaxValue)
	{
		StringBuilder log = new StringBuilder();
		for (string output = a_output; ; a_turns--, output = string.Empty)
		{
			output = Await(a_device, output, "New state: ChoosingTile", "New state: GameOver");
			log.Append(output);
			if (a_turns == 0 || output.LastIndexOf("New state: GameOver") > output.LastIndexOf("New state: ChoosingTile"))
			{
				return log.Append(a_device.Run("wait 1.5", "screen")).ToString();
			}
			string cell = Point(log.Append(a_device.Run("screen", "where Highlight")).ToString());
			foreach (string pile in a_piles)
			{
				if (a_device.Run("press " + pile).Contains("picking up tile"))
				{
					log.Append(a_device.Run("drag " + cell, "release"));
					break;
				}
				a_device.Run("release");
			}
		}
	}

	/// <summary>
	/// Asserts that a_parts come in a_text in that order.
	/// </summary>
	static void InOrder(string a_text, params string[] a_parts)
	{
		int at = 0;
		foreach (string part in a_parts)
		{
			at = a_text.IndexOf(part, at, StringComparison.Ordinal);
			Assert.True(at >= 0, "'" + part + "' does not come in order");
		}
	}

	/// <summary>
	/// Presses the narrator's messages away one by one; gives the screens shown meanwhile.
	/// </summary>
	static string Dismiss(Device a_device, int a_count)
	{
		string shown = string.Empty;
		for (int i = 0; i < a_count; i++)
		{
			shown += a_device.Run("screen", "send \"Notification Panel\" OnNotificationPressed", "wait 0.9");
		}
		return shown + a_device.Run("screen");
	}

	#endregion

	#region Saved games

	// Players' saved records (the list's record of an opponent is the same).
	const string c_me = "'t':'Local','n':'Player','i':'player','p':null";
	const string c_player2 = "'t':'Local','n':'Player 2','i':'player2','p':null";
	const string c_olaf = "'vi':'olaf','t':'AI','n':'Olaf','i':'olaf','p':null,'r':1";
	const string c_tutor = "'tutor':1,'t':'AI','n':'Ulfrik','i':'ulfrik','p':null,'r':0";

	/// <summary>
	/// A game on the Square board near its end, and the games list's record of it: light (^) has
	/// a Puller left for the one lit cell, 0,0, where it makes two lines and leaves dark (v), with
	/// a Pusher left, nowhere to go; light wins 4-0. With a_over (its result) the game is over.
	///   .  v+ vX ^X
	///   ^X ^+ ^+ vX
	///   ^H vH ^@ vH
	///   v@ v+ ^@ .
	/// </summary>
	static string[] Game(string a_light, string a_dark, string a_over = null)
	{
		bool over = a_over != null;
		string state = a_over ?? "YourTurn";
		string game = "{'m':null,'cp':" + (over ? 1 : 0) + ",'st':'" + state + "','sl':[" + (over ? 4 : 2) + ",0],'gt':50,'g':{'c':4,'r':4,'boards':[[0,0],[2,0],[0,2],[2,2]],'cells':['"
			+ (over ? "^H" : "") + "','v+','vX','^X','^X','^+','^+','vX','^H','vH','^@','vH','v@','v+','^@',''],'stacks':[[" + (over ? "" : "'^H'") + "],['v@']]},"
			+ "'pl':[{'c':'^'," + a_light + "},{'c':'v'," + a_dark + "}],'turnList':[[1,1,0,'+']" + (over ? ",[0,0,0,'H']" : "") + "]}";
		return new[] { game, "{'opponent':{" + (a_light == c_me ? a_dark : a_light) + "},'state':'" + state + "','matchID':null}" };
	}

	/// <summary>
	/// A device folder whose player, of rank a_rank, has a_games (as Game gives them), the first
	/// on screen, and the settings a_prefs ("'key':value," with ' for ").
	/// </summary>
	static string Saved(int a_rank, string a_prefs, params string[][] a_games)
	{
		string prefs = "{" + a_prefs + "'playerRank':" + a_rank + ",'currentGameIndex':0,'gameSummaryList':" + Quote("[" + string.Join(",", a_games.Select(g => g[1])) + "]");
		for (int i = 0; i < a_games.Length; i++)
		{
			prefs += ",'gameModel_" + i + "':" + Quote(a_games[i][0]);
		}
		return Folder(prefs + "}");
	}

	static string Quote(string a_json)
	{
		return JsonSerializer.Serialize(a_json.Replace('\'', '"'));
	}

	/// <summary>
	/// A device folder whose PlayerPrefs (the engine stand-in's file) hold a_prefs, with ' for ".
	/// </summary>
	static string Folder(string a_prefs)
	{
		string data = Device.NewFolder();
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), a_prefs.Replace('\'', '"'));
		return data;
	}

	/// <summary>
	/// The setting a_key that the device in a_data has saved.
	/// </summary>
	static string Pref(string a_data, string a_key)
	{
		using (JsonDocument prefs = JsonDocument.Parse(File.ReadAllText(Path.Combine(a_data, "PlayerPrefs.json"))))
		{
			return prefs.RootElement.TryGetProperty(a_key, out JsonElement value) ? value.ToString() : null;
		}
	}

	#endregion
}
