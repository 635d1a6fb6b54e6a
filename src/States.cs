/*
 * Enums for panel transitions and the stages of a turn, plus a helper that picks out transitional
 * panel states.
 */
using UnityEngine;

public enum PanelState
{
	Closed,
	Opening,
	Open,
	Closing,
}

public static class PanelStateExtensions
{
	/// <summary>
	/// True only for Opening and Closing, while Closed and Open are states at rest.
	/// </summary>
	public static bool IsMoving(this PanelState a_state)
	{
		return a_state == PanelState.Opening || a_state == PanelState.Closing;
	}
}

public enum PlayState
{
	None,
    SlidingIn,
    WaitingToPlay,
    StartMove,
    ChoosingTile,
    ChoosingPosition,
    DroppingTile,
    ShowingLineEffects,
    ShowingBlocked,
    TurnEnded,
    WaitingForRemotePlayer,
    WaitingForAIPlayerToStart,
    RunningAI,
    ShowingChatBubble,
    AnimatingHighlights,
    WaitingForTutorial,
    EndOfMove,
    GameOver,
    GameOverShown
}
