/*
 * Drives a player's HUD icon: Awake finds the Clock, Profile and Arrow children, disables their
 * tweens, hides the clock and makes the arrow transparent. The state setters then re-enable both
 * tweens and animate the icon's scale and the arrow's alpha, while SetIcon hides the clock and
 * passes the identity to the profile texture.
 */
using UnityEngine;

public class HudIconBehaviour : MonoBehaviour
{
	private Transform clockParent;
	public UISprite clockForeground;
	private ProfileTextureBehaviour profile;
	private UISprite arrow;

	private void Awake()
	{
		clockParent = transform.Find("Clock");
		profile = transform.Find("Profile").GetComponent<ProfileTextureBehaviour>();
		arrow = transform.Find("Arrow").GetComponent<UISprite>();
		
		// disable these until later to avoid it being _at_ full scale when it starts
		GetComponent<TweenScale>().enabled = false;
		arrow.GetComponent<TweenAlpha>().enabled = false;
		
		HideClock();
		arrow.alpha = 0f;
	}

	private void Start()
	{

	}

	private void Update()
	{
		
	}

	public void Show()
	{
	}

	public void Hide()
	{
	}

	public void SetNormalState()
	{
		
	}
	
	public void SetInGameState( bool a_currentPlayer )
	{
		// The current player grows to 1.1 and shows its arrow; the other shrinks to 0.9 and hides
		// it.
		float scale = a_currentPlayer == true ? 1.1f : 0.9f;
		float alpha = a_currentPlayer == true ? 1f : 0f;
		
		// Awake disabled these tweens, so they must be switched back on before Begin.
		GetComponent<TweenScale>().enabled = true;
		arrow.GetComponent<TweenAlpha>().enabled = true;
		
		TweenScale.Begin( gameObject, 0.5f, Vector3.one * scale );
		TweenAlpha.Begin( arrow.gameObject, 0.3f, alpha );
	}
				
	public void SetGameOverState( int a_winState )
	{
		// Scale grows 0.1 per win-state unit: 1 gives 1.1, 0 gives 1, -1 gives 0.9.
		float scale = 1f + 0.1f * a_winState;
		float alpha = 0f;
		
		GetComponent<TweenScale>().enabled = true;
		arrow.GetComponent<TweenAlpha>().enabled = true;
		
		TweenScale.Begin( gameObject, 0.5f, Vector3.one * scale );
		TweenAlpha.Begin( arrow.gameObject, 0.3f, alpha );
	}

	public void SetIcon( Mijnlieff.Model.Identity a_identity )
	{
		Debug.Log ( "SetIcon for " + a_identity );
	
		HideClock ();
		
		profile.Load( a_identity, this );
	}

	public void ShowClock()
	{
		clockParent.gameObject.SetActive( true );
		SetClockProgress( 0f );
	}

	public void HideClock()
	{
		clockParent.gameObject.SetActive( false );
	}

	public void SetClockProgress( float a_progress )
	{
		// The fill is inverted, so progress 0.25 leaves 0.75 of the clock face showing.
		clockForeground.fillAmount = 1f - a_progress;
	}
}
