/*
 * Creates, fades and removes the action buttons under the board, tracking their lifecycle in
 * buttonsState. The state goes Dead, then FadingIn while showing, then Visible when the first
 * button's fade ends, then FadingOut while hiding, and Dead again once the buttons are destroyed.
 * Only the first button's tween reports back, so the state follows that button. Button clicks go
 * to the GameController, and the rematch panel reads currentButtons to place itself.
 */
using UnityEngine;
using Mijnlieff.Model;

public class StatusPanelBehaviour : MonoBehaviour {
	
	public enum ButtonsState {
		FadingIn,
		Visible,
		FadingOut,
		Dead
	}
	
	public ButtonsState	buttonsState = ButtonsState.Dead;

	public GameController gameController;

	public Transform	leftAnchor;
	public Transform	centreAnchor;
	public Transform	rightAnchor;

	public Transform	buttonsParent;
	
	public GameObject[] currentButtons;
	
	// Prefabs
	public GameObject rematchButtonPrefab;
	public GameObject rematchAcceptButtonPrefab;
	public GameObject removeButtonPrefab;
	public GameObject challengeButtonPrefab;
	public GameObject pokeButtonPrefab;

	public void ShowButtons(GameObject[] prefabs)
	{
		// Destroy takes effect at the end of the frame, so the old buttons still exist briefly
		// alongside the new ones.
		foreach(Transform child in buttonsParent)
		{
			Destroy(child.gameObject);
		}
		
		currentButtons = new GameObject[prefabs.Length];
		
		for(int i = 0; i < prefabs.Length; i++)
		{
			GameObject button = NGUITools.AddChild(buttonsParent.gameObject, prefabs[i]);
			button.name = prefabs[i].name;
			
			// A single button goes to the centre anchor. Otherwise index 0 goes left and every
			// later index goes right.
			if(prefabs.Length == 1)
			{
				button.transform.localPosition = centreAnchor.localPosition;
			}
			else
			{
				button.transform.localPosition = (i == 0)? leftAnchor.localPosition : rightAnchor.localPosition;
			}
			
			UISprite buttonSprite = button.transform.Find("Background").GetComponent<UISprite>();
			
			buttonSprite.alpha = 0.0f;
			TweenAlpha tweener = TweenAlpha.Begin(buttonSprite.gameObject, 0.3f, 1.0f);
			
			if(i == 0)
			{
				tweener.eventReceiver = gameObject;
				tweener.callWhenFinished = "FinishedShowingButtons";
			}
			
			UILabel buttonLabel = button.transform.Find("Label").GetComponent<UILabel>();
			
			buttonLabel.alpha = 0.0f;
			TweenAlpha.Begin(buttonLabel.gameObject, 0.3f, 1.0f);
		
			UIButtonMessage buttonMessage = button.GetComponent<UIButtonMessage>();
			buttonMessage.target = gameController.gameObject;
			
			
			// Matched by prefab name. "#N" in the localized text becomes the name of the viking at
			// the local player's rank.
			if(prefabs[i].name == "Challenge Viking Button")
			{
				VikingModel opponent = VikingModel.GetVikingByRank(gameController.localPlayer.rank);
				
				string challengeText = Localization.Localize("GameOverButton_ChallengeViking");
				challengeText = challengeText.Replace("#N", opponent.identity.name);
				
				buttonLabel.text = challengeText;
			}

			currentButtons[i] = button;
		}
		
		buttonsState = ButtonsState.FadingIn;
	}
	
	void FinishedShowingButtons()
	{
		buttonsState = ButtonsState.Visible;
	}
	
	public void HideButtons(bool a_scaled = false)
	{
		// The scaled variant also grows each button to 1.5x and takes 0.3 seconds instead of 0.1.
		float duration = (a_scaled)? 0.3f : 0.1f;
		
		for(int i = 0; i < buttonsParent.childCount; i++)
		{
			Transform button = buttonsParent.GetChild(i);
			
			if(a_scaled)
			{
				TweenScale.Begin(button.gameObject, duration, new Vector3(1.5f, 1.5f, 1.5f));
			}
			UISprite buttonSprite = button.Find("Background").GetComponent<UISprite>();
			TweenAlpha alphaTween = TweenAlpha.Begin(buttonSprite.gameObject, duration, 0.0f);

			
			if(i == 0)
			{
				alphaTween.eventReceiver = gameObject;
				alphaTween.callWhenFinished = "FinishedHidingButtons";
			}
			
			UILabel buttonLabel = button.Find("Label").GetComponent<UILabel>();
			TweenAlpha.Begin(buttonLabel.gameObject, duration, 0.0f);
		}

		// If there are buttons to hide
		buttonsState = (buttonsParent.childCount > 0)? ButtonsState.FadingOut : ButtonsState.Dead;
		
		// Hiding the buttons also closes any rematch panel, which is positioned relative to them.
		if(gameController.rematchPanel != null)
		{
			gameController.rematchPanel.Close();
		}
	}
	
	void FinishedHidingButtons()
	{
		foreach(Transform child in buttonsParent)
		{
			Destroy(child.gameObject, 0.05f);
		}
		
		buttonsState = ButtonsState.Dead;
	}
	
	public bool AreButtonsVisible()
	{
		// Buttons that are still fading in already count as visible.
		return buttonsState == ButtonsState.FadingIn || buttonsState == ButtonsState.Visible;
	}
}
