/*
 * Fits an advert overlay to the shared advert height and keeps its camera in step with the shared
 * advert flag, starting with the text hidden over a black background.
 */
using UnityEngine;

public class AdvertCameraBehaviour : MonoBehaviour
{
	public UITexture background;
	public UITexture text;
	public Texture blackBackground;

	public AdvertCameraBehaviour()
	{
	}
	
	private void Awake()
	{
        this.text.enabled = false;
        this.background.mainTexture = this.blackBackground;
	}

	private void Start () 
	{
        var root = this.transform.parent.GetComponent<UIRoot>();
        root.manualHeight = (int)(Screen.height / CameraBehaviour.instance.Scale);

        this.background.height = CameraBehaviour.instance.advertHeight;
        // The aspect ratio is read before the height is overwritten, so a 400x100 text with
        // advertHeight 50 becomes 200x50.
        float aspect = (float)this.text.width / (float)this.text.height;
        this.text.width = (int)(CameraBehaviour.instance.advertHeight * aspect);
        this.text.height = CameraBehaviour.instance.advertHeight;
	}
	
	// Update is called once per frame
	private void Update ()
	{
	    bool advertsEnabled = CameraBehaviour.instance.advertEnabled;
        if (advertsEnabled != this.camera.enabled)
        {
            // This runs each frame, so the camera follows later changes to advertEnabled.
            this.camera.enabled = advertsEnabled;
        }
	}
}
