/*
 * Shows an alert with a title, body text and one or two buttons, and reports which button was
 * chosen. Awake stores the component in the static instance. Open records a receiver and a method
 * name, fills the labels, picks the button set, lays the parts out with SetPositions and fades the
 * panel in. The left and right handlers set buttonPressed to 0 or 1, send the named message to the
 * receiver and call Close. When the fade finishes, OnCloseComplete deactivates the object.
 */
using UnityEngine;

public class AlertPanelBehaviour : MonoBehaviour {

	public static AlertPanelBehaviour instance;

	public UILabel titleLabel;
	public UILabel contentLabel;
	public UIButton leftButton;
	public UIButton rightButton;
	public UIButton centreButton;
	public UISprite background;
	
	public GameObject eventReceiver;
	public string callOnButtonPress;
	public int buttonPressed;
	
	void Awake ()
	{
		instance = this;
		print ("Setting alert panel behaviour instance");
	}
	
	void Update ()
	{

	}
	
	/// <summary>
	/// With no second text, only the centre button shows, carrying the first text; otherwise the
	/// left and right buttons show the first and second texts.
	/// </summary>
	public void Open (GameObject a_receiver, string a_function, string a_labelText, string a_contentText, string a_button1Text, string a_button2Text = null)
	{
		eventReceiver = a_receiver;
		callOnButtonPress = a_function;
		
		gameObject.SetActive(true);
		// Alpha and scale are reset on every call, so each opening fades in and grows from 0.9
		// even if an earlier close had not finished.
		GetComponent<UIPanel>().alpha = 0.0f;
		transform.localScale = new Vector3 (0.9f, 0.9f, 0.9f);
		
		titleLabel.text = a_labelText;
		contentLabel.text = a_contentText;
		
		if (a_button2Text == null)
		{
			leftButton.gameObject.SetActive(false);
			rightButton.gameObject.SetActive(false);
			centreButton.gameObject.SetActive(true);
			centreButton.transform.Find("Label").GetComponent<UILabel>().text = a_button1Text;
		}
		else
		{
			leftButton.gameObject.SetActive(true);
			rightButton.gameObject.SetActive(true);
			centreButton.gameObject.SetActive(false);
			leftButton.transform.Find("Label").GetComponent<UILabel>().text = a_button1Text;
			rightButton.transform.Find("Label").GetComponent<UILabel>().text = a_button2Text;
		}

		SetPositions ();
		
		TweenAlpha ta = TweenAlpha.Begin (gameObject, 0.3f, 1.0f);
		ta.method = UITweener.Method.EaseOut;
		TweenScale ts = TweenScale.Begin (gameObject, 0.3f, Vector3.one);
		ts.method = UITweener.Method.EaseOut;
		
		buttonPressed = - 1;
	}
	
	public void Close ()
	{
		TweenAlpha ta = TweenAlpha.Begin (gameObject, 0.3f, 0.0f);
		ta.method = UITweener.Method.EaseOut;
		ta.eventReceiver = gameObject;
		ta.callWhenFinished = "OnCloseComplete";
		TweenScale ts = TweenScale.Begin (gameObject, 0.3f, new Vector3(0.9f,0.9f,0.9f));
		ts.method = UITweener.Method.EaseOut;
	}
	
	void OnCloseComplete ()
	{
		gameObject.SetActive (false);
	}
	
	public bool IsOpen ()
	{
		// Stays true through the closing fade, because the object is only deactivated when the
		// alpha tween ends.
		return gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Stacks the title, the content and the button row from top to bottom with a 10-unit gap
	/// around each, then sizes the background to fit. For a title 30 high, content 60 and buttons
	/// 40, the total is 10+30+10+60+10+40+10 = 170. The title sits at 170/2 - 10 = 75, the content
	/// at 75 - 30 - 10 = 35 and the buttons at 35 - 60 - 10 - 20 = -55.
	/// </summary>
	void SetPositions ()
	{
		float space = 10.0f;
		int titleHeight = titleLabel.height;
		NGUIText.current.lineWidth = (int)(contentLabel.width / contentLabel.bitmapFont.pixelSize);		// width of contentLabel label in pixels
		NGUIText.current.lineHeight = 999;
		string wrappedContent;
		contentLabel.bitmapFont.WrapText (contentLabel.text, out wrappedContent);
		Debug.Log ("Content wrapped: " + wrappedContent + "; lineWidth: " + NGUIText.current.lineWidth);
		Vector2 v = contentLabel.bitmapFont.CalculatePrintedSize(wrappedContent);
		int contentHeight = contentLabel.height;
		Debug.Log ("Title: " + titleLabel.text + "; titleHeight:" + titleHeight + " contentHeight:" + contentHeight);
		
		// The centre button's background height stands for all three buttons, which share one row.
		int buttonHeight = centreButton.transform.Find("Background").GetComponent<UISprite>().height;
		
		float totalHeight = space + titleHeight + space + contentHeight + space + buttonHeight + space;
		
		// Adds the sprite's vertical border sizes (y and w) so the background still frames the
		// whole stack.
		float borderAboveBelow = background.border.y + background.border.w;
		float newHeightOfPanel = totalHeight + borderAboveBelow;
		background.height = (int)newHeightOfPanel;
		
		float linePos = totalHeight/2 - space;
		
		titleLabel.transform.localPosition = new Vector3(0.0f, linePos, titleLabel.transform.localPosition.z);
		
		linePos = linePos - titleHeight - space;
		contentLabel.transform.localPosition = new Vector3(contentLabel.transform.localPosition.x, linePos, contentLabel.transform.localPosition.z);
		
		linePos = linePos - contentHeight - space - buttonHeight/2.0f;
		leftButton.transform.localPosition = new Vector3(leftButton.transform.localPosition.x, linePos, leftButton.transform.localPosition.z);
		centreButton.transform.localPosition = new Vector3(centreButton.transform.localPosition.x, linePos, centreButton.transform.localPosition.z);
		rightButton.transform.localPosition = new Vector3(rightButton.transform.localPosition.x, linePos, rightButton.transform.localPosition.z);
	}

	void OnLeftButtonPressed ()
	{
		buttonPressed = 0;
		// Passing this lets the receiver read buttonPressed; DontRequireReceiver avoids an error
		// when the receiver has no such method.
		if (eventReceiver != null && !string.IsNullOrEmpty (callOnButtonPress))
			eventReceiver.SendMessage (callOnButtonPress, this, SendMessageOptions.DontRequireReceiver);
		Close ();
	}
	
	void OnRightButtonPressed ()
	{
		buttonPressed = 1;
		if (eventReceiver != null && !string.IsNullOrEmpty (callOnButtonPress))
			eventReceiver.SendMessage (callOnButtonPress, this, SendMessageOptions.DontRequireReceiver);
		Close ();
	}
}
