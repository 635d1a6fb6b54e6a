using UnityEngine;
using Mijnlieff.Model;

/// <summary>
/// A camera under a rig that views the tray: the screen's orientation and UI scale, the atlases
/// for that scale, and the rig's place for a tray of a given size.
/// </summary>
public class CameraBaseBehaviour : MonoBehaviour
{
	public Transform rig;
	public bool portrait;
	
	// Each reference atlas points at the standard or high-resolution atlas of the same index.
	public UIAtlas[] referenceAtlases = new UIAtlas[0];
	public UIAtlas[] standardAtlases = new UIAtlas[0];
	public UIAtlas[] highResolutionAtlases = new UIAtlas[0];
	
	protected float scale = 1f;
	
	public void CalculateScreenProperties(UIRoot a_root)
	{
		portrait = Screen.height > Screen.width;
		// Screen pixels per UI unit: 1536 pixels under a root 768 units high gives 2.
		scale = (float)Screen.height / a_root.activeHeight;
	}
	
	public void SetCameraRigToViewGame(int a_columns, int a_rows, TileColour a_colour, bool a_animate)
	{
		// In portrait the tray itself is turned round for Dark (GameController.CreateTrayForCurrentGame),
		// so only a landscape rig goes round to the dark side.
		Quaternion rotation = Quaternion.AngleAxis((a_colour == TileColour.Dark && !portrait) ? 180f : 0f, Vector3.up);
		
		// The stacks lie 0.8 beyond the side edges, a tile wide, in four piles along the rows.
		float width = a_columns + 2.6f;
		float depth = Mathf.Max(a_rows, 4);
		float tanHalfView = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float aspect = (float)Screen.width / Screen.height;
		
		// Far enough back along the view that every corner of the tray falls inside the view.
		Quaternion view = rotation * transform.localRotation;
		float distance = 0f;
		for(int corner = 0; corner < 4; corner++)
		{
			Vector3 p = new Vector3(((corner & 1) == 0) ? -width / 2f : width / 2f, 0f, ((corner & 2) == 0) ? -depth / 2f : depth / 2f);
			float ahead = Vector3.Dot(p, view * Vector3.forward);
			distance = Mathf.Max(distance, Mathf.Abs(Vector3.Dot(p, view * Vector3.right)) / (tanHalfView * aspect) - ahead);
			distance = Mathf.Max(distance, Mathf.Abs(Vector3.Dot(p, view * Vector3.up)) / tanHalfView - ahead);
		}
		distance *= 1.1f;
		
		// The rig goes where this camera, keeping its place in the rig, looks at the tray's centre
		// from that distance.
		Vector3 position = -(view * Vector3.forward) * distance - rotation * transform.localPosition;
		
		if(a_animate)
		{
			rig.GetComponent<CameraMovement>().MoveTo(position, rotation, 1f);
		}
		else
		{
			rig.position = position;
			rig.rotation = rotation;
		}
	}
	
	public void SetReferenceAtlases()
	{
		// More than one screen pixel per UI unit calls for the high-resolution art.
		UIAtlas[] atlases = (scale > 1f) ? highResolutionAtlases : standardAtlases;
		for(int i = 0; i < referenceAtlases.Length; i++)
		{
			referenceAtlases[i].replacement = atlases[i];
		}
	}
}
