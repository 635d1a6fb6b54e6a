/*
 * Fades and scales a game-over panel in and out, and routes its buttons to the GameController.
 * Awake starts the panel invisible at 0.9 scale, so Open's tweens animate it to full alpha and
 * size. Close reverses both tweens, and when the alpha tween finishes, OnCloseComplete deactivates
 * the object. The close and remove buttons also slide the games window back in, and remove deletes
 * the current game first.
 */
using UnityEngine;

public class GameOverPanelBehaviour : MonoBehaviour {
	
	public UIButton viewBoardButton;
	public UIButton returnMatchButton;
	public UIButton removeGameButton;
	public UIButton closeButton;

	public GameController gameController;

	// Use this for initialization
	void Awake() {
		GetComponent<UIPanel>().alpha = 0.0f;
		transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
	}
	
	// Update is called once per frame
	void Update() {
	}

	public void OnViewBoardPressed()
	{
		Close();
	}
	
	public void OnClosePressed()
	{
		Close();
		gameController.gamesWindowBehaviour.SlideIn();
	}
	
	public void OnRemoveGamePressed()
	{
		gameController.DeleteGame(gameController.currentGameIndex, false, false, true);
		Close();
		gameController.gamesWindowBehaviour.SlideIn();
	}
	
	public void OnReturnMatchPressed()
	{
		gameController.PlayReturnMatch();
		Close();
	}

	public void Open()
	{
		gameObject.SetActive(true);
		
		TweenAlpha ta = TweenAlpha.Begin(gameObject, 0.3f, 1.0f);
		ta.method = UITweener.Method.EaseOut;
		TweenScale ts = TweenScale.Begin(gameObject, 0.3f, Vector3.one);
		ts.method = UITweener.Method.EaseOut;
	}

	public void Close()
	{
		TweenAlpha ta = TweenAlpha.Begin(gameObject, 0.3f, 0.0f);
		ta.method = UITweener.Method.EaseOut;
		ta.eventReceiver = gameObject;
		ta.callWhenFinished = "OnCloseComplete";
		TweenScale ts = TweenScale.Begin(gameObject, 0.3f, new Vector3(0.9f, 0.9f, 0.9f));
		ts.method = UITweener.Method.EaseOut;
	}

	void OnCloseComplete()
	{
		gameObject.SetActive(false);
	}

	public bool IsOpen()
	{
		// IsOpen stays true during the 0.3 s fade-out, because deactivation waits for the tween to
		// finish.
		return gameObject.activeInHierarchy;
	}
}
