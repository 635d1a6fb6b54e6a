/*
 * Controls scene lighting. SetLevel maps each level to a directional-light grey and fade time and
 * tweens it with iTween, while RaiseLightsFromLoadingScreen runs a one-second value tween that
 * brightens ambient light and dims the point light.
 */
using UnityEngine;
using System.Collections;

public class LightsBehaviour : MonoBehaviour
{
	public enum LightingLevel
	{
		Initial,
		Full,
		Waiting,
		GameOver
	};
	
	public Light 			pointLight;
	public Light 			directionalLight;
	
	/// <summary>
	/// Nullable, so the first SetLevel call never matches and is always applied.
	/// </summary>
	private LightingLevel? 	level;
	
	private void Start()
	{
		
	}
	
	public void SetLevel( LightingLevel a_level, bool a_fade = true )
	{
		// Repeating the current level returns early, so a running fade is not restarted.
		if( level == a_level ) return;
		
		level = a_level;
		
		float seconds = 0f;
		float brightness = 0f;
		
		switch( level )
		{
			case LightingLevel.Initial:
				seconds = 0f;
				brightness = 2f;
				break;
			case LightingLevel.Full: 
				seconds = 1f; 
				brightness = 1f;
				break;
			case LightingLevel.Waiting:  
				seconds = 3f; 
				brightness = 0.5f;
				break;
			case LightingLevel.GameOver: 
				seconds = 3f; 
				brightness = 0.05f; 
				break;
		}
		
		// Passing a_fade false forces a zero duration, which sets the colour at once.
		TweenLightBrightness( brightness, ( a_fade == true ) ? seconds : 0f);
	}
	
	public void RaiseLightsFromLoadingScreen()
	{
		Hashtable properties = new Hashtable();
		properties.Add( "name", "InitialLighting" );
		properties.Add( "from", 0f);
		properties.Add( "to", 1f );
		properties.Add( "time", 1f );
		properties.Add( "onupdatetarget", this.gameObject );
		// iTween calls this method by name on this object each update, so renaming it stops the
		// fade.
		properties.Add( "onupdate", "_TweenFromInitialLighting" );
		properties.Add( "easetype", iTween.EaseType.easeInOutCubic );
		
		iTween.ValueTo( this.gameObject, properties );
	}
	
	private void _TweenFromInitialLighting( float a_value )
	{
		// At a_value 1 the ambient grey reaches 0.396 and the point light falls from 3 to 1.
		float grey = 0.39607844f * a_value;
		RenderSettings.ambientLight = new Color( grey, grey, grey, 1f );
		
		pointLight.intensity = 3f - 2f * a_value;
	}
	
	private void TweenLightBrightness( float a_brightness, float a_seconds )
	{
		Color c = new Color( a_brightness, a_brightness, a_brightness, 1f );
		
		// A zero duration stops any running brightness tween and sets the colour at once.
		if( a_seconds == 0f )
		{
			iTween.StopByName("brightness");
			directionalLight.color = c;
		}
		else if( directionalLight.light.color != c )
		{
			// Stopping the previous named tween first keeps two brightness fades from fighting.
			iTween.StopByName("brightness");
			
			Hashtable properties = new Hashtable();
			properties.Add( "name", "brightness" );
			properties.Add( "color", c );
			properties.Add( "time", a_seconds );
			properties.Add( "easetype", iTween.EaseType.easeInOutCubic );
			iTween.ColorTo( directionalLight.gameObject, properties );
		}
	}
}
