using UnityEngine;

/// <summary>
/// Offered from the games list while the player is signed out: signing in finds the friends to
/// challenge. Cancel is the base panel's OnCancelPressed.
/// </summary>
public class FindFriendsPanelBehaviour : AlertPanelBaseBehaviour {

	public override void Awake()
	{
		gameController = GameObject.Find("GameController").GetComponent<GameController>();

		base.Awake();
	}

	void OnLogInPressed()
	{
		// Asked for by the player, so the sign-in blocks the screen and a failure is shown.
		gameController.cloudClient.LogIn(true, false, true);

		Close();
	}
}
