using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Drives the blur shader's strength from its panel's alpha and turns the blur off on older iOS
/// devices.
/// </summary>
public class BlurAlpha : MonoBehaviour 
{
	UIPanel parentPanel;
	
	// We need iOS Devices to be at least A6, because the blur shader will kill their (in this case A5) GPU otherwise
	// to see what device tihs is, look at https://developer.apple.com/library/ios/documentation/DeviceInformation/Reference/iOSDeviceCompatibility/index.html#//apple_ref/doc/uid/TP40013599-CH106-SW65
	bool disabled;
	Dictionary<string,int> minimumIOSModelList = new Dictionary<string, int> ()
	{
		{ "iPhone", 5 },
		{ "iPad", 3 },
		{ "iPod", 5 },
	};
		
	void Start () 
	{
		parentPanel = UIPanel.Find (transform);
		
		// to find out the model name
		print ("Device Model: " + SystemInfo.deviceModel);
		print ("Device Type: " + SystemInfo.deviceType);
		print ("Graphics device name: " + SystemInfo.graphicsDeviceName + "; ID: " + SystemInfo.graphicsDeviceID + "; fill rate: " + SystemInfo.graphicsPixelFillrate);
		
		foreach (KeyValuePair<string,int> pair in minimumIOSModelList)
		{
			// A model such as "iPhone5,2" yields major 5. A major below the table value disables
			// the blur.
			if (SystemInfo.deviceModel.StartsWith (pair.Key))
			{
				string[] tokens = SystemInfo.deviceModel.Substring (pair.Key.Length).Split (',');
				int majorModel;
				// Device names matching no prefix, such as non-iOS devices, or with an unparsable
				// major, keep the blur on.
				if (Int32.TryParse (tokens[0], out majorModel))
				{
					print (pair.Key + " major model: " + majorModel);
					if (majorModel < pair.Value)
						disabled = true;
				}
				else
				{
					print ("Failed to get major " + pair.Key + " model");
				}
			}
		}
		
		if (disabled)
			renderer.enabled = false;
	}
	
	void Update ()
	{
		if (parentPanel != null)
		{
			// This runs every frame so the blur fades together with its panel.
			renderer.material.SetFloat("_blurAlpha", parentPanel.alpha);
		}
	}
}
