using System;
using System.Collections.Generic;
using UnityEngine;

using Mijnlieff.Model;

/// <summary>
/// Shows each tutorial message at most once across sessions and saves which ones have appeared.
/// </summary>
public class TutorialHelper {
	public GameController gameController;
	public NotificationPanelBehaviour notificationPanel;
	public enum Message {
		Welcome,
		InstructPickup,
		ExplainBlocked,
		ExplainBlockedByOpponent,
		ExplainEnd,
		Win,
		Draw,
		Lose,
		ExplainRestrict, // you looked where opponent can't go
		RemindRestrict, // you selected a tile on your own but there's no where you can go
	}
	// serialisation:
	bool firstRun = true;
	/// <summary>
	/// Indexed by (int)Message, so the array size follows the enum length.
	/// </summary>
	bool[] hasBeenShown = new bool[Enum.GetNames(typeof(Message)).Length];
	float secondsIntoGame = 0f;
	bool hasPickedUpLightTile = false;
	// data that is not saved:
	bool changesHaveBeenSaved = false;
	Message lastMessage;
	

	
	// construct:
	public TutorialHelper(GameController a_gameController, NotificationPanelBehaviour a_notificationPanel) {
		gameController = a_gameController;
		notificationPanel = a_notificationPanel;
		notificationPanel.eventReceiver = gameController.gameObject;
		// Ranked players don't count as first run, so they skip the game-over result messages.
		if (gameController.localPlayer.rank>0) {
			firstRun = false;
		}
		// Replace tutorial label & arrow:
		var tutLabel = (GameObject)UnityEngine.Object.Instantiate(CameraBehaviour.instance.IsPortrait()	? gameController.tutorialLabelPortraitPrefab : gameController.tutorialLabelLandscapePrefab, gameController.tray.transform.position, Quaternion.identity);
		tutLabel.transform.parent = gameController.tray.transform;
		
	}

	// manage state transitions:
	public void OnNewState(PlayState a_state, PlayState a_oldState) {
		bool localPlayerIsCurrent = (gameController.gameModel.CurrentPlayer.type == PlayerType.Local);
		if (a_state==PlayState.ChoosingTile) {
		} else if (a_state==PlayState.ChoosingPosition || (a_state==PlayState.DroppingTile && !localPlayerIsCurrent)) {
			// player has chosen a tile:
			hasPickedUpLightTile = true;
			// don't explain stacking if they've already figured it out:
			if (localPlayerIsCurrent) {
				// Picking up a tile answers these prompts, so any still showing are dismissed.
				if (lastMessage==Message.InstructPickup || lastMessage==Message.ExplainRestrict || lastMessage==Message.RemindRestrict || lastMessage==Message.ExplainBlockedByOpponent || lastMessage==Message.ExplainBlocked) {
					notificationPanel.DismissAllNotifications();
				}
			}
			gameController.SetValidMoves();
		} else if (a_state==PlayState.DroppingTile) {
			// Board released with no valid cell under it: the tile is going back to its stack.
			if (gameController.tray.currentHoverTarget == GridCoordinate.Invalid && gameController.tray.hoverState == TrayBehaviour.HoverState.OverBoard) {
				// player tried to move the tile off the edge of the board (but they're not still dragging, so I guess they didn't see the Achtung tag)
				ShowMessage(Message.RemindRestrict, false, 998f);
			}
		} else if (a_state==PlayState.ShowingLineEffects && (localPlayerIsCurrent || gameController.gameModel.scoreList[0]==0)) {
		} else if (a_state==PlayState.ShowingBlocked) {
			ShowMessage((localPlayerIsCurrent) ? Message.ExplainBlockedByOpponent : Message.ExplainBlocked, false, 998f);
		} else if (a_state==PlayState.EndOfMove) {
			if (!localPlayerIsCurrent) {
				ShowMessage(Message.ExplainRestrict, false, 998f);
			}
			if (gameController.gameModel.grid.stackArray[gameController.gameModel.currentPlayer].Count==0) {
				ShowMessage(Message.ExplainEnd, false, 998f);
			}
			gameController.SetValidMoves(); // don't show these highlights while #2 is showing his move
		} else if (a_state==PlayState.GameOver) {
			if (firstRun) {
				var gameStatus = gameController.gameModel.GetGameOverState();
				// Notify the player of the result:
				if (gameStatus==GameState.YouWon) {
					ShowMessage(Message.Win, false, 998f);
				} else if (gameStatus==GameState.OpponentWon) {
					ShowMessage(Message.Lose, false, 998f);
				} else {
					ShowMessage(Message.Draw, false, 998f);
				}
				VikingModel newViking = VikingModel.GetVikingByRank(1);
				Debug.Log("Next viking: "+newViking);
				var vikingChallenge = Localization.Localize("VikingChallenge_"+newViking.identity.iconName, null);
				notificationPanel.DisplayVikingNotification(newViking.identity.iconName, vikingChallenge, 999f);
				gameController.HideSkipButton();
			}
		}
	}

	// manage game-time passing (especially idling):
	public void UpdateState(PlayState a_state, float a_timeIntoState) {
		secondsIntoGame += Time.deltaTime;
		// Called every frame; ShowMessage does nothing after the first time, so these show once
		// each.
		ShowMessage(Message.Welcome, true, 998f);
		ShowMessage(Message.InstructPickup, false, 998f);
		if (a_state==PlayState.WaitingToPlay || a_state==PlayState.WaitingForTutorial) {
			// Allow tutorial continue to its final transition:
			if ((notificationPanel.notificationQueue.Count==0 || !notificationPanel.notificationQueue[0].activateScreenHider)) {
				gameController.playState = (a_state==PlayState.WaitingToPlay) ? PlayState.StartMove : PlayState.EndOfMove;
			}
		}
		if (a_state==PlayState.GameOver && notificationPanel.notificationQueue.Count==0) {
		} else {
			// save the changes (even if crash happen later in game):
			if (!changesHaveBeenSaved) {
				DataStorage.SaveTutorialHelper();
				changesHaveBeenSaved = true;
			}
		}
	}
	
	// TutorialHelper can forbid (or at least delay) the game-test-next-state:
	public bool IsNewStateAllowed(PlayState a_state) {
		// Only holds back StartMove on the opponent's turn, and only while a notification has been
		// up for less than 5 seconds.
		return (a_state!=PlayState.StartMove || gameController.gameModel.CurrentPlayer.type==PlayerType.Local || notificationPanel.state==NotificationPanelBehaviour.State.Hidden || notificationPanel.notificationAge>=5f);
		// logic: if Opp then show msg (if it is first time) for 5s (to give player time to see mylitiff fx). if
		// player moves before that time, the opponent moves quickly, but if the player is beaten by the narrator
		// then the opponent waits for at least the time.
	}

	


	
	// Buttons:
	public void OnSkipButtonPressed() {
		gameController.alertPanel.Open(gameController.gameObject, "OnNotificationButtonPressed", Localization.Localize("Tutorial_Skip_Title", null), Localization.Localize("Tutorial_Skip_Text", null), Localization.Localize("Tutorial_Skip_Yes", null), Localization.Localize("Tutorial_Skip_No", null));
	}
	public void OnNotificationButtonPressed() {
		var buttonIndex = gameController.alertPanel.buttonPressed;
		// Button 0 is the "Tutorial_Skip_Yes" choice, the first button passed to Open.
		if (buttonIndex == 0) {
			gameController.DismissTutorial();
			SELROZA.Flurry.logEvent("SkipTutorial", false);
		}
	}
	public void OnPress(bool a_isDown) {
		SELROZA.ZalvaRa.Log("TutorialHelper.OnPress("+a_isDown+")");
		if (a_isDown) {
			notificationPanel.DismissNotification();
		}
	}
	


	// (private) helper functions to display messages:
	void ShowMessage(Message a_message, bool a_activateScreenHider = false, float a_seconds = 998f) {
		if (!hasBeenShown[(int)a_message]) {
			// Localisation key is "Tutorial_" followed by the enum name, e.g. "Tutorial_Welcome".
			String messageText = Localization.Localize("Tutorial_"+a_message, null);
			notificationPanel.DisplayTutorialNotification(messageText, a_activateScreenHider, a_seconds);
			hasBeenShown[(int)a_message] = true;
			changesHaveBeenSaved = false;
			lastMessage = a_message;
		}
	}
	void MarkMessageUsed(Message a_message) {
		if (!hasBeenShown[(int)a_message]) {
			hasBeenShown[(int)a_message] = true;
			changesHaveBeenSaved = false;
		}
	}
	bool MessageHasBeenShown(Message a_message) {
		return hasBeenShown[(int)a_message];
	}
	
	
	
	// save and resume:
	public object Serialize() {
		var rootNode = new Dictionary<string,object>();
		// Messages
		List<object> hasBeenShownList = new List<object>();
		string[] names = Enum.GetNames(typeof(Message));
		for (var i=0; i<names.Length; i++) {
			// Saved by name, not index, so reordering the enum keeps saved data valid.
			if (hasBeenShown[i]) {
				hasBeenShownList.Add(names[i]);
			}
		}
		rootNode["hasBeenShown"] = hasBeenShownList;
		// Other state variables:
		if (secondsIntoGame>0f) rootNode["secondsIntoGame"] = secondsIntoGame;
		rootNode["hasPickedUpLightTile"] = hasPickedUpLightTile;
		return rootNode;
	}
	
	public bool Deserialize(object a_obj) {
		Dictionary<string, object> node = (Dictionary<string, object>) a_obj;
		// Messages:
		List<object> hasBeenShownList = (List<object>) node["hasBeenShown"];
		string[] names = Enum.GetNames(typeof(Message));
		for (var li=0; li<hasBeenShownList.Count; li++) {
			String name = (String)hasBeenShownList[li];
			int ni = Array.IndexOf(names, name);
			// Names no longer in the enum are ignored.
			if (ni >= 0) {
				hasBeenShown[ni] = true;
			}
		}
		// Other state variables:
		if (node.ContainsKey("secondsIntoGame")) secondsIntoGame = (float)(double)node["secondsIntoGame"];
		// Required key: a missing entry throws KeyNotFoundException.
		hasPickedUpLightTile = (bool)node["hasPickedUpLightTile"];
		return true;
	}
}
