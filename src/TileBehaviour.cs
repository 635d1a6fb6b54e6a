using UnityEngine;
using Mijnlieff.Model;

public class TileBehaviour : MonoBehaviour {

	public TileColour colour;
	public TileType type;
	public TileModel tileModel;

	public Vector3 stackPosition;
	public bool isOnStack = true;

	// Use this for initialization
	void Awake () {
	
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnCollisionEnter(Collision collision)
	{
		// Only an impact with a relative y velocity above 2 plays the sound and reports the
		// landing. Lighter bumps are ignored.
		if(collision.relativeVelocity.y > 2.0f)
		{
			audio.Play();
			
			GameController gameController = GameObject.Find("GameController").GetComponent<GameController>();
			
			gameController.TileLanded(this);
		}
	}
}
