/*
 * Fades and scales an NGUI panel in and out, and tracks its place in that cycle through a
 * PanelState field. Open activates the object, zeroes the panel alpha and starts 0.3 s ease-out
 * tweens to full alpha and unit scale. The alpha tween then calls OnOpenComplete by name. Close
 * runs the reverse tweens back to zoomFrom scale, and OnCloseComplete deactivates the object.
 */
using UnityEngine;

public class AlertPanelBaseBehaviour : MonoBehaviour 
{
	public UIButton okButton;
	public UIButton cancelButton;
	
	public GameController gameController;
	public PanelState state;

	public float zoomFrom = 0.9f;
		
	/// <summary>
	/// Starts at the shrunk scale so that the first Open grows the panel from zoomFrom up to one.
	/// </summary>
	public virtual void Awake ()
	{
		transform.localScale = new Vector3 (zoomFrom, zoomFrom, zoomFrom);
	}
	
	public virtual void OnCancelPressed()
	{
		Close ();
	}
	
	public virtual void Open ()
	{
		// Calls made while the panel is already open or opening are ignored, so the running tweens
		// are not restarted.
		if (state == PanelState.Open || state == PanelState.Opening)
			return;
		
		gameObject.SetActive (true);
		print (gameObject.name + ": Set active");
		GetComponent<UIPanel>().alpha = 0.0f;
		TweenAlpha ta = TweenAlpha.Begin (gameObject, 0.3f, 1.0f);
		ta.method = UITweener.Method.EaseOut;
		ta.eventReceiver = gameObject;
		// The tween invokes this method by name through eventReceiver, so renaming OnOpenComplete
		// stops the state from ever reaching Open.
		ta.callWhenFinished = "OnOpenComplete";
		TweenScale ts = TweenScale.Begin (gameObject, 0.3f, Vector3.one);
		ts.method = UITweener.Method.EaseOut;
		state = PanelState.Opening;
	}
	
	protected virtual void OnOpenComplete ()
	{
		state = PanelState.Open;
	}
	
	public virtual void Close ()
	{
		if (state == PanelState.Closed || state == PanelState.Closing)
			return;
		
		Debug.Log ("Fading panel " + gameObject.name + " *************************");
		TweenAlpha ta = TweenAlpha.Begin (gameObject, 0.3f, 0.0f);
		ta.method = UITweener.Method.EaseOut;
		ta.eventReceiver = gameObject;
		ta.callWhenFinished = "OnCloseComplete";
		TweenScale ts = TweenScale.Begin (gameObject, 0.3f, new Vector3(zoomFrom,zoomFrom,zoomFrom));
		ts.method = UITweener.Method.EaseOut;
		state = PanelState.Closing;
	}

	protected virtual void OnCloseComplete ()
	{
		Debug.Log ("Setting panel " + gameObject.name + " to disabled *************************");
		gameObject.SetActive (false);
		state = PanelState.Closed;
	}
	
	public virtual bool IsOpen ()
	{
		// Opening and Closing both count as open, so a panel in the middle of a fade reports true.
		return state != PanelState.Closed;
	}
}
