// The online jobs, each run from the start with devices sharing one cloud folder, as users would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

/// <summary>
/// The folders of a cloud and of two devices signed in to it as alice and bob.
/// </summary>
sealed class Folders
{
	/// <summary>
	/// These are the paths of the cloud folder and of the two users' data folders. A device started
	/// on one of them picks up what earlier runs saved there.
	/// </summary>
	public readonly string cloud, alice, bob;

	public Folders(string a_cloud, string a_alice, string a_bob)
	{
		cloud = a_cloud;
		alice = a_alice;
		bob = a_bob;
	}

	/// <summary>
	/// Copies all three folders into new temporary ones, so a test can change its copy while the
	/// fixture's snapshot stays as it was.
	/// </summary>
	public Folders Copy()
	{
		return new Folders(CopyOf(cloud), CopyOf(alice), CopyOf(bob));
	}

	/// <summary>
	/// Copies every file with its path relative to the folder and creates the subfolders it needs.
	/// A subfolder that holds no file is not copied.
	/// </summary>
	static string CopyOf(string a_folder)
	{
		string copy = Device.NewFolder();
		foreach (string file in Directory.GetFiles(a_folder, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(copy, Path.GetRelativePath(a_folder, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		return copy;
	}

	/// <summary>
	/// These always use the same data folder and user, so a device started later from these folders
	/// resumes where an earlier one quit.
	/// </summary>
	public Device Alice(string a_exoset = null)
	{
		return new Device(alice, cloud, "alice", a_exoset);
	}

	public Device Bob(string a_exoset = null)
	{
		return new Device(bob, cloud, "bob", a_exoset);
	}
}

/// <summary>
/// One side of a game on a device: takes its tiles from the stacks, two of each type in turn,
/// and drops each on the first highlighted cell.
/// </summary>
sealed class Side
{
	/// <summary>
	/// Each type is read once and its position is queued twice. This gives eight presses in the
	/// order Diagonal, Diagonal, Straight, Straight, Puller, Puller, Pusher, Pusher.
	/// </summary>
	static readonly string[] s_types = { "Diagonal", "Straight", "Puller", "Pusher" };
	public readonly Device device;
	readonly string m_colour;
	readonly Queue<string> m_stacks = new Queue<string>();

	public Side(Device a_device, string a_colour)
	{
		device = a_device;
		m_colour = a_colour;
	}

	public string Move()
	{
		if (m_stacks.Count == 0)
		{
			// Read before the side's first move, while every tile still lies on its stack.
			List<string> where = new List<string>();
			foreach (string type in s_types)
			{
				where.Add("where \"" + m_colour + " Stack/" + m_colour + " " + type + "(Clone)\"");
			}
			// The four 'where' replies are taken in the order the commands were typed, so each
			// match lines up with its type in s_types.
			foreach (Match point in Points(device.Run(where.ToArray())))
			{
				m_stacks.Enqueue(point.Groups[1].Value);
				m_stacks.Enqueue(point.Groups[1].Value);
			}
		}
		// The next queued stack position is dragged onto the first cell that 'where Highlight'
		// reports, all in one Run.
		string cell = Points(device.Run("where Highlight"))[0].Groups[1].Value;
		return device.Run("press " + m_stacks.Dequeue(), "drag " + cell, "release");
	}

	/// <summary>
	/// Takes the two numbers after the colon on lines that start with 'where', so a line 'where
	/// Highlight: 120 340' gives '120 340'.
	/// </summary>
	static MatchCollection Points(string a_output)
	{
		return Regex.Matches(a_output, @"^where [^\n]*: (\d+ \d+)", RegexOptions.Multiline);
	}
}

/// <summary>
/// Made once for the tests: alice and bob signed in as friends; then the same after alice
/// challenged bob and each played a tile; and a copy of that where bob's device has been in the
/// background since, for the test of coming back after a while.
/// </summary>
public sealed class TwoFriends : IDisposable
{
	/// <summary>
	/// away is not a copy: the paused device in awayBob still runs on those folders.
	/// </summary>
	internal readonly Folders friends, match, away;
	internal readonly Device awayBob;
	internal readonly Stopwatch awayFor;

	public TwoFriends()
	{
		// Both devices quit before each snapshot is taken, so the folders are copied while no
		// device runs on them.
		Folders folders = new Folders(Device.NewFolder(), Device.NewFolder(), Device.NewFolder());
		using (Device alice = folders.Alice())
		using (Device bob = folders.Bob())
		{
			OnlineTests.SignIn(alice);
			OnlineTests.SignIn(bob);
			// Signing in is not enough on its own: the snapshot waits until alice's device lists
			// bob as a friend.
			OnlineTests.Await(alice, "CotC friends: bob(bob)");
			alice.Quit();
			bob.Quit();
		}
		friends = folders.Copy();
		using (Device alice = folders.Alice())
		using (Device bob = folders.Bob())
		{
			OnlineTests.Started(alice);
			// Challenges bob from his row in the games list, then plays Light's first tile and
			// waits until the move is reported as received.
			alice.Run("send (person:bob) OnEntryButtonPressed", "wait 0.5", "send \"Challenge Panel(Clone)/Play Button\" OnPlayPressed");
			OnlineTests.Await(alice, OnlineTests.yourTurn);
			new Side(alice, "Light").Move();
			OnlineTests.Await(alice, "Received didMatchMove");
			// Bob starts only after that move. He opens the game from his list, plays Dark, and
			// then alice's device waits until it is on turn again.
			OnlineTests.Started(bob);
			bob.Run("send (game:alice) OnEntryButtonPressed");
			OnlineTests.Await(bob, OnlineTests.yourTurn);
			new Side(bob, "Dark").Move();
			OnlineTests.Await(bob, "Received didMatchMove");
			OnlineTests.Await(alice, OnlineTests.yourTurn);
			alice.Quit();
			bob.Quit();
		}
		match = folders.Copy();
		away = folders;
		// A third start of bob on the live folders. It is paused once its game waits on the remote
		// player, and awayFor starts timing that pause.
		awayBob = away.Bob();
		OnlineTests.Await(awayBob, "New state: WaitingForRemotePlayer");
		awayBob.Run("pause");
		awayFor = Stopwatch.StartNew();
	}

	/// <summary>
	/// Only the paused device outlives the constructor; Device.Dispose kills it if it still runs.
	/// </summary>
	public void Dispose()
	{
		awayBob.Dispose();
	}
}

/// <summary>
/// Runs a class's tests in the order of their names, so that the test of coming back after a
/// while runs last, when the fixture's device has mostly waited its time in the background.
/// </summary>
public sealed class ByName : ITestCaseOrderer
{
	/// <summary>
	/// Sorts the tests by method name. The test whose name starts with 'When' sorts after every
	/// other name in OnlineTests, since none of the others begins with a letter after T.
	/// </summary>
	public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> a_testCases) where T : ITestCase
	{
		return a_testCases.OrderBy(t => t.TestMethod.Method.Name);
	}
}

/// <summary>
/// Names the orderer by its type name and by the assembly it lives in.
/// </summary>
[TestCaseOrderer("ByName", "Tests")]
public class OnlineTests : IClassFixture<TwoFriends>
{
	/// <summary>
	/// The first start's button sequence: skip, press the left button, open the people list, press
	/// the find friends row and log in, with pauses for each screen to appear.
	/// </summary>
	static readonly string[] s_firstLogIn = { "send \"Skip Button\" OnSkipButtonPressed", "wait 0.5", "send \"Left Button\" OnLeftButtonPressed",
		"wait 1", "send \"People Button\" OnPeopleButtonPressed", "wait 1", "send (findfriends) OnFacebookButtonPressed", "wait 0.5", "send \"Log In Button\" OnLogInPressed" };
	/// <summary>
	/// These log lines serve as marks: the first for a finished sign-in, the second for the player
	/// being on turn.
	/// </summary>
	internal const string signedIn = "Popping CloudClientBehaviour+SetAvatarSourceRequest";
	internal const string yourTurn = "Setting status to 'Your turn'";
	readonly TwoFriends m_state;

	public OnlineTests(TwoFriends a_state)
	{
		m_state = a_state;
	}

	/// <summary>
	/// Runs the player loop a little at a time, each time followed by a_commands, until a_text has
	/// been printed; gives the output.
	/// </summary>
	internal static string Await(Device a_device, string a_text, params string[] a_commands)
	{
		string output = string.Empty;
		// At most 75 rounds of 0.2 seconds each, 15 seconds of play in all. a_commands such as
		// 'screen' are repeated every round, and the output of all rounds is returned, not only
		// the last.
		for (int i = 0; i < 75 && !output.Contains(a_text); i++)
		{
			output += a_device.Run(a_commands.Prepend("wait 0.2").ToArray());
		}
		if (!output.Contains(a_text))
		{
			// Only the last 4000 characters are shown, which keeps the failure message short.
			throw new XunitException("'" + a_text + "' never came; the last output:\n" + output.Substring(Math.Max(0, output.Length - 4000)));
		}
		return output;
	}

	/// <summary>
	/// A start signed in, once the games list, if no game is loaded, has opened.
	/// </summary>
	internal static string Started(Device a_device)
	{
		// The 1.2 seconds after the sign-in mark give the games list time to open.
		return Await(a_device, signedIn) + a_device.Run("wait 1.2");
	}

	/// <summary>
	/// A first start: the tutorial skipped, the games list opened and the find friends panel's log in pressed.
	/// </summary>
	static string LogIn(Device a_device)
	{
		// On a first start, the button sequence is typed only once the 'Your turn' status has
		// appeared.
		return Await(a_device, yourTurn) + a_device.Run(s_firstLogIn);
	}

	internal static string SignIn(Device a_device)
	{
		return LogIn(a_device) + Await(a_device, signedIn);
	}

	static string LastScreen(string a_output)
	{
		// Keeps the output from the last echoed 'screen' command onward, so the checks see only
		// the newest screen. Output with no such echo makes Substring throw.
		return a_output.Substring(a_output.LastIndexOf("> screen"));
	}

	static bool ListShows(string a_screen, string a_item, string a_label)
	{
		// Matches a games list row that holds a_item and, later on the same line, ': ' followed by
		// a_label. Both parts are escaped, so the parentheses in keys match literally.
		return Regex.IsMatch(a_screen, @"Games List/Table/Item \d+ " + Regex.Escape(a_item) + "[^\n]*: " + Regex.Escape(a_label));
	}

	[Fact]
	public void SigningOutEmptiesTheFriendsGroupAndSigningInFromTheGamesListLoadsItAgain()
	{
		Folders folders = m_state.friends.Copy();
		using (Device alice = folders.Alice())
		{
			Started(alice);
			// Signing out must drop bob from the list and bring back the find friends row.
			string shown = alice.Run("send (facebooklogout) OnFacebookButtonPressed", "wait 0.3", "screen");
			Assert.Contains("LogOutFromFacebook", shown);
			Assert.True(ListShows(shown, "(findfriends)", "Find friends"));
			Assert.False(ListShows(shown, "(person:bob)", "bob"));

			// A profile that holds no language signs in all the same.
			string user = Path.Combine(folders.cloud, "users", "alice.json");
			JsonObject profile = JsonNode.Parse(File.ReadAllText(user)).AsObject();
			Assert.True(profile.Remove("lang"));
			File.WriteAllText(user, profile.ToJsonString());
			// The find friends panel is captured before Log In is pressed. The batch sent at
			// sign-in then asks for matches, friends and player data in one request.
			shown = alice.Run("send (findfriends) OnFacebookButtonPressed", "wait 0.5", "screen", "send \"Log In Button\" OnLogInPressed") + Await(alice, signedIn) + alice.Run("wait 0.5", "screen");
			Assert.Contains("label UI Root (2D)/Camera/Centre Anchor/Find Friends Panel/Text: Log in to play your friends.", shown);
			Assert.Contains("Setup done in SampleCloudBuilder: success", shown);
			Assert.Contains("didLoginWithFacebook in SampleCloudBuilder: success; pseudo='alice'", shown);
			Assert.Contains("BatchRequest: sending '{\"ListMatch\":{},\"ListFriends\":{},\"ListFacebookFriends\":{},\"FSRead\":[\"user/me/playerData\"]}'", shown);
			Assert.Contains("CotC friends: bob(bob)[new]", shown);
			Assert.True(ListShows(shown, "(person:bob)", "bob"));
			Assert.True(ListShows(shown, "(facebooklogout)", "Log out"));

			// Signing out again before quitting makes the next start a signed-out one, which must
			// send no setup request and must show the find friends row.
			alice.Run("send (facebooklogout) OnFacebookButtonPressed", "wait 0.3");
			alice.Quit();
		}
		using (Device alice = folders.Alice())
		{
			string shown = Await(alice, "(findfriends)/Label: Find friends", "screen");
			Assert.DoesNotContain("SetupRequest", shown);
			Assert.True(ListShows(shown, "(findfriends)", "Find friends"));
		}
	}

	[Fact]
	public void ANewPlayerSeesTheirFriendsInTheFriendsGroupAndTheFriendsSeeThem()
	{
		Folders folders = m_state.friends.Copy();
		using (Device alice = folders.Alice())
		using (Device carol = new Device(null, folders.cloud, "carol"))
		{
			Started(alice);
			// Carol's device has a new data folder but shares the cloud. Her friends must appear
			// between the Friends and Vikings titles.
			string shown = SignIn(carol) + carol.Run("screen");
			foreach (string friend in new[] { "(person:alice) /Name: alice", "(person:bob) /Name: bob" })
			{
				Assert.InRange(shown.IndexOf(friend), shown.IndexOf("(title:Friends)/Title: Friends"), shown.IndexOf("(title:Vikings)"));
			}

			// Alice's running device learns of carol without a restart and keeps bob in its list.
			shown = Await(alice, "carol(carol)[new]") + alice.Run("screen");
			Assert.Contains("relationshipHasChanged: from=carol; state=1", shown);
			Assert.True(ListShows(shown, "(person:carol)", "carol"));
			Assert.True(ListShows(shown, "(person:bob)", "bob"));
		}
	}

	[Fact]
	public void AChallengedFriendGetsTheMatchAndEveryMoveReachesTheOtherSideUntilTheGameIsOverOnBoth()
	{
		Folders folders = m_state.friends.Copy();
		using (Device alice = folders.Alice())
		{
			Started(alice);
			string sent = alice.Run("send (person:bob) OnEntryButtonPressed", "wait 0.5", "screen", "send \"Challenge Panel(Clone)/Play Button\" OnPlayPressed");
			Assert.Contains("Challenge Panel(Clone)/Name: bob", sent);
			Await(alice, yourTurn);
			// Bob's side is filled in once his device has started.
			Side[] sides = { new Side(alice, "Light"), null };
			sent = sides[0].Move() + Await(alice, "Received didMatchMove");
			Assert.Contains("Executing CloudClientBehaviour+CreateMatchRequest", sent);
			Assert.Contains("Inviting alice,bob", sent);
			Assert.Contains("Successfully invited opponent", sent);

			// Bob starts after the challenge was sent: it reaches him with his matches at sign-in.
			using (Device bob = folders.Bob())
			{
				string received = Started(bob) + bob.Run("screen");
				// Bob's match list must lead to the summary for alice's challenge with no
				// CullDuplicateMatches line between them.
				Assert.Matches(new Regex(@"Received didListMatch: {""arrayMatch"":\[{((?!CullDuplicateMatches).)*Adding summary for cloud match. Opponent: Identity\(pseudo='alice' \[Remote:1\]\); state ChallengeReceived", RegexOptions.Singleline), received);
				Assert.True(ListShows(received, "(game:alice)", "Your turn"));
				bob.Run("send (game:alice) OnEntryButtonPressed");
				sides[1] = new Side(bob, "Dark");

				// sinceMove holds a side's output since its last move, so a 'Your turn' already
				// acted on does not start another move. moves starts at 1 to count Light's first
				// tile.
				string[] output = { string.Empty, string.Empty }, sinceMove = { string.Empty, string.Empty };
				int[] moves = { 1, 0 };
				Regex over = new Regex("Setting status to '(You win!|It's a draw.|[a-z]+ wins.)'");
				// At most 200 rounds of 0.3 seconds on each device, stopping once both devices
				// have shown an end status.
				for (int i = 0; i < 200 && !(over.IsMatch(output[0]) && over.IsMatch(output[1])); i++)
				{
					for (int s = 0; s < 2; s++)
					{
						string more = sides[s].device.Run("wait 0.3");
						output[s] += more;
						sinceMove[s] += more;
						// A side moves only while its own output shows no end status, even if the
						// other side's output already does.
						if (sinceMove[s].Contains(yourTurn) && !over.IsMatch(output[s]))
						{
							output[s] += sides[s].Move();
							sinceMove[s] = string.Empty;
							moves[s]++;
						}
					}
				}
				string aliceSaw = over.Match(output[0]).Groups[1].Value, bobSaw = over.Match(output[1]).Groups[1].Value;
				// The two statuses must agree: the winner sees 'You win!' and the other side names
				// the winner, or both sides see a draw.
				Assert.Contains(aliceSaw + "|" + bobSaw, new[] { "You win!|alice wins.", "bob wins.|You win!", "It's a draw.|It's a draw." });
				// Both sides together, counting Light's first tile, must have placed 15 or 16
				// tiles.
				Assert.InRange(moves[0] + moves[1], 15, 16);
				// Alice receives each of bob's moves as data. Bob receives all of alice's but the
				// first, which reached him with the match list at sign-in.
				Assert.Equal(moves[1], Regex.Matches(output[0], "matchReceiveData: [^\n]*\"fromPseudoID\":\"bob\"").Count);
				Assert.Equal(moves[0] - 1, Regex.Matches(output[1], "matchReceiveData: [^\n]*\"fromPseudoID\":\"alice\"").Count);
			}
		}
	}

	[Fact]
	public void ARandomMatchIsMadeWhenNoneWaitsAndTheNextPlayerLookingJoinsIt()
	{
		Folders folders = m_state.friends.Copy();
		using (Device alice = folders.Alice())
		using (Device bob = folders.Bob())
		{
			Started(alice);
			// Both devices get the same three commands: open the unknown person row and press
			// play.
			string[] find = { "send (person:unknown) OnEntryButtonPressed", "wait 0.5", "send \"Challenge Panel(Clone)/Play Button\" OnPlayPressed" };
			string made = alice.Run(find) + Await(alice, yourTurn);
			Assert.Contains("FindMatchRequest('{\"traylayout\":", made);
			// With no match waiting, the first search must create a match, not join one.
			Assert.DoesNotContain("JoinMatchRequest", made);
			made = new Side(alice, "Light").Move() + Await(alice, "Received didMatchMove");
			Assert.Contains("Setting status to 'Waiting for Find an opponent'", made);
			// The newline after alice shows that the match invites her alone.
			Assert.Contains("Inviting alice\n", made);

			Started(bob);
			string joined = bob.Run(find) + Await(bob, yourTurn);
			Assert.Contains("didJoinMatch: success", joined);
			Assert.Contains("Adding summary for cloud match. Opponent: Identity(pseudo='alice' [Remote:1])", joined);
			new Side(bob, "Dark").Move();
			Await(bob, "Received didMatchMove");

			string seen = Await(alice, yourTurn);
			// Alice learns who joined only from the game that bob's move sends.
			Assert.Contains("SyncReceivedGameModel: reading opponent's identity from received game (Identity(pseudo='bob'", seen);
			Assert.Contains("Setting status to 'bob's turn'", seen);
		}
	}

	[Fact]
	public void AFriendWhoseTurnItIsCanBeNudgedOnceTheConfiguredDelayHasPassed()
	{
		Folders folders = m_state.match.Copy();
		// The network file sits in bob's data folder with both nudge delays at 0. It reaches bob's
		// device as a file URL through the exoset option, so the nudge button shows at once.
		string config = Path.Combine(folders.bob, "network.json");
		File.WriteAllText(config, "{\"Nudge\": {\"First\": 0, \"Subsequent\": 0}}");
		using (Device alice = folders.Alice())
		using (Device bob = folders.Bob("file://" + config))
		{
			Started(alice);
			Assert.Contains("Enabling network Exoset parameters", Await(bob, "Status Panel/Buttons/Nudge Button/Label: Nudge", "screen"));
			bob.Run("send \"Nudge Button\" OnNudgeButtonPressed");
			Await(bob, "Received didNotifyUser: {\"code\":\"0\"}");

			// Alice's device must receive the nudge from bob and apply it to the match.
			Assert.Contains("Received receivedNotifyUser: {\"fromUser\":\"bob\"", Await(alice, "ReceiveNudge setting for match ID"));
		}
	}

	[Fact]
	public void AnEmoticonChosenInTheChatChooserShowsInABubbleOnTheOtherDevice()
	{
		Folders folders = m_state.match.Copy();
		using (Device alice = folders.Alice())
		using (Device bob = folders.Bob())
		{
			Await(alice, yourTurn);
			Await(bob, "Setting status to 'Waiting for alice'");
			// Pressing the scores panel opens the chat chooser; the screen is awaited until the
			// chooser's entries show.
			bob.Run("send \"Scores Panel\" OnScorePanelPressed");
			Assert.Contains("Chat Chooser(Clone)/Entries/goodgame/Label: Good game!", Await(bob, "Chat Chooser(Clone)/Entries/hello/Label: Hello!", "screen"));
			bob.Run("send \"Chat Chooser(Clone)/Entries/hello\" OnEntryPressed");
			Await(bob, "Received didNotifyUser: {\"code\":\"0\"}");

			Await(alice, "label UI Root (2D)/Camera/Bottom Anchor/Chat Bubble(Clone)/Label: Hello!", "screen");
		}
	}

	[Fact]
	public void RemovingAMatchFromTheGamesListResignsItAndTheFriendSeesTheResignation()
	{
		Folders folders = m_state.match.Copy();
		using (Device alice = folders.Alice())
		using (Device bob = folders.Bob())
		{
			Await(alice, yourTurn);
			Await(bob, "Setting status to 'Waiting for alice'");
			// The row's drag handle is pressed, dragged by 120 and released to bring out the
			// remove button, whose press resigns the match.
			string removed = alice.Run("send \"People Button\" OnPeopleButtonPressed", "wait 1", "send \"(game:bob)/Drag\" OnPress true",
				"send \"(game:bob)/Drag\" OnDrag 120", "send \"(game:bob)/Drag\" OnPress false", "wait 0.3",
				"send \"(game:bob)/Remove Button\" OnRemoveButtonPressed") + Await(alice, "Received didMatchMove") + alice.Run("screen");
			Assert.Contains("CloudBuilder_Match_MatchMove(end of game): 2", removed);
			Assert.False(ListShows(removed, "(game:bob)", "bob"));

			string seen = Await(bob, "Setting status to 'alice resigned.'") + bob.Run("send \"People Button\" OnPeopleButtonPressed", "wait 1", "screen");
			Assert.Contains("Opponent has resigned", seen);
			Assert.True(ListShows(seen, "(game:alice)", "alice resigned"));
		}
	}

	[Fact]
	public void PlayerDataSavedInTheCloudIsMergedIntoAFreshDeviceOfTheSameUser()
	{
		Folders folders = m_state.match.Copy();
		string saved = File.ReadAllText(Path.Combine(folders.cloud, "users", "alice.json"));
		// The cloud profile stores the player data as a JSON string inside the JSON, hence the
		// escaped quotes.
		Assert.Matches(@"playerData"":""\{\\""ra\\"":1,\\""ac\\"":\{\\""FriendChallenge\\"":\{\\""v\\"":0,\\""an\\"":1,\\""ac\\"":1\}.*\\""st\\"":\[\],\\""as\\"":\{\},", saved);
		// A fresh device has a new data folder, so what it shows comes from the cloud. The stored
		// data is read and written back, and bob's game is listed.
		using (Device fresh = new Device(null, folders.cloud, "alice"))
		{
			string merged = LogIn(fresh) + Await(fresh, "Received didUserWrite") + fresh.Run("screen");
			Assert.Contains("Received didUserRead: {\"key\":\"playerData\"", merged);
			// The value under an may be any single digit.
			Assert.Matches("Storing player data '{\"ra\":1,\"ac\":{\"FriendChallenge\":{\"v\":0,\"an\":\\d,\"ac\":1}", merged);
			Assert.True(ListShows(merged, "(game:bob)", "Your turn"));
		}
	}

	[Fact]
	public void TheStoreListsTheProductsAndAnUnpaidPurchaseOrAnEmptyRestoreUnlocksNothing()
	{
		using (Device alice = m_state.match.Copy().Alice())
		{
			string shown = Await(alice, yourTurn) + alice.Run("send \"Menu Button\" OnMenuButtonPressed", "wait 0.5", "send \"Store Button\" OnStoreButtonPressed")
				+ Await(alice, "Set data for product 'backgrounds'") + alice.Run("send \"Store Table/themes\" OnProductPressed")
				+ Await(alice, "Alert Panel/Content: The purchase was not completed", "screen");
			// The purchase ends in the Failed state, and the alert is dismissed before restoring.
			Assert.Contains("\"state\":\"Failed\"", shown);
			shown += alice.Run("send \"Alert Panel/Centre Button\" OnLeftButtonPressed", "send \"Restore Button\" OnRestorePressed") + Await(alice, "OnAppStoreEntryRestoreResponse: {\"transactionList\":[]}", "screen");
			foreach (string product in new[] { "noads/Label: No Ads - $0.99", "boards/Label: All Boards - $0.99", "slots/Label: More Games - $0.99",
				"themes/Label: Themes - $1.99", "backgrounds/Label: Backgrounds - $0.99" })
			{
				Assert.Contains("Store Table/" + product, LastScreen(shown));
			}
			// The banner is shown and never hidden, so neither the purchase nor the restore
			// removed the adverts.
			Assert.Contains("Advert banner: shown", shown);
			Assert.DoesNotContain("Advert banner: hidden", shown);
		}
	}

	[Fact]
	public void InvitingFriendsWhenTheDialogSendsNothingUnlocksNothing()
	{
		using (Device alice = m_state.friends.Copy().Alice())
		{
			Started(alice);
			string shown = alice.Run("send (invitefriends) OnInviteFriendsButtonPressed") + Await(alice, "Re-enabling Invite button") + alice.Run("screen");
			// The friend who is already in the game is kept out of the invite dialog.
			Assert.Contains("ShowFacebookRequestDialog: excludeList is 'facebook-bob'", shown);
			Assert.Contains("Invite dialog: Come and play! - Play a game with me.; nothing sent", shown);
			Assert.Contains("Re-enabling Invite button", shown);
			// With nothing sent, the row still asks for five more invites.
			Assert.True(ListShows(shown, "(invitefriends)", "Invite 5 more friends to unlock backgrounds."));
		}
	}

	[Fact]
	public void WhenThePlayerComesBackAfterAWhileTheCloudResumesAndRefreshesTheMatches()
	{
		// This test uses the fixture's own folders and its still-paused device, not copies, which
		// is why it must run last.
		Device bob = m_state.awayBob;
		using (Device alice = m_state.away.Alice())
		{
			Await(alice, yourTurn);
			// A short pause and resume must not refresh the match list.
			string back = alice.Run("pause", "wait 0.3", "resume", "wait 0.3");
			Assert.DoesNotContain("ListMatchRequest", back);
			new Side(alice, "Light").Move();
			Await(alice, "Received didMatchMove");
		}
		// Suspended in the background, bob's device receives nothing.
		Assert.DoesNotContain("matchReceiveData", bob.Run("wait 0.5"));
		// Sleeps only what remains of 176 seconds since the fixture paused bob; the earlier tests
		// may already have used some or all of that time.
		TimeSpan left = TimeSpan.FromSeconds(176) - m_state.awayFor.Elapsed;
		if (left > TimeSpan.Zero)
		{
			System.Threading.Thread.Sleep(left);
		}
		// After the long pause, resuming must list the matches again and receive the move alice
		// made in the meantime.
		string resumed = bob.Run("resume") + Await(bob, yourTurn);
		Assert.Contains("Executing CloudClientBehaviour+ListMatchRequest", resumed);
		Assert.Contains("matchReceiveData", resumed);
	}

	[Fact]
	public void SigningInWhileTheCloudCannotBeReachedShowsTheFailureAndItsRetryWorksOnceItCan()
	{
		// A file named cloud sits where the cloud path's parent folder should be, so the device
		// cannot use its cloud folder until the file is deleted.
		string blocker = Path.Combine(Device.NewFolder(), "cloud");
		File.WriteAllText(blocker, string.Empty);
		using (Device carol = new Device(null, Path.Combine(blocker, "folder"), "carol"))
		{
			string shown = LogIn(carol) + Await(carol, "Alert Panel/Left Button/Label: Retry", "screen");
			Assert.Contains("Alert Panel/Content: Could not connect to the server.", shown);

			File.Delete(blocker);
			// Once the file is gone, the alert's Retry button signs in.
			Assert.Contains("didLoginWithFacebook in SampleCloudBuilder: success; pseudo='carol'", carol.Run("send \"Alert Panel/Left Button\" OnLeftButtonPressed") + Await(carol, signedIn));
			Await(carol, "(facebooklogout)/Label: Log out", "screen");
		}
	}
}
