using UnityEngine;

/// <summary>
/// A spinner shown while the cloud is busy; it turns while active.
/// </summary>
public class NetworkSpinnerBehaviour : MonoBehaviour
{
	public float degreesPerSecond = 360f;
	
	void Update()
	{
		transform.Rotate(new Vector3(0f, 0f, -degreesPerSecond * Time.deltaTime));
	}
}
