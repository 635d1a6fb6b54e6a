/*
 * Displays a status line that fades in over 0.3 seconds. A temporary message then waits one second
 * and fades out over one second, after which its text is cleared. isInTransition is true from Set
 * or Clear until the text has settled or been cleared.
 */
using UnityEngine;

public class StatusLabelBehaviour : MonoBehaviour {
	
	public bool temporary;
	
	private UILabel labelComponent;
	
	private TweenAlpha alphaTweenComponent;
	
	public UIFont phoneStatusFont;
	
	public bool isInTransition;
	
	// Use this for initialization
	void Awake ()
	{
		labelComponent = GetComponent<UILabel>();
		
		alphaTweenComponent = GetComponent<TweenAlpha>();
		alphaTweenComponent.enabled = false;
	}
	
	void Start()
	{
		labelComponent.alpha = 0.0f;
		
		// If the camea is in portrait
		if(CameraBehaviour.instance.IsPortrait())
		{
			labelComponent.bitmapFont = phoneStatusFont;
			labelComponent.MakePixelPerfect();
		}
		
		// Spans the NGUI screen width less 100; for example, a width of 1024 gives 924.
		labelComponent.width = (int)(CameraBehaviour.instance.GetNGUIScreenSize().x - 100.0f);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Clear()
	{
		// When the label is inactive nothing happens: the text stays and isInTransition is
		// unchanged.
		if(gameObject.activeInHierarchy)
		{
			alphaTweenComponent.enabled = true;
			TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 0.3f, 0.0f);
			tweenAlpha.delay = 0.0f;
			tweenAlpha.eventReceiver = gameObject;
			tweenAlpha.callWhenFinished = "OnFadeFinished";
			
			isInTransition = true;
		}
	}
	
	public void Set(string a_text, bool a_isTemporary = false)
	{
		Debug.Log("Setting status to '" + a_text + "'");
		
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		panel.gameObject.SetActive(true);

		labelComponent.text = a_text;
		temporary = a_isTemporary;


		alphaTweenComponent.enabled = true;
		
		// Resets the alpha first so every fade-in starts from transparent, even over a message
		// that is already visible.
		alphaTweenComponent.alpha = 0.0f;

		TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 0.3f, 1.0f);
		tweenAlpha.delay = 0.0f;
		tweenAlpha.eventReceiver = gameObject;
		tweenAlpha.callWhenFinished = "FadeInFinished";
		
		isInTransition = true;
	}
	
	public void FadeInFinished(TweenAlpha a_tweener)
	{
		if(temporary)
		{
			TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 1.0f, 0.0f);
			tweenAlpha.delay = 1.0f;
			tweenAlpha.eventReceiver = gameObject;
			tweenAlpha.callWhenFinished = "OnFadeFinished";
		}
		else
		{
			isInTransition = false;
		}
	}
	
	void OnFadeFinished()
	{
		labelComponent.text = string.Empty;
		
		isInTransition = false;
	}
}
