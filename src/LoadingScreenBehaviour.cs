/*
 * Runs a loading screen. On start it lowers quality settings on PowerVR SGX GPUs and keeps the
 * loading UI root alive across the scene change. It then fixes the allowed orientation, aims the
 * camera rig, fades in a localized tip and loads the "4x4" scene asynchronously. Update copies the
 * load operation's progress into the bar's fill. Tips rotate through a per-index state string
 * saved in PlayerPrefs under "tips", so each tip is shown once before any repeats.
 */
using UnityEngine;
using System.Collections;
 

public class LoadingScreenBehaviour : CameraBaseBehaviour
{
	public static UIRoot uiRoot;
	public UIPanel loadingGraphicsPanel;
	public UISprite loadingBarFill;
	public UILabel tipLabel;

	private AsyncOperation asyncLoading;

	void Awake()
	{
		Debug.Log("LoadingScreenBehaviour   AWAKE AWAKE AWAKE AWAKE ************");
		// GameObject.Find returns null when no object has this exact name, and GetComponent on
		// that null then throws.
		uiRoot = GameObject.Find("Loading Screen UI Root (2D)").GetComponent<UIRoot>();

		rig = this.transform.parent;
	}

	// Use this for initialization
	void Start ()
	{
		Debug.Log("LoadingScreenBehaviour   START START START START ************");

		if (SystemInfo.graphicsDeviceName.StartsWith("PowerVR SGX")) {
			int versionInt = 0;
			string newQualityLevelName = "Good";
			RenderingPath newRenderingPath = camera.renderingPath;

			// Substring(12) skips the twelve characters of "PowerVR SGX ", so a device name of
			// "PowerVR SGX 540" parses to 540.
			if (int.TryParse(SystemInfo.graphicsDeviceName.Substring(12), out versionInt)) {
				if (versionInt < 540) {
					print ("PowerVR SGX " + versionInt + ": too old - switching to Good quality");
					newQualityLevelName = "Good";
					newRenderingPath = RenderingPath.Forward;
				}
				else {
					print ("PowerVR SGX " + versionInt + ": OK to use Beautiful quality!");
					newQualityLevelName = "Beautiful";
				}
			}

			// Whatever the version check picked, these lines set Good quality and forward
			// rendering on every SGX device.
			print ("PowerVR SGX " + versionInt + ": on Android! - switching to Good quality");
			newQualityLevelName = "Good";
			newRenderingPath = RenderingPath.Forward;

			QualitySettings.SetQualityLevel(System.Array.IndexOf(QualitySettings.names, newQualityLevelName));

			camera.renderingPath = newRenderingPath;
		}

		// Without this, the scene load would destroy the loading UI, and the bar could not keep
		// updating.
		DontDestroyOnLoad(uiRoot.gameObject);

		CalculateScreenProperties(uiRoot);

		// The autorotate flags are set before and after the forced orientation below, so the
		// switch to AutoRotation is limited to portrait or to the two landscape sides.
		Screen.autorotateToLandscapeLeft = !portrait;
		Screen.autorotateToLandscapeRight = !portrait;
		Screen.autorotateToPortrait = portrait;
		Screen.autorotateToPortraitUpsideDown = false;

		Debug.Log("Try to force us into the correct orientation if we are not already in it.");
		switch (Input.deviceOrientation) {
		case DeviceOrientation.LandscapeLeft:
		case DeviceOrientation.LandscapeRight:
			Debug.Log("currently Landscape");
			if (portrait) {
				Debug.Log("Landscape->Portrait");
				Screen.orientation = ScreenOrientation.Portrait;
			}
			break;
		case DeviceOrientation.Portrait:
		case DeviceOrientation.PortraitUpsideDown:
			Debug.Log("currently Portrait");
			if (! portrait) {
				Debug.Log("Portrait->Landscape");
				Screen.orientation = ScreenOrientation.LandscapeLeft;
			}
			break;
		default:
			Debug.Log("currently something else..." + Input.deviceOrientation);
			if (portrait) {
				Debug.Log("something->Portrait");
				Screen.orientation = ScreenOrientation.Portrait;
			}
			else {
				Debug.Log("something->Landscape");
				Screen.orientation = ScreenOrientation.LandscapeLeft;
			}
			break;
		}
		Screen.orientation = ScreenOrientation.AutoRotation;

		Screen.autorotateToLandscapeLeft = !portrait;
		Screen.autorotateToLandscapeRight = !portrait;
		Screen.autorotateToPortrait = portrait;
		Screen.autorotateToPortraitUpsideDown = false;

		SetCameraRigToViewGame(4, 4, Mijnlieff.Model.TileColour.Light, false);

		SetReferenceAtlases();

		SetTipLabel();

		StartCoroutine(LoadLevel());
	}

	void FinishedFadingInTip()
	{
		// The tween calls this by name through callWhenFinished once the tip has faded in. It
		// drops the frame rate back to idle.
		Application.targetFrameRate = 5;
	}

	void SetTipLabel()
	{
		string tip = GetNextTip();
		
		if (!string.IsNullOrEmpty(tip))
		{
			string wrappedTipText;
			int baseLineCount = 0;
			
			// Calculate base number of lines
			NGUIText.current.lineWidth = (int)(tipLabel.width / tipLabel.bitmapFont.pixelSize);
			// A line height this large keeps WrapText from cutting the text vertically, so only
			// width decides the line breaks.
			NGUIText.current.lineHeight = 999;
			tipLabel.bitmapFont.WrapText(tip, out wrappedTipText);
			baseLineCount = wrappedTipText.Split(new char[] { '\n' }).Length;
			
			// Reduce by progressively smaller amounts, down to two thirds of the starting width, keeping the last width that gives the same line count
			int startWidth = tipLabel.width;
			// The step is re-read from the shrinking width on each pass. From 600 the floor is
			// 400: the first step is 50, and if 550 keeps the line count the next step is 45.
			for (int i = tipLabel.width; i >= (startWidth * 2 / 3); i -= (tipLabel.width / 12))
			{
				NGUIText.current.lineWidth = (int)(i / tipLabel.bitmapFont.pixelSize);
				NGUIText.current.lineHeight = 999;
				tipLabel.bitmapFont.WrapText(tip, out wrappedTipText);
				
				if (wrappedTipText.Split(new char[] { '\n' }).Length == baseLineCount)
				{
					// This is a good width
					tipLabel.width = i;
				}
			}
			
			tipLabel.text = tip;
			tipLabel.gameObject.SetActive(true);
			
			// The label starts transparent so the one-second tween to full alpha is visible.
			tipLabel.alpha = 0;
			
			TweenAlpha tween = TweenAlpha.Begin(tipLabel.gameObject, 1f, 1f);
			tween.method = UITweener.Method.EaseInOut;
			tween.eventReceiver = gameObject;
			tween.callWhenFinished = "FinishedFadingInTip";
			
			Application.targetFrameRate = 30;
		}
		else
		{
			Application.targetFrameRate = 5;
		}
	}

	IEnumerator LoadLevel()
	{
		Debug.Log("Waiting for a moment...");
		yield return new WaitForSeconds(0.1f);
		Debug.Log("Executing LoadLevelAsync");
		// The operation is kept in a field so Update can poll its progress.
		asyncLoading = Application.LoadLevelAsync("4x4");
		yield return asyncLoading;
		Debug.Log("Loading complete");
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Until the coroutine reaches LoadLevelAsync the field is null, and the bar shows empty.
		if (asyncLoading != null)
		{
			loadingBarFill.fillAmount = asyncLoading.progress;
		}
		else
		{
			loadingBarFill.fillAmount = 0;
		}
	}

	string GetNextTip()
	{
		// Tips are keyed Loading_Tips_0 to Loading_Tips_99, one slot per index.
		char[] tipState = new char[100];

		// Format:
		// x = no localized string found
		// n = yet to be shown
		// y = shown
		// N = new (localized string existed, but none of this tip has been shown)

		string playerPrefsTipState = PlayerPrefs.GetString("tips");
		for (int i = 0; i < tipState.Length; i++)
		{
			// Starts from which tips are localized; saved state never replaces x, so a tip with
			// no text is never picked.
			tipState[i] = Localization.Exists("Loading_Tips_" + i) ? 'N' : 'x';
		}

		bool tipAvailable = false;

		// A missing key returns an empty string, so this loop runs zero times and every localized
		// tip stays N.
		if (playerPrefsTipState != null)
		{
			// Only the overlap of saved and current lengths is read, and any saved character other
			// than y, n or N leaves the slot as N.
			for (int i = 0; i < (playerPrefsTipState.Length < tipState.Length ? playerPrefsTipState.Length : tipState.Length); i++)
			{
				if (tipState[i] == 'x')
				{
					continue;
				}
				if (playerPrefsTipState[i] == 'y')
				{
					tipState[i] = 'y';
				}
				else if (playerPrefsTipState[i] == 'n' || playerPrefsTipState[i] == 'N')
				{
					tipState[i] = playerPrefsTipState[i];
				}
			}
		}

		for (int i = 0; i < tipState.Length; i++)
		{
			if (tipState[i] == 'n' || tipState[i] == 'N')
			{
				tipAvailable = true;
			}
		}

		Debug.Log("TipState: " + new string(tipState) + "\nHas available? " + tipAvailable);

		// Marking every y as n starts a new round. If there are no y slots either, no tip is
		// localized and the method returns empty.
		if (!tipAvailable)
		{
			// start again as all tips have been shown

			for (int i = 0; i < tipState.Length; i++)
			{
				if (tipState[i] == 'y')
				{
					tipState[i] = 'n'; // reset the states
					tipAvailable = true; // A tip can be found
				}
			}

			if (!tipAvailable)
			{
				return string.Empty;
			}
		}

		// rules to find the next one: if a new tip, get it, else pass first found

		int target = -1;
		
		// Any N wins over an earlier n. For the state "xnNy", index 1 is taken first, then index 2
		// replaces it and the loop stops.
		for (int i = 0; i < tipState.Length; i++)
		{
			if (tipState[i] == 'N')
			{
				if (target == -1 || tipState[target] == 'n')
				{
					target = i;
					break;
				}
			}
			
			if (tipState[i] == 'n' && target == -1)
			{
				target = i;
			}
		}

		if (target >= 0)
		{
			// The pick is marked shown and saved right away, so the next load moves on to another
			// tip.
			tipState[target] = 'y';
			PlayerPrefs.SetString("tips", new string(tipState));
		}

		Debug.Log("Tip To Show: " + target);

		return target < 0 ? string.Empty : Localization.Localize("Loading_Tips_" + target);
	}
}
