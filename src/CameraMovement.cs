using UnityEngine;
using System.Collections;

/// <summary>
/// On the camera rig: carries the rig to a new view, easing its position and turn together.
/// </summary>
public class CameraMovement : MonoBehaviour
{
	private Vector3 fromPosition;
	private Quaternion fromRotation;
	private Vector3 toPosition;
	private Quaternion toRotation;
	private bool moving;

	public void MoveTo(Vector3 a_position, Quaternion a_rotation, float a_seconds)
	{
		// A new view replaces a move still running, starting from where the rig is now.
		iTween.StopByName("CameraMovement");
		fromPosition = transform.position;
		fromRotation = transform.rotation;
		toPosition = a_position;
		toRotation = a_rotation;
		moving = true;
		
		Hashtable properties = new Hashtable();
		properties.Add("name", "CameraMovement");
		properties.Add("from", 0f);
		properties.Add("to", 1f);
		properties.Add("time", a_seconds);
		properties.Add("onupdatetarget", gameObject);
		properties.Add("onupdate", "OnMoveUpdate");
		properties.Add("oncompletetarget", gameObject);
		properties.Add("oncomplete", "OnMoveComplete");
		properties.Add("easetype", iTween.EaseType.easeInOutCubic);
		iTween.ValueTo(gameObject, properties);
	}
	
	private void OnMoveUpdate(float a_value)
	{
		transform.position = Vector3.Lerp(fromPosition, toPosition, a_value);
		transform.rotation = Quaternion.Slerp(fromRotation, toRotation, a_value);
	}
	
	private void OnMoveComplete()
	{
		moving = false;
	}
	
	public bool IsMoving()
	{
		return moving;
	}
}
