/*
 * Shows a speech-bubble panel listing the emoticons a player may send, sized to fit its widest
 * label, and sends the chosen one through the cloud client. Open stores the player index, shrinks
 * the panel, builds the entries with PopulateList and then runs the base opening. PopulateList
 * also sets currentUnlockLevel from the achievement manager, and OnEntryPressed later reads it to
 * choose between sending and showing an alert. Pressing an available entry scales it up and closes
 * the panel when that tween ends, after which OnCloseComplete destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;
using Mijnlieff.Model;

public class ChatChooserBehaviour : AlertPanelBaseBehaviour
{
	public GameObject chatEntryPrefab;
	public Transform entriesParent;
	public UISprite background;
	
	public int playerIndex;
	int currentUnlockLevel;

	// Use this for initialization
	public override void Awake()
	{
		gameController = GameObject.Find("GameController").GetComponent<GameController>();

		base.Awake();
	}

	void Start()
	{		
	}
	
	// Update is called once per frame
	void Update()
	{
	}

	public void Open(int a_playerIndex, bool a_restrictedList)
	{
		playerIndex = a_playerIndex;

		transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
		
		PopulateList(a_restrictedList);
		
		base.Open();
	}

	protected override void OnCloseComplete()
	{
		// The 0.1 s delay comes after the close animation has already finished, so each opened
		// chooser is removed rather than reused.
		Destroy(gameObject, 0.1f);
	}

	void PopulateList(bool a_restrictedList)
	{
		// Find current unlock level
		currentUnlockLevel = 0;
		// Index 0 is skipped, so the level stays 0 when no achievement is unlocked. Otherwise it
		// ends as the highest unlocked index, even if a lower one is still locked: with three
		// entries where only index 2 is unlocked, the level is 2.
		for(int i = 1 ; i < gameController.chatModel.unlockAchievementList.Count ; i++) {
			if(gameController.achievementManager.hasUnlockedAchievement(gameController.chatModel.unlockAchievementList[i])) {
				currentUnlockLevel = i;
			}
		}
		
		// Get emoticon list
		List<ChatModel.EmoticonDefinition> emoticonDefinitionList = gameController.chatModel.GetEmoticonDefinitionList(currentUnlockLevel, true);
		
		// A restricted list keeps only its first definition.
		if(a_restrictedList && emoticonDefinitionList.Count > 1) {
			emoticonDefinitionList.RemoveRange(1, emoticonDefinitionList.Count-1);
		}
		
		int emoticonCount = emoticonDefinitionList.Count;
		
		Vector3 pos;
		
		// Create entries
		int entryHeight = chatEntryPrefab.GetComponent<UIWidget>().height;
		int entryWidth = chatEntryPrefab.GetComponent<UIWidget>().width;
		int entryTotalHeight = emoticonCount * entryHeight;
		// Total height is the stacked entries plus twice border.w, scaled by the atlas pixel size.
		// For example, 3 entries of 40 with border.w 10 and pixelSize 1 give 120 + 20 = 140.
		int totalHeight = entryTotalHeight + (int)(background.border.w*2f*background.atlas.pixelSize);
		
		int maxLabelWidth = 0;
		
		Debug.Log("entryHeight: " + entryHeight + "; background.border: " + background.border + "; totalHeight: " + totalHeight);
		
		// Entries are placed from the top down, so the last one lands at y 0. With 3 entries of
		// height 40 the y values are 80, 40 and 0.
		int yPos = entryHeight * (emoticonCount-1);
		int labelX = 0;
		foreach(ChatModel.EmoticonDefinition ed in emoticonDefinitionList) {
			
			GameObject entry = NGUITools.AddChild(entriesParent.gameObject, chatEntryPrefab);
			entry.transform.localPosition = new Vector3(0, yPos, 0);
			entry.name = ed.name;
			
			// Setup sprite
			UISprite sprite = entry.transform.Find("Sprite").GetComponent<UISprite>();
			sprite.spriteName = ed.name;
						 
			// Setup label
			UILabel label = entry.transform.Find("Label").GetComponent<UILabel>();
			label.text = Localization.Localize("Emote_"+ed.name);
			label.AssumeNaturalSize();
			
			if(label.width > maxLabelWidth) {
				maxLabelWidth = label.width;
			}
			
			// labelX keeps its value from the last entry, and the widening pass below relies on
			// it.
			labelX = (int)label.transform.localPosition.x + (entryWidth/2);
			entry.GetComponent<UIWidget>().width = labelX + label.width;
			
			entry.GetComponent<UIButtonMessage>().target = this.gameObject;
			
			// Entries one level above the current unlock level are drawn at half alpha.
			if(ed.unlockLevel == currentUnlockLevel+1) {
				sprite.alpha = 0.5f;
				label.alpha = 0.5f;
				
			}
			
			yPos -= entryHeight;
		}
		
		// Update lengths so that max label is fully visible
		
		int totalWidth = labelX + maxLabelWidth;
		
		// Every child gets the common width, and its sprite and label are shifted by the integer
		// (entryWidth - totalWidth) / 2. For example, entryWidth 200 and totalWidth 260 move both
		// 30 to the left.
		foreach (Transform t in entriesParent) {
			t.GetComponent<UIWidget>().width = totalWidth;
			Transform icon = t.Find("Sprite");
			pos = icon.transform.localPosition;
			pos.x += (entryWidth-totalWidth)/2;
			icon.transform.localPosition = pos;
			Transform label = t.Find("Label");
			pos = label.transform.localPosition;
			pos.x += (entryWidth-totalWidth)/2;
			label.transform.localPosition = pos;
		}
		
		Debug.Log("labelX: " + labelX + "; maxLabelWidth: " + maxLabelWidth);
			
        // Update size of background
		int totalBackWidth = (totalWidth+(int)((background.border.x+background.border.z)*background.atlas.pixelSize)) + 10;
		
        // Size and position
        int entriesX = background.spriteName == "Speech Bubble (right)" ? ((int)entriesParent.localPosition.x - (totalWidth/2)) : ((int)entriesParent.localPosition.x + (totalWidth/2));
        // The entries are raised by half an entry height, and their x is offset by half of
        // totalWidth in a direction that depends on the bubble sprite's side.
        pos = new Vector3(entriesX, entriesParent.localPosition.y+(entryHeight/2), entriesParent.localPosition.z); 
        		
		entriesParent.transform.localPosition = pos;
		
		background.height = totalHeight;
		background.width = totalBackWidth;
	}

	public void OnEntryPressed(GameObject a_entry)
	{
		Debug.Log("OnEntryPressed: " + a_entry.name);

		ChatModel.EmoticonDefinition ed = gameController.chatModel.GetEmoticonDefinition(a_entry.name);
		// The send happens at once, and the scale tween's finish callback closes the panel. A
		// locked entry instead opens the alert panel naming the achievement at index
		// currentUnlockLevel + 1.
		if(ed.unlockLevel <= currentUnlockLevel) {
			TweenScale ts = TweenScale.Begin(a_entry, 0.3f, new Vector3(1.2f, 1.2f, 1f));
			ts.method = UITweener.Method.EaseOut;
			ts.eventReceiver = gameObject;
			ts.callWhenFinished = "OnEntryScaleFinished";

			gameController.cloudClient.SendEmoticon(gameController.gameModel, a_entry.name);
			
		} else {
			string messageString = Localization.Localize("ChatChooser_NeedAchievement");
			
			// Insert achievement title
			string achievementString = Localization.Localize("AchTitle_"+gameController.chatModel.unlockAchievementList[currentUnlockLevel+1]);
			// The localized message carries a "#A" placeholder that is replaced with the
			// achievement title.
			messageString = messageString.Replace("#A", achievementString);
			
			gameController.alertPanel.Open(gameController.alertPanel.gameObject, "Close", Localization.Localize("Chat_Title"),
							  messageString, Localization.Localize("Alert_OK"), null);			
		}
	}

	void OnEntryScaleFinished()
	{
		Close();
	}

	public void OnOutsidePressed()
	{
		Close();
	}
}
