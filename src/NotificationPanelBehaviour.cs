using System.Collections.Generic;
using UnityEngine;
using Mijnlieff.Model;

/// <summary>
/// The narrator's queue of messages. The first in the queue slides down into view and stays until
/// its time runs out or it is pressed, then slides away and leaves the queue for the next.
/// </summary>
public class NotificationPanelBehaviour : MonoBehaviour
{
	public enum State
	{
		Hidden,
		SlidingIn,
		Showing,
		SlidingOut
	}
	
	public class Notification
	{
		public string text;
		public string spriteName;
		public float seconds;
		public bool activateScreenHider;
		public bool isTutorial;
	}
	
	public GameObject eventReceiver;
	public UILabel textLabel;
	public UISprite iconSprite;
	public GameObject screenHider;
	public float hiddenOffset = 300f;
	public float achievementSeconds = 4f;
	
	public List<Notification> notificationQueue = new List<Notification>();
	public State state = State.Hidden;
	// Seconds since the first message in the queue began to show.
	public float notificationAge;
	
	private Vector3 shownPosition;
	private Vector3 hiddenPosition;
	
	void Awake()
	{
		// The scene places the panel where it shows; it waits above that until a message comes.
		shownPosition = transform.localPosition;
		hiddenPosition = shownPosition + new Vector3(0f, hiddenOffset, 0f);
		transform.localPosition = hiddenPosition;
		screenHider.SetActive(false);
	}
	
	void Update()
	{
		if(state == State.Hidden)
		{
			if(notificationQueue.Count > 0)
			{
				Show(notificationQueue[0]);
			}
		}
		else
		{
			notificationAge += Time.deltaTime;
			if(state == State.Showing && notificationAge >= notificationQueue[0].seconds)
			{
				DismissNotification();
			}
		}
	}
	
	public bool IsMoving()
	{
		return state == State.SlidingIn || state == State.SlidingOut;
	}
	
	public void DisplayTutorialNotification(string a_text, bool a_screenHider, float a_seconds)
	{
		// The tutorial's opponent narrates it.
		Add(a_text, VikingModel.GetTutorialViking().identity.iconName, a_seconds, a_screenHider, true);
	}
	
	public void DisplayVikingNotification(string a_iconName, string a_text, float a_seconds)
	{
		Add(a_text, a_iconName, a_seconds, false, false);
	}
	
	public void DisplayAchievementNotification(string a_text, string a_spriteName)
	{
		Add(a_text, a_spriteName, achievementSeconds, false, false);
	}
	
	void Add(string a_text, string a_spriteName, float a_seconds, bool a_screenHider, bool a_isTutorial)
	{
		notificationQueue.Add(new Notification { text = a_text, spriteName = a_spriteName, seconds = a_seconds, activateScreenHider = a_screenHider, isTutorial = a_isTutorial });
	}
	
	/// <summary>
	/// Only a message on screen is dismissed; one still waiting in the queue keeps its turn.
	/// </summary>
	public void DismissNotification()
	{
		if(state == State.SlidingIn || state == State.Showing)
		{
			Slide(hiddenPosition, "OnSlideOutFinished");
			state = State.SlidingOut;
		}
	}
	
	public void DismissAllNotifications()
	{
		// The message on screen leaves the queue once it has slid away.
		int onScreen = (state == State.Hidden) ? 0 : 1;
		notificationQueue.RemoveRange(onScreen, notificationQueue.Count - onScreen);
		DismissNotification();
	}
	
	public void DismissAllTutorialNotifications()
	{
		int onScreen = (state == State.Hidden) ? 0 : 1;
		for(int i = notificationQueue.Count - 1; i >= onScreen; i--)
		{
			if(notificationQueue[i].isTutorial)
			{
				notificationQueue.RemoveAt(i);
			}
		}
		if(onScreen == 1 && notificationQueue[0].isTutorial)
		{
			DismissNotification();
		}
	}
	
	void Show(Notification a_notification)
	{
		textLabel.text = a_notification.text;
		iconSprite.spriteName = a_notification.spriteName;
		screenHider.SetActive(a_notification.activateScreenHider);
		notificationAge = 0f;
		
		Slide(shownPosition, "OnSlideInFinished");
		state = State.SlidingIn;
	}
	
	void Slide(Vector3 a_to, string a_callWhenFinished)
	{
		TweenPosition tp = TweenPosition.Begin(gameObject, 0.4f, a_to);
		tp.method = UITweener.Method.EaseOut;
		tp.eventReceiver = gameObject;
		tp.callWhenFinished = a_callWhenFinished;
	}
	
	void OnSlideInFinished()
	{
		// A dismissal during the slide has already sent the message away.
		if(state == State.SlidingIn)
		{
			state = State.Showing;
		}
	}
	
	void OnSlideOutFinished()
	{
		notificationQueue.RemoveAt(0);
		screenHider.SetActive(false);
		state = State.Hidden;
	}
	
	void OnNotificationPressed()
	{
		DismissNotification();
		
		if(eventReceiver != null)
		{
			eventReceiver.SendMessage("OnNotificationButtonPressed", SendMessageOptions.DontRequireReceiver);
		}
	}
}
