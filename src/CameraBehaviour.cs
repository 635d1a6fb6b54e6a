using UnityEngine;
using Mijnlieff.Model;

/// <summary>
/// The game camera, under the camera rig, and the advert banner. The last one to wake becomes the
/// static instance.
/// </summary>
public class CameraBehaviour : CameraBaseBehaviour
{
	public static CameraBehaviour instance;
	
	public UIRoot uiRoot;
	
	public bool advertEnabled;
	public int advertHeight;
	
	void Awake()
	{
		instance = this;
		rig = transform.parent;
		
		CalculateScreenProperties(uiRoot);
		SetReferenceAtlases();
		
		// A banner is 50 pixels high at 160 dpi; given in UI units.
		advertHeight = (int)(50f * Screen.dpi / 160f / scale);
	}
	
	public float Scale
	{
		get { return scale; }
	}
	
	public bool IsPortrait()
	{
		return portrait;
	}
	
	public Vector2 GetNGUIScreenSize()
	{
		return new Vector2(Screen.width / scale, Screen.height / scale);
	}
	
	public void SetCameraRigToViewGame(GridModel a_grid, TileColour a_colour, bool a_animate)
	{
		SetCameraRigToViewGame(a_grid.Columns, a_grid.Rows, a_colour, a_animate);
	}
	
	public void EnableAdvert()
	{
		advertEnabled = true;
		SELROZA.ZalvaRa.ShowIADBanner(true);
	}
	
	public void DisableAdvert()
	{
		advertEnabled = false;
		SELROZA.ZalvaRa.ShowIADBanner(false);
	}
}
