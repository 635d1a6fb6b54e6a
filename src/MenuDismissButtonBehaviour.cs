/*
 * A dismiss button whose collider stays enabled only while the menu or games window is open; a
 * press notifies both windows.
 */
using UnityEngine;

public class MenuDismissButtonBehaviour : MonoBehaviour
{
	public MenuWindowBehaviour 		menuWindow;
	public GamesWindowBehaviour		gamesWindow;
	
	private void Start()
	{
		
	}
	
	private void Update()
	{
		if( gameObject.collider.enabled != ( menuWindow.IsOpen || gamesWindow.IsOpen ) )
			gameObject.collider.enabled = menuWindow.IsOpen || gamesWindow.IsOpen;
	}
	
	private void OnButtonPressed()
	{
		menuWindow.OnOutsideButtonPressed();
		gamesWindow.OnOutsideButtonPressed();
	}
}
