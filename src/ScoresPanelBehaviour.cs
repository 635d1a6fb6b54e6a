/*
 * Shows the two players' scores and HUD icons. The panel starts hidden until Show or
 * SetScoresLabel raises its alpha. IncrementScoresLabel moves each displayed score up by at most
 * one per call, pulsing the label to double size and playing its particle effect, and the expand
 * tween's callback shrinks the label back. The HUD methods forward to the per-player icon at the
 * given index.
 */
using UnityEngine;

public class ScoresPanelBehaviour : MonoBehaviour {
	
	UIPanel			panel;
	
	public UILabel[]	scoresLabels;
	public ParticleSystem[]	scoresEffects;
	/// <summary>
	/// The scores currently drawn, kept apart from the real ones so the display can count up one
	/// step at a time.
	/// </summary>
	int[]				visibleScores = new int[2];
	
	public HudIconBehaviour[]	hudIconList;
	
	// Use this for initialization
	void Awake ()
	{
		panel = GetComponent<UIPanel>();
		panel.alpha = 0.0f;
		
		GetComponent<TweenAlpha>().enabled = false;
	}
	
	void Start()
	{
		if(CameraBehaviour.instance.IsPortrait())
		{
			transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Show()
	{
		panel.alpha = 1.0f;
	}
	
	public void Hide()
	{
		panel.alpha = 0.0f;
	}
	
	public void IncrementScoresLabel(int[] a_scoreList)
	{
		// Example: a shown value of 3 with an actual value of 5 displays 4 now and 5 on the next
		// call. A lower actual value leaves the label unchanged.
		for(int i = 0; i < 2; i++)
		{
			if(a_scoreList[i] > visibleScores[i])
			{
				visibleScores[i]++;
			
				scoresLabels[i].text = visibleScores[i].ToString();
				// The enabled flag marks which labels are mid-pulse, and OnScoreExpandFinished
				// checks it to know which labels to shrink.
				scoresLabels[i].GetComponent<TweenScale>().enabled = true;

				TweenScale tweenScale = TweenScale.Begin(scoresLabels[i].gameObject, 0.2f, new Vector3(2.0f, 2.0f, 1.0f));
				tweenScale.method = UITweener.Method.EaseOut;
				tweenScale.eventReceiver = gameObject;
				tweenScale.callWhenFinished = "OnScoreExpandFinished";
				
				scoresEffects[i].gameObject.SetActive(true);
				scoresEffects[i].Play();
			}
		}
	}
	
	void OnScoreExpandFinished()
	{
		
		for(int i = 0; i < 2; i++)
		{
			if(scoresLabels[i].GetComponent<TweenScale>().enabled)
			{	
				TweenScale tweenScale = TweenScale.Begin(scoresLabels[i].gameObject, 0.2f, new Vector3(1.0f, 1.0f, 1.0f));
				tweenScale.method = UITweener.Method.EaseIn;
			}
		}
	}
	
	public void OnScoreContractFinished()
	{
		for(int i = 0; i < 2; i++)
		{
			// Clears the mid-pulse marks and hides both effects.
			scoresLabels[i].GetComponent<TweenScale>().enabled = false;
			scoresEffects[i].gameObject.SetActive(false);
		}
	}
	
	public void SetScoresLabel(int[] a_scoreList)
	{
		Show();
		
		// Sets the shown values directly with no animation, so later increments start from these
		// values.
		visibleScores[0] = a_scoreList[0];
		scoresLabels[0].text = visibleScores[0].ToString();
		
		visibleScores[1] = a_scoreList[1];
		scoresLabels[1].text = visibleScores[1].ToString();
	}
	
	public void SetGameOverState(int a_player1Result, int a_player2Result)
	{
		hudIconList[0].SetGameOverState(a_player1Result);
		hudIconList[1].SetGameOverState(a_player2Result);
		
	}
	
	public void SetInGameState(int a_currentPlayer)
	{
		hudIconList[0].SetInGameState(a_currentPlayer == 0);
		hudIconList[1].SetInGameState(a_currentPlayer == 1);
	}
	
	public void SetHudIcon(int a_player, Mijnlieff.Model.Identity a_identity)
	{
		hudIconList[a_player].SetIcon(a_identity);
	}
	
	public void ShowHudIconClock(int a_player)
	{
		hudIconList[a_player].ShowClock();
	}
	
	public void HideHudIconClock(int a_player)
	{
		hudIconList[a_player].HideClock();
	}
	
	public void SetHudIconClockProgress(int a_player, float a_progress)
	{
		hudIconList[a_player].SetClockProgress(a_progress);
	}	
}
