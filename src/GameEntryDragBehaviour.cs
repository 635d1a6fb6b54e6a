using System.Collections;
using System.Collections.Generic;

using UnityEngine;
	
public class GameEntryDragBehaviour : MonoBehaviour {
	
	public GameEntryBehaviour gameEntry;
	
	void Awake() {
		// Must sit on a direct child of the game entry.
		gameEntry = transform.parent.gameObject.GetComponent<GameEntryBehaviour>();
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnPress(bool pressed) {
		Debug.Log("OnPress");

		// Propagate event to DraggablePanel
		if (gameEntry.draggablePanel != null) {
			gameEntry.draggablePanel.Press(pressed);
		}

		// Check if we have a delete button
		if (gameEntry.removeButton == null) {
			Debug.Log("No remove button");
			return;
		}
		
		if (pressed) {
			// Disable remove button
			gameEntry.removeButton.collider.enabled = false;
			
			Debug.Log("Touch: " + UICamera.lastTouchPosition);
			
		} else {

			print("Released");

			// Check if we should enable remove button: are we in remove position?
			if (gameEntry.transform.localPosition.x >= GameEntryBehaviour.removeX) {
				gameEntry.removeButton.collider.enabled = true;
			}

			// Re-enable scroll view and button
			NGUITools.FindInParents<UIScrollView>(gameObject).enabled = true;

			// Wait briefly before enabling a button that the slide disabled, so that the slide animation in Update can complete
			if (!gameEntry.GetComponent<UIButtonMessage>().enabled) {
				StartCoroutine(WaitThenEnable());
			}
		}
	}

	IEnumerator WaitThenEnable() {
		yield return new WaitForSeconds(0.05f);
		gameEntry.GetComponent<UIButtonMessage>().enabled = true;
	}
	
	void OnDrag(Vector2 delta)
	{
		if (gameEntry.removeButton == null || !gameEntry.slideEnabled) {
			Debug.Log("Slide disabled");

			// Propagate event to DraggablePanel
			if (gameEntry.draggablePanel != null) {
				gameEntry.draggablePanel.Drag();
			}

			return;
		}

		Debug.Log ("OnDrag");

		// totalDelta is measured since the press, not per frame. Dividing by Scale converts screen
		// pixels to local units.
		float x = UICamera.currentTouch.totalDelta.x;

		x /= CameraBehaviour.instance.Scale;

		gameEntry.SetX(x);
		
		// Past 20 the drag is treated as a slide and scrolling stops. Scrolling is re-enabled on
		// release.
		if (gameEntry.transform.localPosition.x > 20) {
			// Disable scroll view and control input to this button
			NGUITools.FindInParents<UIScrollView>(gameObject).enabled = false;
			gameEntry.GetComponent<UIButtonMessage>().enabled = false;
			
			// Tell game window to close others
			GameController gameController = GameObject.Find("GameController").GetComponent<GameController>();
			gameController.gamesWindowBehaviour.CloseOtherGameEntries(gameEntry);
			
		// Test for vertical movement
		} else if (Mathf.Abs(UICamera.currentTouch.totalDelta.y) > 20 && gameEntry.slideEnabled) {
			// User wants to scroll
			if (gameEntry.draggablePanel != null) {
				gameEntry.draggablePanel.Drag();
			}
		}
	}
	
	void OnClick() {
		// Clicks are forwarded to the entry, which owns the UIButtonMessage.
		UICamera.Notify(gameEntry.gameObject, "OnClick", null);
	}
}
