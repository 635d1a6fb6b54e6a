/*
 * Positions a checkbox's board sprites inside its background to preview a tray layout. SetDisabled
 * turns the toggle off and forwards presses to another object instead.
 */
using Mijnlieff.Model;
using UnityEngine;

public class LayoutCheckboxBehaviour : MonoBehaviour
{
	public UISprite				backgroundSprite;
	public UISprite[]			boardSprites;
	public TrayLayout			layout;	

	private int					cellSize;
	private int					borderWidth;
	private int					gridSize;

	private void Awake()
	{
		if ( boardSprites != null && boardSprites.Length > 0 && boardSprites[0] != null )
		{
			// Cell size is half the first sprite's height, and the border is the odd pixel left
			// over: height 21 gives cell 10, border 1, grid step 11.
			cellSize = boardSprites[0].height / 2;
			borderWidth = boardSprites[0].height - cellSize * 2;
			gridSize = cellSize + borderWidth;
		}
	}

	public void SetLayout( TrayLayout a_layout )
	{
		layout = a_layout;
		
		if( layout != null )
		{
			// Centres the grid horizontally: width 100, 3 columns, step 11, cell 10 gives (100 -
			// 22 - 10) / 2 = 34.
			int left = ( backgroundSprite.width - gridSize * ( a_layout.columns - 1 ) - cellSize ) / 2;
			// Negated because rows are laid out downwards from the top edge.
			int top = -( backgroundSprite.height - gridSize * ( a_layout.rows - 1 ) - cellSize ) / 2;

			for ( int i = 0; i < boardSprites.Length; ++i )
			{
				// boardOriginList needs at least as many entries as boardSprites.
				Vector3 pos = new Vector3( left + gridSize * a_layout.boardOriginList[i].column, top - gridSize * a_layout.boardOriginList[i].row, 0 );
				boardSprites[i].transform.localPosition = pos;
			}
		}
	}

	public void SetDisabled( GameObject a_eventReceiver )
	{
		GetComponent<UIToggle>().enabled = false;
		GetComponent<UIButtonMessage>().enabled = true;
		GetComponent<UIButtonMessage>().target = a_eventReceiver;

		transform.Find( "Disabled" ).gameObject.SetActive(true);
		transform.Find( "Checkmark" ).gameObject.SetActive(false);

		for( int i = 0; i < boardSprites.Length; ++i)
			boardSprites[i].alpha = 0.5f;
	}
}
