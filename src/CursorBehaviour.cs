using UnityEngine;

public class CursorBehaviour : MonoBehaviour
{
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	/// <summary>
	/// Board x/y map to world x/z; the cursor stays at height 0.12.
	/// </summary>
	public void ShowAt(float a_x, float a_y) {
		transform.position = new Vector3(a_x, 0.12f, a_y);
	}
}
