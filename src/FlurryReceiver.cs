/*
 * Writes ad-space callback notifications to the Unity log. Each private handler takes a message
 * string and logs it under its own event label, with no other effect. Start and Update are empty.
 */
using UnityEngine;

public class FlurryReceiver : MonoBehaviour {

	void Start () {
	}
	
	void Update () {
	}

	private void spaceDidDismiss(string a_message)
	{
		Debug.Log("FlurryReceiver.spaceDidDismissEvent: " + a_message);
	}
	
	private void spaceWillLeaveApplication(string a_message)
	{
	    Debug.Log("FlurryReceiver.spaceWillLeaveApplicationEvent: " + a_message);
	}
 
	private void spaceDidFailToRender(string a_message)
	{
	    Debug.Log("FlurryReceiver.spaceDidFailToRenderEvent: " + a_message);
	}
  
	private void spaceDidFailToReceiveAd(string a_message)
	{
	    Debug.Log("FlurryReceiver.spaceDidFailToReceiveAdEvent: " + a_message);
	}
  
	private void spaceDidReceiveAd(string a_message)
	{
	    Debug.Log("FlurryReceiver.spaceDidReceiveAdEvent: " + a_message);
	}
}
