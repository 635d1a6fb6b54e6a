using System.Collections;
using UnityEngine;

/// <summary>
/// The emoticon a player sent, shown beside their HUD icon. It closes by itself and is destroyed
/// once closed.
/// </summary>
public class ChatBubbleBehaviour : AlertPanelBaseBehaviour
{
	public UISprite emoticonSprite;
	public UILabel emoticonLabel;
	public float displaySeconds = 2.5f;
	
	public int playerIndex;
	
	public void Open(int a_playerIndex, string a_emoticon)
	{
		playerIndex = a_playerIndex;
		
		// Named as in the chooser: the sprite has the emoticon's name, the text is "Emote_" + name.
		emoticonSprite.spriteName = a_emoticon;
		emoticonLabel.text = Localization.Localize("Emote_" + a_emoticon);
		
		base.Open();
	}
	
	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();
		StartCoroutine(CloseAfterDisplay());
	}
	
	IEnumerator CloseAfterDisplay()
	{
		yield return new WaitForSeconds(displaySeconds);
		Close();
	}
	
	protected override void OnCloseComplete()
	{
		Destroy(gameObject, 0.1f);
	}
}
