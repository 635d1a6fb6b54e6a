/*
 * Runs a rating prompt that fades and scales in, stacks its title, content row and three buttons
 * vertically, and fades out after any button is pressed. Open must run before a button handler,
 * since it fetches the GameController those handlers use. The callback at the end of Close's
 * fade-out is what deactivates the object.
 */
using UnityEngine;
using SELROZA;
using System.Collections.Generic;

public class RatePanelBehaviour : MonoBehaviour 
{
	public static RatePanelBehaviour	instance;
	
	public UILabel titleLabel;
	public UILabel contentLabel;
	
	public UIButton rateLaterButton;
	public UIButton rateNowButton;
	public UIButton rateNeverButton;

	public UISprite background;

	public UISprite viking;
	
	private GameController				gameController;
	
	// Use this for initialization
	void Awake ()
	{
		instance = this;
		print("Setting alert panel behaviour instance");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Open()
	{
		gameController = GameObject.Find("GameController").GetComponent<GameController>();
		
		gameObject.SetActive(true);
		
		// Starting transparent at 90% scale lets the two tweens below grow it to full opacity and
		// size over 0.3 seconds.
		GetComponent<UIPanel>().alpha = 0.0f;
		
		transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		
		contentLabel.text = Localization.Localize("RateForm_Content");
		
		SetPositions();
		
		TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 0.3f, 1.0f);
		tweenAlpha.method = UITweener.Method.EaseOut;
		
		TweenScale tweenScale = TweenScale.Begin(gameObject, 0.3f, Vector3.one);
		tweenScale.method = UITweener.Method.EaseOut;
	}
	
	public void Close()
	{
		TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 0.3f, 0.0f);
		tweenAlpha.method = UITweener.Method.EaseOut;
		tweenAlpha.eventReceiver = gameObject;
		// The panel stays active, and IsOpen stays true, until this 0.3 second fade finishes.
		tweenAlpha.callWhenFinished = "OnCloseComplete";
		
		TweenScale tweenScale = TweenScale.Begin(gameObject, 0.3f, new Vector3(0.9f, 0.9f, 0.9f));
		tweenScale.method = UITweener.Method.EaseOut;
	}
	
	private void OnCloseComplete()
	{
		gameObject.SetActive(false);
	}
	
	public bool IsOpen()
	{
		return gameObject.activeInHierarchy;
	}
	
	/// <summary>
	/// Example with padding 10, title 40, content 100, image 120 and button 60: panelHeight =
	/// 10+40+10+120+10+180+10 = 380, so the title goes at y 180, the content row is centred at 70,
	/// and the buttons go at -30, -90 and -150.
	/// </summary>
	private void SetPositions()
	{
		int padding = 10;
		
		// Calculate height of panel
		int titleHeight = titleLabel.height;
		int contentHeight = contentLabel.height;
		int imageHeight = viking.height;
		// The label and the image share one row as tall as the taller of the two, centred on the
		// same line.
		int contentHeightMax = (contentHeight > imageHeight) ? contentHeight : imageHeight;
		int optionHeight = rateNowButton.transform.Find("Background").GetComponent<UISprite>().height;
		
		int panelHeight = padding + titleHeight + padding + contentHeightMax + padding + (optionHeight * 3) + padding;
		
		// The sprite's top and bottom border sizes are added so the whole stack fits inside its
		// border.
		int panelHeightMax = panelHeight + (int)background.border.y + (int)background.border.w;
		
		background.height = panelHeightMax;
		
		float yOffset = ((float)panelHeight / 2.0f) - padding;
		
		titleLabel.transform.localPosition = new Vector3(0.0f, yOffset, titleLabel.transform.localPosition.z);
		
		yOffset = yOffset - titleHeight - padding;
		
		// Integer division drops half a unit when the row height is odd.
		float yContentLabel = yOffset - (contentHeightMax / 2);
		
		contentLabel.transform.localPosition = new Vector3(contentLabel.transform.localPosition.x, yContentLabel, contentLabel.transform.localPosition.z);
		viking.transform.localPosition = new Vector3(viking.transform.localPosition.x, yContentLabel, contentLabel.transform.localPosition.z);


		yOffset = yOffset - contentHeightMax - padding;
		
		yOffset = yOffset - ((float)optionHeight / 2.0f);
		
		rateNowButton.transform.localPosition = new Vector3(rateNowButton.transform.localPosition.x, yOffset, rateNowButton.transform.localPosition.z);
		
		yOffset = yOffset - optionHeight;
		
		rateLaterButton.transform.localPosition = new Vector3(rateLaterButton.transform.localPosition.x, yOffset, rateLaterButton.transform.localPosition.z);
		
		yOffset = yOffset - optionHeight;
		
		rateNeverButton.transform.localPosition = new Vector3(rateNeverButton.transform.localPosition.x, yOffset, rateNeverButton.transform.localPosition.z);
	}
	
	private void OnRateNowButtonPressed()
	{
		Dictionary<string, object> rateData = Exoset.GetBranchAsDictionary("Rate");
		
		string url = rateData["URL"] as string;
		
		// An empty URL only logs. The literal value "EAN" makes the code pass on the "EAN" entry
		// if that entry is non-empty. Any other value is opened as a link. The panel closes in
		// every case.
		if(url.Equals(string.Empty))
		{
			Debug.Log("Rate Now Error");
		}
		else if(url.Equals("EAN"))
		{
			string ean = rateData["EAN"] as string;
			
			if(!ean.Equals(string.Empty))
			{
				ZalvaRa.ShowRateAppNook(ean);
			}
		}
		else
		{
			Debug.Log("Rate Now (URL :" + url + ")");
			
			ZalvaRa.OpenURL(url);
		}
		
		Close();
	}

	private void OnRateNeverButtonPressed()
	{
		gameController.disableRate();
		
		Close();
	}
	
	private void OnRateLaterButtonPressed()
	{
		gameController.resetRate();
		
		Close();
	}
}
