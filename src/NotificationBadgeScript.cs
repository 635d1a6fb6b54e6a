/*
 * Shows a counter on a badge whose child Label and Sprite are found in Awake, and hides the badge
 * when the count is not positive. Each change to the counter redraws the text and fades both
 * children in or out over 0.1 s.
 */
using UnityEngine;

public class NotificationBadgeScript : MonoBehaviour 
{
	int counter;
	int counterMax = 100;
	
	UILabel label;
	UISprite sprite;
	
	void Awake ()
	{
		label = gameObject.transform.Find("Label").GetComponent<UILabel>();
		sprite = gameObject.transform.Find("Sprite").GetComponent<UISprite>();
	}
	
	void Start ()
	{
		counter = 0;
		UpdateBadgeDisplay ();
	}
	
	void Update ()
	{
		
	}
	
	public int GetCounter ()
	{
		return counter;
	}
	
	public void SetCounter (int a_value)
	{
		// Only a changed value redraws, whereas IncCounter and DecCounter always redraw.
		if (counter != a_value)
		{
			counter = a_value;
			UpdateBadgeDisplay ();
		}
	}
	
	public void IncCounter (int a_value)
	{
		counter += a_value;
		UpdateBadgeDisplay ();
	}
	
	public void DecCounter (int a_value)
	{
		counter -= a_value;
		UpdateBadgeDisplay ();
	}
	
	public void ResetCounter ()
	{
		SetCounter (0);
	}
	
	void UpdateBadgeDisplay ()
	{
		// [000000] is NGUI colour markup that draws the count in black.
		string black = "[000000]";
		
		// Counts of 100 or more show as 99+.
		if (counter < counterMax)
			label.text = black + counter;
		else
			label.text = black + "99+";
		
		// Zero and negative counts both hide the badge.
		float alpha = (counter > 0) ? 1.0f : 0.0f;

		FadeObjectAlpha(sprite.gameObject, alpha);
		FadeObjectAlpha(label.gameObject, alpha);
	}
	
	public void ShowBadge ()
	{
		if (sprite != null && counter > 0)
		{
			FadeObjectAlpha(sprite.gameObject, 1.0f);
			FadeObjectAlpha(label.gameObject, 1.0f);
		}
	}
	
	public void HideBadge ()
	{
		if (sprite != null)
		{
			FadeObjectAlpha(sprite.gameObject, 0.0f);
			FadeObjectAlpha(label.gameObject, 0.0f);
		}
	}
	
	void FadeObjectAlpha (GameObject a_object, float a_alpha)
	{
		TweenAlpha ta = TweenAlpha.Begin (a_object, 0.1f, a_alpha);
		ta.method = UITweener.Method.EaseOut;
		ta.eventReceiver = null;
		ta.callWhenFinished = null;
		ta.delay = 0.0f;
	}
}
