/*
 * Builds and runs the 3D scene for a tile-placing board game from a GameModel: 2x2 boards, one
 * tile stack per colour, tiles already on the grid, and a drag zone placed for portrait or
 * landscape. InitScene has to run before the coordinate helpers are useful, because it sets
 * gridOrigin and allocates tileGrid. Grid coordinates and positions are converted both ways
 * through gridOrigin and the tray's local rotation, at one unit per cell, with column 0 at the
 * left and row 0 at the top (largest z). A picked-up tile lives in currentTile and
 * currentHoverTarget. It is lifted to hoverHeight and tweened between cells, then either dropped
 * onto its target cell for physics to settle or sent back to its stack position, and FixTileToGrid
 * records a placed tile in tileGrid.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Mijnlieff.Model;

public class TrayBehaviour : MonoBehaviour
{
	/** y coordinate to hover at while a tile is "on the hook". */
	public const float hoverHeight = 0.5f;
	/* Spatial representation of the board: */
	TileBehaviour[,] tileGrid = null; // same as GridModel.cells, except with TileBehaviour instead of TileModel
	/* Attachments: */
	public GameController gameController;
	/// <summary>
	/// Indexed by (int)TileType, so each array needs one prefab per tile type, in enum order; the
	/// light array follows the same rule.
	/// </summary>
	public TileBehaviour[] darkTilePrefab;
	public TileBehaviour[] lightTilePrefab;
	public Transform darkStack;
	public Transform lightStack;
	public CursorBehaviour cursor;
	public GameObject dragZone;
	public BoardBehaviour boardPrefab; // setable here
	/// <summary>
	/// Filled by AddBoards, searched by GetBoardAtCoordinate and GetBoardAtPosition, and emptied by
	/// RemoveObjects.
	/// </summary>
	public List<BoardBehaviour> boardList = new List<BoardBehaviour>();
	public GameObject effectsPrefab; // tile uses, caracter may override
	public PhysicMaterial bouncyTilePhysic;
	public PhysicMaterial initialTilePhysic;
	/* Public Fields */
	public float randomRotationStacked = 20f;
	public float randomRotationPlaced = 4f;
	/* Current float-hover state: */
	public TileBehaviour currentTile = null;
	public HoverState hoverState = HoverState.None;
	/// <summary>
	/// Invalid means the floating tile has no cell target; DropFloatingTile then sends it back to
	/// its stack instead of dropping it on the grid.
	/// </summary>
	public GridCoordinate currentHoverTarget = GridCoordinate.Invalid;
	/// <summary>
	/// Top-left corner of the grid in unrotated tray space, chosen so the grid is centred on the
	/// tray: 4 columns and 4 rows give (-2, 0, 2).
	/// </summary>
	public Vector3 gridOrigin;


	void Start() {
	}
	void Update() { }


	public void InitScene(GameModel gameModel) {
		print("InitScene: rotation="+transform.localRotation);
		gridOrigin = new Vector3(-((float)gameModel.grid.Columns)/2f, 0f, ((float)gameModel.grid.Rows)/2f);
		// Create the grid of TileBehaviours:
		tileGrid = new TileBehaviour[gameModel.grid.Columns, gameModel.grid.Rows];
		// Create the boards:
		AddBoards(gameModel.grid);
		// Move stacks:
		lightStack.position = transform.position + transform.localRotation * new Vector3(-((float)gameModel.grid.Columns)/2f-0.8f, 0f, 0f);
		// The light stack sits 0.8 units past the grid's left edge, and the dark stack mirrors it
		// on the right.
		darkStack.position = transform.position + transform.localRotation * new Vector3(((float)gameModel.grid.Columns)/2f+0.8f, 0f, 0f);
		// Create the initial stack:
		for (var si=0; si<2; si++) { // over light and dark
			var stackTransform = (si==0)	? lightStack : darkStack;
			TileStackModel stackModel = gameModel.grid.stackArray[si];
			print("Stack has " + stackModel.Count + " items");
			// Counts the tiles of each of the four types so every type's pile can be built from
			// the top down.
			var typeCount = new int[4];
			foreach (var model in stackModel) {
				typeCount[(int)model.type]++;
			}
			foreach (var model in stackModel) {
				// Decrementing before use gives the first tile of a type the highest slot: three
				// tiles of one type get heights 0.16, 0.08 and 0.
				typeCount[(int)model.type]--;
				// create the visual "stack":
				Vector3 pos = stackTransform.position + transform.localRotation*Vector3.forward*(-1.5f + 1f*(int)model.type);
				// Each type gets its own pile along the tray's forward axis, at offsets -1.5,
				// -0.5, 0.5 and 1.5 for types 0 to 3.
				Vector3 stackPos = pos + Vector3.up*(0.08f*typeCount[(int)model.type]);
				TileBehaviour tileBehaviour = InstantiateTile(model.colour, model.type, stackPos, Quaternion.AngleAxis(UnityEngine.Random.Range(-randomRotationStacked/2f, randomRotationStacked/2f), Vector3.up));
				// Stored as an offset from the tray's position; DropFloatingTile later uses its x
				// and z as the return target.
				tileBehaviour.stackPosition = (stackPos - transform.position);
				tileBehaviour.transform.parent = stackTransform;
				tileBehaviour.tileModel = model;
				// Marks the tile as still available, which is what GetStackedTile looks for.
				tileBehaviour.isOnStack = true;
			}
		}
		// Create the initial tiles:
		for (int c=0; c<gameModel.grid.Columns; c++) {
			for (int r=0; r<gameModel.grid.Rows; r++) {
				CellModel cellModel = gameModel.grid.GetCell(c,r);
				if (cellModel != null && cellModel.tile != null) {
					var tileModel = cellModel.tile;
					Vector3 pos = GetPositionAtCoordinate(new GridCoordinate(c,r));
					// Tiles already on the grid rest at this fixed height.
					pos.y = 0.06f;
					Transform colourStack = (tileModel.colour==TileColour.Light) ? lightStack : darkStack;
					float randomRotation = UnityEngine.Random.Range(-randomRotationPlaced/2f, randomRotationPlaced/2f);
					Quaternion rot = Quaternion.AngleAxis(randomRotation, Vector3.up);
					TileBehaviour tileBehaviour = InstantiateTile(tileModel.colour, tileModel.type, transform.position+pos, rot);
					// Placed tiles still hang under their colour's stack, so RemoveObjects
					// destroys them and GetTileAtRay can find them; isOnStack false keeps
					// GetStackedTile from returning them.
					tileBehaviour.transform.parent = colourStack;
					tileBehaviour.tileModel = tileModel;
					tileBehaviour.isOnStack = false;
					tileGrid[c,r] = tileBehaviour;
				}
			}
		}
		// Configure the drag zone:
		if(CameraBehaviour.instance.IsPortrait()) {
			// portrait: below board
			dragZone.transform.localPosition = transform.localRotation * new Vector3(0f, dragZone.transform.localPosition.y, -gameModel.grid.Columns/2f-1); // y doesn't get scaled
			dragZone.transform.localScale = new Vector3((gameModel.grid.Rows+4), dragZone.transform.localScale.y, 2);
		} else {
			// landscape: to the right
			dragZone.transform.localPosition = new Vector3(gameModel.grid.Columns/2f+2.25f, dragZone.transform.localPosition.y, 0f); // y doesn't get scaled
			// Landscape: a strip 2 units wide and rows+4 deep, its centre 2.25 units past the
			// grid's right edge.
			dragZone.transform.localScale = new Vector3(2, dragZone.transform.localScale.y, gameModel.grid.Rows+4);
		}
	}


	// AddBoards: instntiate and attach boards
	public void AddBoards(GridModel gridModel) {
		// Create boards at the given coordinates:
		foreach(var coord in gridModel.trayLayout.boardOriginList) {
			Vector3 pos = GetPositionAtCoordinate(coord); // coordinate at top-left
			// adjust to made the position node in the middle of the board:
			pos += transform.localRotation*new Vector3(+0.5f, 0f, -0.5f);
			// Moves from the top-left cell's centre to the centre of the 2x2 board: origin (0,0)
			// on a 4x4 grid gives (-1.5, 0, 1.5) + (0.5, 0, -0.5) = (-1, 0, 1).
			var go = (GameObject)Instantiate(boardPrefab.gameObject, transform.position+pos, transform.localRotation);
			BoardBehaviour board = go.GetComponent<BoardBehaviour>();
			board.origin = coord;
			boardList.Add(go.GetComponent<BoardBehaviour>());
			go.transform.parent = transform;
		}
	}


	/// <summary>
	/// Destroys every board and every child of both stacks, placed tiles included; tileGrid keeps
	/// its entries until InitScene allocates a new one.
	/// </summary>
	public void RemoveObjects() {
		foreach (var board in boardList) {
			Destroy(board.gameObject);
		}
		boardList.Clear();
		for (int t=0; t<2; t++) {
			var stack = (t==0)	? lightStack : darkStack;
			foreach (Transform child in stack) {
				Destroy(child.gameObject);
			}
		}
	}



	/// <summary>
	/// Returns null when the ray hits nothing on layer 9 within 100 units, or when no tile in the
	/// matching colour stack shares the hit tile's exact x and z.
	/// </summary>
	public TileBehaviour GetTileAtRay(Ray a_ray) {
		// Raycast from the camera, through the touch position, against the board,
		// and get the corresponding tile (if not empty):
		int boardLayer = 1<<9; // "BoardTiles" only
		RaycastHit hit;
		if (Physics.Raycast(a_ray, out hit, 100f, boardLayer)) {
			TileBehaviour hitTile = hit.transform.GetComponent<TileBehaviour>();
			// Search the matching stack for an intersecting tile:
			Transform stack;
			float x=hitTile.transform.position.x, z=hitTile.transform.position.z;
			stack = (hitTile.colour==TileColour.Light)	? lightStack : darkStack;
			foreach (Transform tileObj in stack) {
				if (tileObj.position.x==x && tileObj.position.z==z) {
					return(tileObj.GetComponent<TileBehaviour>());
				}
			}
		}
		return null;
	}


	/// <summary>
	/// True when the ray hits anything on layer 10 within 100 units.
	/// </summary>
	public bool RayHitsDragZone(Ray a_ray) {
		int dragZoneLayer = 1<<10; // "DragZone" only
		RaycastHit hit;
		return Physics.Raycast(a_ray, out hit, 100f, dragZoneLayer);
	}


	/// <summary>
	/// Activates the cursor only when needed, then places it at the x and z of the cell's centre.
	/// </summary>
	public void ShowCursorAt(GridCoordinate a_coord) {
		Vector3 pos = GetPositionAtCoordinate(a_coord);
		if (!cursor.gameObject.activeSelf)
			cursor.gameObject.SetActive(true);
		cursor.ShowAt(pos.x, pos.z);
	}


	public void HideCursor() {
		if (cursor.gameObject.activeSelf)
			cursor.gameObject.SetActive(false);
	}


	/// <summary>
	/// Lifts the tile straight up and makes it kinematic so the tween, not physics, moves it.
	/// Clearing the target makes the next MoveFloatingTileTo(coord) always start a tween, even to a
	/// cell targeted before.
	/// </summary>
	public void PickUpCurrentTile() {
		Vector3 pos = currentTile.transform.position;
		pos.y = hoverHeight;
		currentTile.transform.position = pos;
		currentTile.rigidbody.isKinematic = true;
		currentTile.rigidbody.MovePosition(pos);
		// Remove the stack rotation
		currentTile.transform.rotation =  Quaternion.AngleAxis(UnityEngine.Random.Range(-randomRotationPlaced/2f,randomRotationPlaced/2f), Vector3.up);
		currentHoverTarget = GridCoordinate.Invalid;
	}


	/// <summary>
	/// Returns early when the target is unchanged, so repeated calls during a drag don't restart a
	/// tween that is already running.
	/// </summary>
	public void MoveFloatingTileTo(GridCoordinate a_coord, bool a_quickly = false) {
		if (a_coord == currentHoverTarget) {
			return;
		}
		Vector3 pos = GetPositionAtCoordinate(a_coord);
		float x = pos.x;
		float z = pos.z;
		Vector3 destPos = new Vector3(x, hoverHeight, z);
		// Every floating-tile tween is named "float", so stopping by that name leaves at most one
		// running.
		iTween.StopByName("float");
		Hashtable ht = new Hashtable();
		ht.Add("name", "float");
		ht.Add("position", destPos);
		// Quick moves take a fixed 0.3 seconds; otherwise the tile moves at 5 units per second
		// whatever the distance.
		if (a_quickly) {
			ht.Add("time", 0.3f);
		} else {
			ht.Add("speed", 5f);
		}
		// On completion iTween calls FinishedMovingTile on this object, which decides whether to
		// hand the tile to physics.
		ht.Add("oncompletetarget", gameObject);
		ht.Add("oncomplete", "FinishedMovingTile");
		ht.Add("easetype", iTween.EaseType.easeOutCubic);
		iTween.MoveTo(currentTile.gameObject, ht);
		currentHoverTarget = a_coord;
	}
	/// <summary>
	/// Moves to a free position rather than a cell, so the target becomes Invalid and a later drop
	/// returns the tile to its stack.
	/// </summary>
	public void MoveFloatingTileTo(Vector3 a_pos, bool a_quickly = false) {
		iTween.StopByName("float");
		Hashtable ht = new Hashtable();
		ht.Add("name", "float");
		ht.Add("position", a_pos);
		if (a_quickly) {
			ht.Add("time", 0.3f);
		} else {
			ht.Add("speed", 5f);
		}
		ht.Add("oncompletetarget", gameObject);
		ht.Add("oncomplete", "FinishedMovingTile");
		ht.Add("easetype", iTween.EaseType.easeOutCubic);
		iTween.MoveTo(currentTile.gameObject, ht);
		currentHoverTarget = GridCoordinate.Invalid;
	}
	/// <summary>
	/// Snaps the tile without a tween, stopping any running one, and clears the target.
	/// </summary>
	public void SetFloatingTilePosition(Vector3 a_pos) {
		iTween.StopByName("float");
		currentTile.transform.position = a_pos;
		currentHoverTarget = GridCoordinate.Invalid;
	}


	/// <summary>
	/// Picks the prefab by colour and type and spawns it kinematic. The optional effects object is
	/// offset by its prefab's own position and attached as a child.
	/// </summary>
	TileBehaviour InstantiateTile(TileColour a_colour, TileType a_type, Vector3 a_pos, Quaternion a_rot) {
		TileBehaviour[] matchingColourPrefabs = (a_colour==TileColour.Dark)	? darkTilePrefab : lightTilePrefab;
		var go = (GameObject)Instantiate(matchingColourPrefabs[(int)a_type].gameObject, a_pos, a_rot);
		go.rigidbody.isKinematic = true;
		go.transform.rotation = a_rot;
		// Start effects:
		if (effectsPrefab != null) {
			var effectsObj = (GameObject)Instantiate(effectsPrefab, a_pos+effectsPrefab.transform.position, effectsPrefab.transform.rotation);
			effectsObj.transform.parent = go.transform;
			effectsObj.name = "Tile Glow";
		}
		return go.GetComponent<TileBehaviour>();
	}


	/// <summary>
	/// With no target the tile tweens back above its stack slot, and FinishedMovingTile releases it
	/// later. With a target it snaps to the cell centre at its current height and is released to
	/// physics at once.
	/// </summary>
	public void DropFloatingTile() {
		if (currentHoverTarget == GridCoordinate.Invalid) {
			print("Moving to stack");
			Vector3 destPos = new Vector3(currentTile.stackPosition.x, hoverHeight, currentTile.stackPosition.z);
			MoveFloatingTileTo(destPos, true);
		} else { // target valid
			print("Dropping at "+currentHoverTarget);
			Vector3 pos = GetPositionAtCoordinate(currentHoverTarget);
			pos.y = currentTile.transform.position.y ; // only affects horizontal
			iTween.StopByName("float");
			// Switch to physics-controlled tile:
			if (currentHoverTarget != GridCoordinate.Invalid) {
				currentTile.transform.position = pos;
			}
			currentTile.rigidbody.isKinematic = false;
			currentTile.rigidbody.WakeUp();
			// Clean up:
			HideCursor();
		}
	}
	/// <summary>
	/// Releases the tile only in the DroppingTile state, so tweens that finish while hovering leave
	/// it kinematic.
	/// </summary>
	void FinishedMovingTile() {
		if (gameController.playState == PlayState.DroppingTile) {
			// Switch to physics-controlled tile:
			print("Finished - drop!");
			currentTile.rigidbody.isKinematic = false;
			currentTile.rigidbody.WakeUp();
		}

	}


	/// <summary>
	/// Call only while currentHoverTarget names a cell, since its column and row index tileGrid
	/// directly.
	/// </summary>
	public void FixTileToGrid() {
		tileGrid[currentHoverTarget.column, currentHoverTarget.row] = currentTile; // merge float into real grid
		currentTile.isOnStack = false;
	}


	/// <summary>
	/// Cells whose model is null are skipped; every other cell has its highlight turned on only if
	/// it appears in a_validList.
	/// </summary>
	public void SetHighlights(GridModel gridModel, List<GridCoordinate> a_validList) {
		for (int c=0; c<gridModel.Columns; c++) {
			for (int r=0; r<gridModel.Rows; r++) {
				var cellModel = gridModel.GetCell(c, r);
				if (cellModel != null) {
					bool isValid = false;
					foreach (GridCoordinate coord in a_validList) {
						if (coord.column==c && coord.row==r) {
							isValid = true;
							break;
						}
					}
					// A null board lookup is dereferenced here, so each non-null cell has to lie
					// on a board.
					GameObject highlight = GetBoardHighlight(c, r);
					highlight.SetActive(isValid);
				}
			}
		}
	}


	/// <summary>
	/// Turns on one cell's highlight and leaves all the others as they are.
	/// </summary>
	public void SetHighlight(GridModel gridModel, GridCoordinate a_coord) {
		GameObject highlight = GetBoardHighlight(a_coord.column,a_coord.row);
		highlight.SetActive(true);
	}
	

	/// <summary>
	/// Clears both the highlight and the blocked marker of each non-null cell.
	/// </summary>
	public void ClearHighlights(GridModel gridModel) {
		for (int c=0; c<gridModel.Columns; c++) {
			for (int r=0; r<gridModel.Rows; r++) {
				var cellModel = gridModel.GetCell(c, r);
				if (cellModel != null) {
					var highlight = GetBoardHighlight(c, r);
					highlight.SetActive(false);
					var blocked = GetBoardBlocked(c, r);
					blocked.SetActive(false);
				}
			}
		}
	}


	public GameObject GetBoardHighlight(int a_col, int a_row) {
		BoardBehaviour b = GetBoardAtCoordinate(a_col, a_row);
		if (b != null) {
			// Row-major index in the 2x2 board: board origin (2,0) and cell (3,1) give 1 + 2*1 =
			// 3, the bottom-right cell.
			int cellIndex = (a_col-b.origin.column) + 2*(a_row-b.origin.row);
			return b.tileHightlight[cellIndex];
		}
		return null;
	}

	public GameObject GetBoardBlocked(int a_col, int a_row) {
		BoardBehaviour b = GetBoardAtCoordinate(a_col, a_row);
		if (b != null) {
			int cellIndex = (a_col-b.origin.column) + 2*(a_row-b.origin.row);
			return b.tileBlocked[cellIndex];
		}
		return null;
	}

	public BoardBehaviour GetBoardAtCoordinate(int a_col, int a_row) {
		foreach (BoardBehaviour b in boardList) {
			// Returns the first board whose 2x2 span contains the cell, or null when no board
			// does.
			if (b.origin.column==a_col || b.origin.column+1==a_col) {
				if (b.origin.row==a_row || b.origin.row+1==a_row) {
					return(b);
				}
			}
		}
		return null;
	}

	public BoardBehaviour GetBoardAtPosition(Vector3 a_pos) {
		foreach (BoardBehaviour b in boardList) {
			var x = a_pos.x - b.transform.position.x;
			var z = a_pos.z - b.transform.position.z;
			// Matches when the point is within one unit of the board's centre on x and z, which is
			// its 2x2 footprint.
			if (x>=-1f && x<=1f && z>=-1f && z<=1f) {
				return(b);
			}
		}
		return null;
	}


	public GridCoordinate GetCoordinateAtPosition(Vector3 a_pos) {
		// untransform coords if neccesary:
		a_pos = Quaternion.Inverse(transform.localRotation) * a_pos;
		if (a_pos.x<gridOrigin.x || a_pos.z>gridOrigin.z ||
			a_pos.x>=gridOrigin.x+gameController.gameModel.grid.Columns ||
			a_pos.z<=gridOrigin.z-gameController.gameModel.grid.Rows)
			return GridCoordinate.Invalid;// out of bounds
		GridCoordinate coord;
		// Truncation is safe because both differences are non-negative here: on a 4x4 grid, (0.3,
		// 0, -0.7) gives column 2 and row 2.
		coord.column = (int)(a_pos.x - gridOrigin.x);
		coord.row = (int)(gridOrigin.z - a_pos.z);
		return coord;
	}


	public Vector3 GetPositionAtCoordinate(GridCoordinate c) {
		// Cell centre relative to the tray's position, the inverse of GetCoordinateAtPosition:
		// (1,2) on a 4x4 grid gives (-0.5, 0, -0.5) before rotation.
		Vector3 pos = transform.localRotation * new Vector3(gridOrigin.x+c.column+0.5f, 0f, gridOrigin.z-c.row-0.5f);
		return pos;
	}


	/// <summary>
	/// Colour index 0 means light and any other value dark; returns the first matching tile still
	/// on its stack, or null.
	/// </summary>
	public TileBehaviour GetStackedTile(int a_colourIndex, TileType a_type) {
		var stack = (a_colourIndex==0)	? lightStack : darkStack;
		foreach (Transform tileTransform in stack) {
			var tileBehaviour = tileTransform.GetComponent<TileBehaviour>();
			if (tileBehaviour.type == a_type && tileBehaviour.isOnStack) {
				return tileBehaviour;
			}
		}
		return null;
	}


	/// <summary>
	/// Null for an empty cell; the coordinate isn't range-checked.
	/// </summary>
	public TileBehaviour GetTileAtCoordinate(GridCoordinate a_coord) {
		return tileGrid[a_coord.column, a_coord.row];
	}


	// enums and constants:
	public enum HoverState {
		None,
		OverTable,
		OverBoard,
		OverInvalidSquare
	}



	#region Gizmos
	void OnDrawGizmos() {
		Gizmos.color = Color.green;
		// Marks the centre of cell (0,0) in the editor at height 0.5.
		Vector3 pos = transform.localPosition + GetPositionAtCoordinate(new GridCoordinate(0,0));
		pos.y = 0.5f;
		Gizmos.DrawCube(pos, new Vector3(0.1f, 0.1f, 0.1f));
	}
	#endregion
}
