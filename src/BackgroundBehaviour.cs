/*
 * Tints the shared header and score UI with uiColour and spawns a tray attachment sized to the
 * game grid. Start looks up the object named GameController. If that object is found, Start
 * recolours the status label, both score labels and their sibling sprite.
 */
using UnityEngine;

public class BackgroundBehaviour : MonoBehaviour 
{
	public GameObject trayAttachmentPrefab;
	
	GameController gameController;
	
	public Color uiColour = Color.white;
	
	void Awake()
	{
	}
	
	// Use this for initialization
	void Start () 
	{
	    GameObject obj = GameObject.Find("GameController");
	    if (obj != null)
		{
	        gameController = obj.GetComponent<GameController>();
		}
		
		// set the background colour
		if (gameController != null)
		{
			// header label
			gameController.statusLabel.GetComponent<UILabel>().color = uiColour;
			
			// scores panel
			gameController.scoresPanel.scoresLabels[0].color = uiColour;
			gameController.scoresPanel.scoresLabels[1].color = uiColour;
			// The sprite is the child named Sprite under the parent of the first score label.
			UISprite scoreSprite = gameController.scoresPanel.scoresLabels[0].transform.parent.Find("Sprite").GetComponent<UISprite>();
			scoreSprite.color = uiColour;
		}
	}
	
	public float SlideDistance ()
	{
		return 20.0f;
	}
	
	public GameObject InstantiateTrayAttachment (Vector3 a_pos, Mijnlieff.Model.GameModel a_gameModel)
	{
		float distanceFromEdge;
		// Both orientations give columns + 4, so an 8-column grid yields 12.
		if (CameraBehaviour.instance.IsPortrait ())
			distanceFromEdge = a_gameModel.grid.Columns + 4;
		else
			distanceFromEdge = a_gameModel.grid.Columns + 4;
		
		GameObject branchObject = (GameObject)Instantiate (trayAttachmentPrefab, a_pos, Quaternion.identity);
		if (trayAttachmentPrefab.name == "Tree Trunk")
		{
			// Only a prefab named Tree Trunk is rescaled. Its x and z become half that distance, 6
			// for 8 columns, and y keeps the prefab's own scale.
			branchObject.transform.localScale = new Vector3(distanceFromEdge / 2.0f, trayAttachmentPrefab.transform.localScale.y, distanceFromEdge / 2.0f);
		}
		
		return branchObject;
	}
}
