/*
 * Chooses a computer move for a two-player game played on a grid of up to eight by eight cells,
 * where the tile just played limits which empty cells the opponent may use next. SetState copies
 * the board, pieces in hand and last move, then precomputes line windows, cell control values and
 * the reachable-cell lists that PopulateMoveList reads. EvaluateMovesThreaded scores each
 * candidate move with playbook and learned bonuses and with negamax searches run on pool threads,
 * deepening two plies per pass. Between passes it sorts the private move list and copies it into
 * the public list under locks. GenerateMagic and SetFinalStateScores reuse the same state for
 * blocking hints and final line counts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Mijnlieff.Model.AI
{
	/// <summary>
	/// Instance fields hold the position from the last SetState call; the search methods read that
	/// shared state while pool threads run negamax, so it must not be changed during an evaluation.
	/// </summary>
	public class AIModel
	{
		/// <summary>
		/// Recycled AIStateModel objects; each search pass takes one per candidate move and returns
		/// it once the pass's results are read.
		/// </summary>
		private ObjectPool<AIStateModel> statePool = new ObjectPool<AIStateModel>(() => new AIStateModel());


		#region Annexes
	    /// <summary>
	    /// Scoring weights multiplied by personality coefficients in PopulateMoveList,
	    /// EvaluateMovesThreaded, negamax and heuristic.
	    /// </summary>
	    const int _coefficientWeightLine = 250;
		const int _coefficientWeightPiece = 2;
		const int _coefficientWeightControl = 50;
		const int _coefficientRandomWeight = 200;
		const int _coefficientRestrictionWeight = 8;
		const int _coefficientClusterWeight = 10;
		const int _coefficientCrueltyWeight = 300;
		const int _coefficientBlockAversionWeight = 100;
		const int _coefficientAllTypesInHand = 25;
		const int _coefficientPlayBookWeight = 275;
		const int _coefficientLearnWeight = 750;
		const int _coefficientDraw = 150;
		const int _coefficientWin = 5000;

		/// <summary>
		/// Used as the initial alpha-beta window, -9999 to 9999, for each top-level search.
		/// </summary>
		int aiInfinity = 9999;

		/// <summary>
		/// Negates each child's negamax result so scores stay relative to the side being scored at
		/// each level.
		/// </summary>
		const int RECURSENEG = -1;
		const int CRUELTYMODNEG = 1;
		const int ADJACENTNEG = 1;
		const int EVALNEG = 1;

        /// <summary>
        /// Public copy of the candidate moves that other threads read; it is refilled only inside
        /// MakeCopyOfMoveList.
        /// </summary>
        public volatile MoveListModel potentialMoveList;
        /// <summary>
        /// Private working list that the evaluator sorts and rescores; it is locked before the
        /// public list whenever both are held.
        /// </summary>
        MoveListModel  internalPotentialMoveList;

        /// <summary>
        /// Empty cells that are legal for the current player, filled when PopulateMoveList is
        /// called with makeHighlights set.
        /// </summary>
        public volatile List<GridCoordinate> highlightGridCoordinateList;
        /// <summary>
        /// Distinct cells where a candidate move leaves the opponent with only a pass, filled by
        /// GenerateMagic.
        /// </summary>
        public volatile List<GridCoordinate> MagicRuneGridCoordinateList;
        public volatile MoveListModel MagicRingMoveList;

		/// <summary>
		/// Board indexed [x, y]: -1 is a missing cell, 0 an empty cell, and 1 or 2 a piece owned by
		/// that player.
		/// </summary>
		int[,] simpleGrid;
		/// <summary>
		/// Per cell, the number of three-cell line windows that include it, built by
		/// PopulateControlValues.
		/// </summary>
		int[,] controlValue;
		/// <summary>
		/// True where a three-cell window of existing cells starts at [x, y] and runs in direction
		/// dInc[dir].
		/// </summary>
		bool[,,] lineStart;
		/// <summary>
		/// Marks existing cells on the extent boundary or next to a missing cell; only these cells
		/// are offered for the first move.
		/// </summary>
		bool[,] outsideEdge;
		int totalControlValue;

		int currentPlayer;
		Move lastMove;
		/// <summary>
		/// Pieces left in hand, indexed [player - 1, TileToIndex(tile)].
		/// </summary>
		int[,] pieceCount;
		/// <summary>
		/// Highest x and y of any existing cell; every board loop runs from 0 up to these
		/// inclusive.
		/// </summary>
		int extentx;
		int extenty;
		/// <summary>
		/// Step per direction as (dx, dy); the four steps cover each line orientation once, so each
		/// window is found from one end only.
		/// </summary>
		int[,] dInc;
		int playedPieces;

		public int[] scores;

		int[] boardLocationx;
		int[] boardLocationy;

		/// <summary>
		/// For a last move at [x, y] with tile index t, the empty cells the next player may use;
		/// entries for missing cells stay null.
		/// </summary>
		List<GridCoordinate>[,][] unexcludedMoveList;
		/// <summary>
		/// Every empty cell, used after a pass, a first move or a last move with negative
		/// coordinates.
		/// </summary>
		List<GridCoordinate> unrestrictedMoveList;

		LearningModel learningModel;
		List<TurnModel> priorTurnList;
		int currentBoardHash;

		System.Random random;
		PlayBook playBook;
		PersonalityModel[] playerPersonality;
		/// <summary>
		/// Search depth limit per player number, taken from the personality's aiDepth, or 0 when it
		/// has none.
		/// </summary>
		int[] playerAIDepth;

		/// <summary>
		/// Fraction of estimated search work done, updated by the polling loop in
		/// EvaluateMovesThreaded and read through GetProgress.
		/// </summary>
		decimal progress;
		WorkingState aiState;
		/// <summary>
		/// Read during a search: above 0.5 the deepening stops after the current pass, and above
		/// 0.95 negamax stops at its next child.
		/// </summary>
		public float AITimeFraction;
		public bool enableMicroLogging;

		WorkingInstruction aiInstruction;
		#endregion

		public WorkingState AiState
		{
			get
			{
				return aiState;
			}
		}

		public WorkingInstruction AiInstruction
		{
			set
			{
				aiInstruction = value;
			}

			get
			{
				return aiInstruction;
			}
		}


		public AIModel(LearningModel a_learningModel)
		{
			learningModel = a_learningModel;

			playBook = new PlayBook();

			aiState = WorkingState.None;
			aiInstruction = WorkingInstruction.Continue;

			simpleGrid = new int[8, 8];
			controlValue = new int[8, 8];
			lineStart = new bool[8, 8, 4];
			outsideEdge = new bool[8, 8];

			pieceCount = new int[2, 4];

			potentialMoveList = new MoveListModel();
			internalPotentialMoveList = new MoveListModel();

			boardLocationx = new int[20];
			boardLocationy = new int[20];

			scores = new int[2];
			playerPersonality = new PersonalityModel[3];
			playerAIDepth = new int[3];

			highlightGridCoordinateList = new List<GridCoordinate>();

			MagicRuneGridCoordinateList = new List<GridCoordinate>();
			MagicRingMoveList = new MoveListModel();

			unexcludedMoveList = new List<GridCoordinate>[8, 8][];

			lastMove = new Move();

			// The four steps are right (1,0), down-right (1,1), down (0,1) and down-left (-1,1).
			dInc = new int[4, 2];
			dInc[0, 0] = 1;
			dInc[0, 1] = 0;

			dInc[1, 0] = 1;
			dInc[1, 1] = 1;

			dInc[2, 0] = 0;
			dInc[2, 1] = 1;

			dInc[3, 0] = -1;
			dInc[3, 1] = 1;

			random = new System.Random();
		}

		/// <summary>
		/// Replaces the generator so later random tie-breaks and bonuses repeat for the same seed.
		/// </summary>
		public void ResetSeed(int seed)
		{
			random = new System.Random(seed);
		}

		/// <summary>
		/// Index by player number; a null personality sets that player's depth to 0.
		/// </summary>
		public void SetPersonality(int player, PersonalityModel a_model)
		{
			playerPersonality [player] = a_model;

			if (a_model != null) {
				playerAIDepth [player] = a_model.aiDepth;

				SELROZA.ZalvaRa.LogWarning ("SetPersonality[" + player + "]=" + a_model.aiDepth + "," + a_model.identity.rank);
			} else {
				playerAIDepth [player] = 0;

				SELROZA.ZalvaRa.LogWarning ("SetPersonality[" + player + "] no personality");
			}
		}

		public decimal GetProgress()
		{
			return progress;
		}

        /// <summary>
        /// Adds each move from the private list to the public one, taking the private lock first
        /// and the public lock second, the same order as the other locking code.
        /// </summary>
        public void MakeCopyOfMoveList()
        {
            lock (internalPotentialMoveList)
            {
                lock (potentialMoveList)
                {
                    potentialMoveList.Clear();

                    foreach (Move move in internalPotentialMoveList)
                    {
                        potentialMoveList.Add(move);
                    }
                }
            }
        }

		/// <summary>
		/// Must run before any evaluation: it rebuilds the board, extents, control values,
		/// reachable-cell lists and the sorted move list for pCurrentPlayer.
		/// </summary>
		public void SetState(int[,] pboard, int pCurrentPlayer, int[,] pPieceCount, Move plastMove, List<TurnModel> p_turnModelList, int p_boardHash)
		{
			priorTurnList = p_turnModelList;
			currentBoardHash = p_boardHash;

			aiState = WorkingState.None;

			// Board and hand counts are cloned, so later writes here do not reach the caller's
			// arrays.
			simpleGrid = (int[,])pboard.Clone();
			currentPlayer = pCurrentPlayer;
			pieceCount = (int[,])pPieceCount.Clone();

			controlValue.Initialize();
			lineStart.Initialize();
			highlightGridCoordinateList.Clear();

			AITimeFraction = 0;

			int s = 0;
			playedPieces = 0;
			// Records extents and the positions of existing cells, and counts the pieces already
			// on the board.
			for (int y = 0; y < 8; y++)
			{
				for (int x = 0; x < 8; x++)
				{
					if (simpleGrid[x, y] > -1)
					{
						extentx = Math.Max(extentx, x);
						extenty = Math.Max(extenty, y);
						boardLocationx[s] = x;
						boardLocationy[s] = y;
						s++;
					}

					if (simpleGrid[x, y] > 0)
					{
						playedPieces++;
					}
				}
			}

			lastMove.pass = plastMove.pass;
			lastMove.x = plastMove.x;
			lastMove.y = plastMove.y;
			lastMove.tile = plastMove.tile;

			// A last move with no tile is treated as a pass.
			if (lastMove.tile == TileType.None)
			{
				lastMove.pass = true;
			}

			lastMove.firstMove = plastMove.firstMove;
			// The opponent's last piece is written onto the copied board, so the caller's grid may
			// arrive without it; for player 1 it becomes a 2 and the reverse.
			if (lastMove.firstMove == false && lastMove.pass == false)
			{
				simpleGrid[lastMove.x, lastMove.y] = currentPlayer == 1 ? 2 : 1;
			}
			else
			{
				// For a pass or first move, the first-move flag is recomputed from the board: it
				// is set only when no pieces are on it.
				lastMove.firstMove = (playedPieces == 0);
			}

			
			// A first move is handled as a pass so PopulateMoveList uses the unrestricted list,
			// which it then limits to outside-edge cells.
			if (lastMove.firstMove)
			{
				lastMove.pass = true;
			}

			// Control values and line starts must exist before the move lists and every later
			// score that reads them.
			PopulateControlValues();

			PrecalculateUnexcludedMoveLists(simpleGrid);

			// Hand of the side to move, indexed by tile index.
			int[] hands = new int[4];
			for (int i = 0; i <= 3; i++)
			{
				hands[i] = pieceCount[currentPlayer - 1, i];
			}

            lock (internalPotentialMoveList)
            {
                PopulateMoveList(simpleGrid, lastMove, currentPlayer, hands, internalPotentialMoveList, true);

                internalPotentialMoveList.Sort();
            }

            MakeCopyOfMoveList();

			SELROZA.ZalvaRa.Write (GetStateString ());
		}

		/// <summary>
		/// Text dump of the board within its extents, each player's hand count for rows 0 to 3, the
		/// last move, the extents and the public moves in sorted order.
		/// </summary>
		public string GetStateString()
		{
			string ret = string.Empty;
			ret = "State:\n";
			for(int y = 0; y <= extenty; y++)
			{
				for(int x = 0; x <= extentx; x++)
				{
					ret += simpleGrid[x, y].ToString() + " ";
				}

				if(y < 4)
				{
					ret += "  [ " + pieceCount[0, y].ToString() + "  " + pieceCount[1, y].ToString() + " ]";
				}

				ret += "\n";
			}

			ret += "\n";

			ret += "Current Player " + currentPlayer.ToString() + " - ";
			ret += "\n";

			ret += lastMove.x.ToString() + " " + lastMove.y.ToString() + " " + lastMove.pass.ToString() + " " + lastMove.tile.ToString();
			ret += "\n";

			ret += "Extentx,y = " + extentx.ToString() + " " + extenty.ToString();
			ret += "\n";

			ret += "Movecount = " + potentialMoveList.Count.ToString() + " ";
			ret += "\n";

            // Sorts a copy so the public list is not reordered while other threads read it.
            List<Move> newlist = potentialMoveList.GetRange(0, potentialMoveList.Count);
            newlist.Sort();
            foreach (Move move in newlist)
			{
				ret += "Potential Move =  " + move.x.ToString() + ", " + move.y.ToString() + " : " + move.tile.ToString() + " C:" + move.calculatedvalue.ToString() + " E:" + move.estimatedvalue.ToString() + "  (b:" + move.blocking.ToString() + " v:" + move.vulnerable.ToString() + ") ";
				ret += "\n";
			}

			return ret;
		}

		/// <summary>
		/// Fills controlValue, lineStart, outsideEdge and totalControlValue from simpleGrid and the
		/// current extents. For example, on a full four-by-four board the corner (0,0) starts
		/// windows to the right, down-right and down but none down-left, and no other window covers
		/// it, so its control value is 3.
		/// </summary>
		private void PopulateControlValues()
		{
			totalControlValue = 0;

			for (int y = 0; y <= extenty; y++)
			{
				for (int x = 0; x <= extentx; x++)
				{
					controlValue[x, y] = 0;
				}
			}

			bool anyMissing;

			for (int y = 0; y <= extenty; y++)
			{
				for (int x = 0; x <= extentx; x++)
				{
					outsideEdge[x, y] = false;

					if (simpleGrid[x, y] > -1) // Exists
					{
						// Short-circuit order matters: the x == 0 and extent tests come before
						// each neighbour read, so no index falls outside the array.
						if (x == 0 || simpleGrid[x - 1, y] == -1 || x == extentx || simpleGrid[x + 1, y] == -1 || y == 0 || simpleGrid[x, y - 1] == -1 || y == extenty || simpleGrid[x, y + 1] == -1)
						{
							outsideEdge[x, y] = true;
						}

						// A window counts only if all three cells exist inside the extents; each
						// counted window adds 1 to each of its cells and 3 to the total.
						for (int dir = 0; dir < 4; dir++)
						{
							lineStart[x, y, dir] = false;
							anyMissing = false;
							for (int seg = 0; seg <= 2; seg++)
							{
								int sx = x + (seg * dInc[dir, 0]);
								int sy = y + (seg * dInc[dir, 1]);

								if (sx < 0 || sx > extentx || sy < 0 || sy > extenty || simpleGrid[x + (seg * dInc[dir, 0]), y + (seg * dInc[dir, 1])] == -1)
								{
									anyMissing = true;
								}
							}

							if (anyMissing == false)
							{
								lineStart[x, y, dir] = true;
								for (int seg = 0; seg <= 2; seg++)
								{
									controlValue[x + (seg * dInc[dir, 0]), y + (seg * dInc[dir, 1])]++;
									totalControlValue++;
								}
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Builds every legal move for the side to play on pGrid after pLastMove, one move per tile
        /// type still in pHand at each allowed cell. If none exist it adds a single pass move at
        /// (-1, -1) with tile None, so callers always get at least one move.
        /// </summary>
        public void PopulateMoveList(int[,] pGrid, Move pLastMove, int pCurrentPlayer, int[] pHand, MoveListModel pMoveList, bool makeHighlights)
        {
            pMoveList.Clear();

            int x = 0;
            int y = 0;
            bool Exclude = false;

            int index = 0;

            index = (int)pLastMove.tile;

            List<GridCoordinate> gridCoordinates;

            // A pass or off-board last move leaves every empty cell open; otherwise the list
            // precomputed for that cell and tile is used.
            if (pLastMove.pass || pLastMove.x < 0 || pLastMove.y < 0)
            {
                index = 4;
                gridCoordinates = unrestrictedMoveList;
            }
            else
            {
                gridCoordinates = unexcludedMoveList[pLastMove.x, pLastMove.y][index];
            }

            foreach (GridCoordinate coord in gridCoordinates)
            {
                x = coord.column;
                y = coord.row;
                Exclude = false;

                // On a first move, inner cells are skipped and only outside-edge cells stay.
                if (pLastMove.firstMove == true && outsideEdge[x, y] == false)
                {
                    Exclude = true;
                }

                // The precomputed lists came from the SetState board, so occupancy is rechecked
                // against pGrid for deeper search states.
                if (pGrid[x, y] != 0)
                {
                    Exclude = true;
                }

                if (Exclude == false)
                {
                    if (makeHighlights)
                    {
                        highlightGridCoordinateList.Add(new GridCoordinate(x, y));
                    }

                    // Moves are added only for tile types with at least one piece left in hand.
                    foreach (TileType tileType in (TileType[])Enum.GetValues(typeof(TileType)))
                    {
                        if (tileType != TileType.None)
                        {
                            if (pHand[(int)tileType] > 0)
                            {
                                Move move = new Move();
                                move.firstMove = false;
                                move.pass = false;
                                move.x = x;
                                move.y = y;
                                move.tile = tileType;
                                // Initial estimate is 10 per covering window, for example 30 for a
                                // cell with control value 3.
                                move.estimatedvalue = _coefficientClusterWeight * controlValue[x, y];

                                pMoveList.Add(move);
                            }
                        }
                    }
                }
            }

            if (pMoveList.Count == 0)
            {
                Move move = new Move();
                move.firstMove = false;
                move.pass = true;
                move.x = -1;
                move.y = -1;
                move.tile = TileType.None;

                pMoveList.Add(move);
            }
        }

		/// <summary>
		/// Sums all eight hand counts for both players.
		/// </summary>
		private int TotalPieceCount(int[,] pieces)
		{
			int r = 0;
			for (int i = 0; i <= 1; i++)
			{
				for (int j = 0; j <= 3; j++)
				{
					r += pieces[i, j];
				}
			}

			return r;
		}

		/// <summary>
		/// Recomputes the reachable-cell lists for every existing cell and each of the five tile
		/// indexes against the given grid, then the list of all empty cells.
		/// </summary>
		private void PrecalculateUnexcludedMoveLists(int[,] pGrid){
			unexcludedMoveList = new List<GridCoordinate>[8, 8][];

			bool Exclude = false;

			for (int xfrom = 0; xfrom <= extentx; xfrom++)
			{
				for (int yfrom = 0; yfrom <= extenty; yfrom++)
				{

					// Missing cells get no entry, so their slot in unexcludedMoveList stays null.
					if (pGrid[xfrom, yfrom] >= 0)
					{

						unexcludedMoveList[xfrom, yfrom] = new List<GridCoordinate>[5];

						for (int tileIndex = 0; tileIndex < 5; tileIndex++)
						{
							TileType tile = (TileType)tileIndex;

							List<GridCoordinate> newUnexcludedMoveList = new List<GridCoordinate>();

							for (int yto = 0; yto <= extenty; yto++)
							{
								for (int xto = 0; xto <= extentx; xto++)
								{
									if (pGrid[xto, yto] == 0)
									{
										if (!(xto == xfrom && yto == yfrom))
										{
											Exclude = false;
											int xdist = Math.Abs(xfrom - xto);
											int ydist = Math.Abs(yfrom - yto);

											// A diagonal tile allows cells on the same diagonal
											// with no missing cell between; for example, from
											// (1,1) the cell (3,3) qualifies when (2,2) exists.
											if (tile == TileType.Diagonal)
											{
												if (xdist != ydist) Exclude = true;
												if (Exclude == false)
												{
													if (!IsContiguousBetween(pGrid, xfrom, yfrom, xto, yto)) Exclude = true;
												}
											}

											// A straight tile allows cells in the same row or
											// column with no missing cell between.
											if (tile == TileType.Straight)
											{
												if (xdist != 0 && ydist != 0) Exclude = true;
												if (Exclude == false)
												{
													if (!IsContiguousBetween(pGrid, xfrom, yfrom, xto, yto)) Exclude = true;
												}
											}

											// A puller allows only the eight neighbouring cells.
											if (tile == TileType.Puller)
											{
												if (xdist > 1 || ydist > 1) Exclude = true;
											}

											// A pusher allows only cells at least two steps away
											// in x or in y.
											if (tile == TileType.Pusher)
											{
												if (xdist < 2 && ydist < 2) Exclude = true;
											}

											if (Exclude == false)
											{
												newUnexcludedMoveList.Add(new GridCoordinate(xto, yto));
											}
										}
									}
								}
							}

							unexcludedMoveList[xfrom, yfrom][tileIndex] = newUnexcludedMoveList;
						}
					}
				}
			}

			// Every empty cell, with no direction rule.
			unrestrictedMoveList = new List<GridCoordinate>();
			for (int y = 0; y <= extenty; y++)
			{
				for (int x = 0; x <= extentx; x++)
				{
					if (pGrid[x, y] == 0)
					{
						unrestrictedMoveList.Add(new GridCoordinate(x, y));
					}
				}
			}
		}

		/// <summary>
		/// Steps one cell at a time from the first point toward the second, testing only the cells
		/// strictly between them; it returns false at the first missing cell. It assumes the points
		/// share a row, column or diagonal.
		/// </summary>
		bool IsContiguousBetween(int[,] grid, int x1, int y1, int x2, int y2)
		{
			int xdist = x2 - x1;
			int ydist = y2 - y1;

			int xdir = 0;
			if (xdist > 0) xdir = 1;
			if (xdist < 0) xdir = -1;

			int ydir = 0;
			if (ydist > 0) ydir = 1;
			if (ydist < 0) ydir = -1;

			int steps = 0;
			steps = Math.Max(Math.Abs(xdist), Math.Abs(ydist));


			int tx = 0;
			int ty = 0;

			int a = 0;
			// Adjacent cells give one step, so the loop does not run and the result is true.
			for (a = 1; a < steps; a++)
			{
				tx = x1 + (a * xdir);
				ty = y1 + (a * ydir);
				if (grid[tx, ty] == -1)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// For each public candidate move, plays it on a scratch state and lists the opponent's
		/// replies. If the opponent can only pass, the move is marked blocking; otherwise, for each
		/// reply, the current player's answers are listed and the move is marked vulnerable if any
		/// reply leaves only a pass. Blocking cells are then collected into
		/// MagicRuneGridCoordinateList.
		/// </summary>
		public void GenerateMagic()
		{
			SELROZA.ZalvaRa.Log("Generating magic!");

			int otherplayer = (currentPlayer == 2) ? 1 : 2;
			int[] myHand = new int[4];
			int[] herHand = new int[4];

			for (int i = 0; i <= 3; i++)
			{
				myHand[i] = pieceCount[currentPlayer - 1, i];
				herHand[i] = pieceCount[otherplayer - 1, i];
			}

			MoveListModel herMoveList = new MoveListModel();
			MoveListModel myMoveList = new MoveListModel();


			AIStateModel herState = new AIStateModel();
			AIStateModel myState = new AIStateModel();

			// Each candidate starts from a fresh copy of the stored hands and the board within its
			// extents.
			foreach (Move move in potentialMoveList)
			{
				for (int i = 0; i <= 1; i++)
				{
					for (int j = 0; j <= 3; j++)
					{
						herState.statePieceCount[i, j] = pieceCount[i, j];
					}
				}

				for (int y = 0; y <= extenty; y++)
				{
					for (int x = 0; x <= extentx; x++)
					{
						herState.stateBoard[x, y] = simpleGrid[x, y];
					}
				}

				if (move.pass == false)
				{
					herState.statePieceCount[currentPlayer - 1, TileToIndex(move.tile)]--;
					herState.stateBoard[move.x, move.y] = currentPlayer;
				}

				herState.stateLastMove.pass = move.pass;
				herState.stateLastMove.tile = move.tile;
				herState.stateLastMove.x = move.x;
				herState.stateLastMove.y = move.y;
				herState.stateCurrentPlayer = otherplayer;

				// Opponent replies on the board after the candidate move.
				PopulateMoveList(herState.stateBoard, herState.stateLastMove, otherplayer, herHand, herMoveList, false);

				// A single pass reply means the candidate move blocks the opponent.
				if (herMoveList.Count == 1 && herMoveList[0].pass)
				{
					move.blocking = true;
				}
				else
				{
					foreach (Move countermove in herMoveList)
					{
						for (int i = 0; i <= 1; i++)
						{
							for (int j = 0; j <= 3; j++)
							{
								myState.statePieceCount[i, j] = herState.statePieceCount[i, j];
							}
						}

						for (int y = 0; y <= extenty; y++)
						{
							for (int x = 0; x <= extentx; x++)
							{
								myState.stateBoard[x, y] = herState.stateBoard[x, y];
							}
						}

						if (countermove.pass == false)
						{
							myState.statePieceCount[otherplayer - 1, TileToIndex(countermove.tile)]--;
							myState.stateBoard[countermove.x, countermove.y] = otherplayer;
						}

						myState.stateLastMove.pass = countermove.pass;
						myState.stateLastMove.tile = countermove.tile;
						myState.stateLastMove.x = countermove.x;
						myState.stateLastMove.y = countermove.y;
						myState.stateCurrentPlayer = currentPlayer;

						PopulateMoveList(myState.stateBoard, myState.stateLastMove, currentPlayer, myHand, myMoveList, false);

						// One reply that leaves this player only a pass is enough to mark the move
						// vulnerable.
						if (myMoveList.Count == 1 && myMoveList[0].pass)
						{
							move.vulnerable = true;
						}

					}//countermove loop



				}

			}

			MagicRuneGridCoordinateList.Clear();

			GridCoordinate newCoord = new GridCoordinate();

			foreach (Move move in potentialMoveList)
			{
				if (move.blocking == true)
				{
					newCoord.column = move.x;
					newCoord.row = move.y;

					// Several tiles at one cell can all block, so each cell is added once.
					bool alreadyListed = false;
					foreach (GridCoordinate ccoord in MagicRuneGridCoordinateList)
					{
						if (ccoord.column == newCoord.column && ccoord.row == newCoord.row)
						{
							alreadyListed = true;
						}
					}

					if (alreadyListed == false)
					{
						MagicRuneGridCoordinateList.Add(newCoord);
					}
				}
			}//move loop
		}

		public void EvaluateMovesThreaded()
		{
			EvaluateMovesThreaded (playerPersonality[1], playerPersonality[2]);
		}

		/// <summary>
		/// Runs the full evaluation on the calling thread and blocks it while pool threads search,
		/// polling every 100 ms. It sets aiState to Working and, once values are written into the
		/// move lists, to Finished.
		/// </summary>
		public void EvaluateMovesThreaded(PersonalityModel personality1, PersonalityModel personality2)
        {
            aiState = WorkingState.Working;

            aiInstruction = WorkingInstruction.Continue;

            AITimeFraction = 0;

            int[] hands = new int[4];

            for (int i = 0; i <= 3; i++)
            {
                hands[i] = pieceCount[currentPlayer - 1, i];
            }

            // Rebuilds the candidate list without highlights, under the same lock used by
            // MakeCopyOfMoveList.
            lock (internalPotentialMoveList)
            {
                PopulateMoveList(simpleGrid, lastMove, currentPlayer, hands, internalPotentialMoveList, false);

                internalPotentialMoveList.Sort();
            }

			int movelistcount = internalPotentialMoveList.Count;
			AIStateModel[] stateAssemblage = new AIStateModel[movelistcount];

            int otherplayer = (currentPlayer == 2) ? 1 : 2;

			playerPersonality [1] = personality1;
			playerPersonality [2] = personality2;

			// Rank of the side to move is passed to the playbook and learning lookups.
			int boardRank = playerPersonality[currentPlayer].identity.rank;
            int boardHash = currentBoardHash;
            int totalpieces = TotalPieceCount(pieceCount);

            // With a single option, no search runs and the move gets value 1.
            if (movelistcount == 1)
            {
                SELROZA.ZalvaRa.Log("Only single move available!");

                internalPotentialMoveList[0].calculatedvalue = 1;
            }
			else
			{
                SELROZA.ZalvaRa.Log("Evaluation beginning. ");

                //Playbook Value.
                if (playerPersonality[currentPlayer].aiPlayStrength > 0)
                {
                    SELROZA.ZalvaRa.Log("Playbook search beginning. ");

                    float playValue = 0;

                    // turnsPlayed is clamped to the range 0..16 before the playbook lookup.
                    int turnsPlayed = 16 - totalpieces;

                    if (turnsPlayed < 0) turnsPlayed = 0;

                    if (turnsPlayed > 16) turnsPlayed = 16;

                    for (int moveIndex = 0; moveIndex <  movelistcount; moveIndex++)
                    {
                        SELROZA.ZalvaRa.Log("PB testing " + moveIndex + " of " + movelistcount);

                        Move move = internalPotentialMoveList[moveIndex];
                        playValue = playBook.playValue(boardRank, boardHash, turnsPlayed, move, lastMove);
                        // Playbook bonus is playValue times 275 times aiPlayStrength; for example
                        // 0.5 at strength 1 gives 137. With 12 pieces left in hands, turnsPlayed
                        // above is 4.
                        move.playBookValue = (int)(playValue * _coefficientPlayBookWeight * playerPersonality[currentPlayer].aiPlayStrength);
                    }

                    SELROZA.ZalvaRa.Log("Playbook search complete. ");
                }

                //Learnings Value
                if (playerPersonality[currentPlayer].aiLearnStrength > 0)
                {
                    SELROZA.ZalvaRa.Log("Learning search beginning. ");

                    for (int moveIndex = 0; moveIndex <  movelistcount; moveIndex++)
                    {
                        Move move = internalPotentialMoveList[moveIndex];

                        // Copies the prior turns so the candidate turn can be appended without
                        // touching the caller's list.
                        List<TurnModel> currentBoard = priorTurnList.GetRange(0, priorTurnList.Count);

                        TurnModel newTurn = new TurnModel();

                        float learningResult = 0;

                        // True when there are no prior turns, or when the first prior turn was
                        // made by the side to move.
                        bool wasLosingSide = true;
                        if (priorTurnList.Count > 0)
                        {
                            wasLosingSide = priorTurnList[0].playerIndex == (currentPlayer - 1);
                        }

                        newTurn.playerIndex = currentPlayer - 1;
                        newTurn.position.column = move.x;
                        newTurn.position.row = move.y;
                        newTurn.tileType = move.tile;

                        currentBoard.Add(newTurn);

                        learningResult = learningModel.GetHeuristicModifier(boardRank, wasLosingSide, boardHash, currentBoard);

                        // Learned bonus is the modifier times 750 times aiLearnStrength; for
                        // example 0.2 at strength 1 gives 150.
                        move.learnedvalue = (int)(learningResult * _coefficientLearnWeight * playerPersonality[currentPlayer].aiLearnStrength);

                        if (learningResult != 0)
                        {
                            SELROZA.ZalvaRa.Log(" Extra Learned  x:" + newTurn.position.column + ", y:" + newTurn.position.row + "  t:" + newTurn.tileType + "      h" + learningResult + "  : m.lv " + move.learnedvalue);
                        }
                    }

                    SELROZA.ZalvaRa.Log("Learning search complete. ");
                }

				// The deeper of the two players' limits drives the search, because negamax checks
				// each level against the limit of the side just moved.
				int maxDepth = Math.Max (playerAIDepth [currentPlayer], playerAIDepth [otherplayer]);
				int tryMaxDepth = maxDepth;

				// Cap on depth from pieces left in both hands: 16 or 15 gives 2, 14 gives 4, 13
				// gives 7, 12 gives 10, 11 gives 13, and 10 or fewer gives pieces + 4, so 8 pieces
				// give 12.
				int maxPossibleDepth = 16;

                if (totalpieces == 16)
				{
					maxPossibleDepth = 2;
				}

				if (totalpieces == 15)
				{
					maxPossibleDepth = 2;
				}

				if (totalpieces == 14)
				{
					maxPossibleDepth = 4;
				}

				if (totalpieces == 13)
				{
					maxPossibleDepth = 7;
				}

				if (totalpieces == 12)
				{
					maxPossibleDepth = 10;
				}

				if (totalpieces == 11)
				{
					maxPossibleDepth = 13;
				}

				if (totalpieces <= 10)
				{
					maxPossibleDepth = totalpieces + 4;
				}

				SELROZA.ZalvaRa.Log (" Personality maxDepth=" + tryMaxDepth + "  Pieces=" + totalpieces + "  Clamping to MaxDepth=" + maxPossibleDepth);

				// For example, a personality depth of 6 with 14 pieces left is clamped to 4; the
				// result is never below 2.
				tryMaxDepth = Math.Min (tryMaxDepth, maxPossibleDepth); //this limit on depth via actual state

				if (tryMaxDepth < 2)
				{
					tryMaxDepth = 2;
				}

				// Progress, depth & time fraction.

				int nodesTotal = 0;
				progress = 0;
				// Estimated work is 3 to the power of each even depth up to the clamp; a clamp of
				// 4 gives 1 + 9 + 81 = 91.
				for (int i = 0; i <= tryMaxDepth; i += 2)
				{
					int j = (int)Math.Pow(3, i);
					nodesTotal += j;
				}

				int cumulativenodes = 0;
				// Each pass deepens by two plies; passes start at 0, then 2, and so on up to
				// tryMaxDepth.
				for (int startDepth = 0; startDepth <= tryMaxDepth; startDepth += 2)
				{
					int subtractedDepth = tryMaxDepth - startDepth;

					int depthNodes = (int)Math.Pow(3, startDepth);

					SELROZA.ZalvaRa.Log("thisSubtractedDepth=" + startDepth + " depthSize=" + subtractedDepth + " ;  maxDepth=" + tryMaxDepth + " : Evaluation starting");
                    int it = 0;

					ManualResetEvent[] resetEvents = new ManualResetEvent[movelistcount];
					Negawrapper[] aiPool = new Negawrapper[movelistcount];

					for (it = 0; it < movelistcount; it++)
					{
						Move move = internalPotentialMoveList[it];

						// Each move gets its own pooled state, copied from the stored hands and
						// board with the candidate move applied.
						stateAssemblage[it] = statePool.GetObject();

						if (lastMove.pass == false)
						{
							stateAssemblage[it].stateBoard[lastMove.x, lastMove.y] = otherplayer;
						}

						for (int i = 0; i <= 1; i++)
						{
							for (int j = 0; j <= 3; j++)
							{
								stateAssemblage[it].statePieceCount[i, j] = pieceCount[i, j];
							}
						}

						for (int y = 0; y <= extenty; y++)
						{
							for (int x = 0; x <= extentx; x++)
							{
								stateAssemblage[it].stateBoard[x, y] = simpleGrid[x, y];
							}
						}

						if (move.pass == false)
						{
							stateAssemblage[it].statePieceCount[currentPlayer - 1, TileToIndex(move.tile)]--;
							stateAssemblage[it].stateBoard[move.x, move.y] = currentPlayer;
						}

						stateAssemblage[it].stateLastMove.pass = move.pass;
						stateAssemblage[it].stateLastMove.tile = move.tile;
						stateAssemblage[it].stateLastMove.x = move.x;
						stateAssemblage[it].stateLastMove.y = move.y;
						stateAssemblage[it].stateCurrentPlayer = currentPlayer;

						// Placeholder value with a random 0 to 9 tie-break, kept until a pass's
						// result replaces it.
						move.calculatedvalue = -10000 + random.Next(0, _coefficientClusterWeight);

						resetEvents[it] = new ManualResetEvent(false);
						// The fourth argument, maxDepth minus startDepth, gets smaller by 2 on
						// each pass.
						aiPool[it] = new Negawrapper(this, stateAssemblage[it], maxDepth - startDepth, -aiInfinity, aiInfinity, currentPlayer, it, resetEvents[it]);

						if (aiInstruction == WorkingInstruction.Continue || aiInstruction == WorkingInstruction.BeQuick)
						{
							// On a first move, no search runs; each move gets a random value from
							// 0 to 19 and is marked finished at once.
							if (lastMove.firstMove)
							{
								aiPool [it].HV = random.Next (0, 20); // Heuristic basic value
								aiPool [it].finished = true;
								resetEvents [it].Reset ();
							} 
							else
							{
								// Each move's search runs on a pool thread, with the move index as
								// its state.
								ThreadPool.QueueUserWorkItem(new WaitCallback(aiPool[it].ThreadPoolCallback), it);
							}
						}
					}

					bool finishedEverything = false;
					int finishCount = 0;
					decimal totalProgress = 0;
					string progressBar = string.Empty;

                    int pollCount = 0;

					while (!finishedEverything)
					{
						// A ReturnBestNow request zeroes both depth limits and stops waiting at
						// once, even if searches are still running.
						if (aiInstruction == WorkingInstruction.ReturnBestNow)
						{
							playerAIDepth[1] = 0;
							playerAIDepth[2] = 0;

							finishedEverything = true;
						}

                        pollCount++;

						finishCount = 0;
						totalProgress = 0;
						progressBar = string.Empty;

						// Progress bar character per move: '-' finished, '_' not started,
						// otherwise a digit from the move's own fraction.
						for (int i = 0; i < movelistcount; i++)
						{
							if (aiPool[i] != null)
							{
								if(aiPool[i].finished)
								{
									finishCount++;
									progressBar = progressBar + "-";
									totalProgress = totalProgress + 1;
								}
								else if(aiPool[i].working == false)
								{
									progressBar = progressBar + "_";
								}
								else
								{
									decimal thisprogress = aiPool[i].progressfraction;
									// For example, a fraction of 0.5 gives floor(4.95) = 4.
									thisprogress = Math.Floor(thisprogress * 9.9m);
									progressBar = progressBar + thisprogress.ToString();

									totalProgress = totalProgress + aiPool[i].progressfraction;
								}
							}
						}

						if (finishCount == movelistcount)
						{
							finishedEverything = true;
						}

						// Progress mixes this pass's average fraction into the node estimate;
						// halfway through the depth-2 pass with a total of 91 gives (0.5 × 9 + 1)
						// / 91, about 0.06.
						progress = (totalProgress/movelistcount) * depthNodes + cumulativenodes;
						progress = progress / nodesTotal;

						// The block-aversion weight is the polling interval, so the loop wakes
						// every 100 ms.
						Thread.Sleep(_coefficientBlockAversionWeight);
					}

					SELROZA.ZalvaRa.Log ("Depth dSize=" + subtractedDepth + " of " + tryMaxDepth + " : Calculations are complete");

					it = 0;
					for (it = 0; it < movelistcount; it++)
					{
						// States go back to the pool before their results are read; the results
						// are taken from the Negawrapper objects.
						statePool.PutObject(stateAssemblage[it]);

						if(aiPool[it] != null)
						{
							// A completed search sets the value to the search result plus the
							// control, learned and playbook bonuses for placed moves, plus a
							// random amount below aiHeuristicRandom × 200. For example, 120 + 30 +
							// 150 + 0 plus random gives 300 to 499.
							if (aiPool [it].cutShort == false)
							{
								Move move = internalPotentialMoveList [it];

								move.calculatedvalue = 1 * aiPool [it].HV;

								if (move.pass == false)
								{
									int controlBonus = (int)(playerPersonality [currentPlayer].aiCVMultiplier * controlValue[move.x, move.y]);
									move.calculatedvalue += controlBonus;

									move.calculatedvalue += move.learnedvalue;
									move.calculatedvalue += move.playBookValue;
								}
								move.calculatedvalue += random.Next (0, (int)(playerPersonality [currentPlayer].aiHeuristicRandom * _coefficientRandomWeight));

								// A negative play strength flips the value, so sorting now favours
								// the worst move.
								if (playerPersonality [currentPlayer].aiPlayStrength < 0)
								{
									move.calculatedvalue = -move.calculatedvalue;
								}
							}
							else
							{
								
								// A result that was cut short replaces the stored value only when
								// it is negative and the move is not a pass, so a partial search
								// can lower a move's value but never raise it.
								Move move = internalPotentialMoveList [it];
								int cv = 1 * aiPool [it].HV;

								cv +=(int)(playerPersonality [currentPlayer].aiCVMultiplier * controlValue[move.x, move.y]);
								cv += move.learnedvalue;
								cv += move.playBookValue;

								if (move.pass == false && cv < 0)
								{
									move.calculatedvalue = cv;
								}
							}
						}
					}

					// The next pass's progress starts after this pass's node share.
					cumulativenodes = cumulativenodes + depthNodes;
					internalPotentialMoveList.Sort();
                    MakeCopyOfMoveList();

					// BeQuick stops after the first pass; ReturnBestNow or a time fraction above
					// 0.5 stops after the current pass, and the sorted lists from this pass are
					// kept.
					if (aiInstruction == WorkingInstruction.ReturnBestNow || aiInstruction == WorkingInstruction.BeQuick || AITimeFraction > 0.5)
					{
						SELROZA.ZalvaRa.Log ("Depth finished, returning best values. @time=" + AITimeFraction);
						aiState = WorkingState.Finished;

						SELROZA.ZalvaRa.Log(GetStateString());
						return;
					}
					else
					{
						SELROZA.ZalvaRa.Log ("OK to continue to next depth.");
					}
				}

            }

            // Reached after the last depth pass or after the single-move shortcut, so the public
            // list always holds the final values.
            MakeCopyOfMoveList();
            aiState = WorkingState.Finished;

            SELROZA.ZalvaRa.Log("State String:");
            foreach (Move move in internalPotentialMoveList)
            {
                SELROZA.ZalvaRa.Log("I Potential Move =  " + move.x.ToString() + ", " + move.y.ToString() + " : " + move.tile.ToString() + " C:" + move.calculatedvalue.ToString() + " E:" + move.estimatedvalue.ToString() + " ");
            }
            SELROZA.ZalvaRa.Log(GetStateString());
            SELROZA.ZalvaRa.Log(":End of State String");

            Detangle();
        }
    

			
		/// <summary>
		/// Counts completed lines for both players on the stored board with the opponent's last
		/// move applied, and copies the counts into scores[0] for player 1 and scores[1] for player
		/// 2.
		/// </summary>
		public void SetFinalStateScores()
		{
			AIStateModel forScores = new AIStateModel();
			for (int y = 0; y <= extenty; y++)
			{
				for (int x = 0; x <= extentx; x++)
				{
					forScores.stateBoard[x, y] = simpleGrid[x, y];
				}
			}

			int otherPlayer = (currentPlayer == 2) ? 1 : 2;

			// A pass has no cell to place.
			if (lastMove.pass == false)
			{
				forScores.stateBoard[lastMove.x, lastMove.y] = otherPlayer;
			}

			SetStateScores(forScores);

			scores[0] = forScores.stateScore[0];
			scores[1] = forScores.stateScore[1];
		}

		/// <summary>
		/// Formats both hands as digits grouped by player, for example [(2222)(1222)].
		/// </summary>
		private string piececountreadout(AIStateModel state)
		{
			string thisreadout = string.Empty;
			thisreadout += "[";
			for (int i = 0; i <= 1; i++)
			{
				thisreadout += "(";
				for (int j = 0; j <= 3; j++)
				{
					thisreadout += state.statePieceCount[i, j];
				}
				thisreadout += ")";
			}
			thisreadout += "]";
			return thisreadout;
		}

        /// <summary>
        /// Scores pState from the view of pCurrentPlayer, the side that made its last move, by
        /// trying every reply of the other player with alpha-beta pruning. The depth counts upward
        /// from pDepth and stops once it passes the limit for pCurrentPlayer. Only the top level
        /// reports fractional progress, as children done over children total.
        /// </summary>
        public int negamax(ObjectPool<AIStateModel> NegaStatePool, AIStateModel pState, int pDepth, int pAlpha, int pBeta, int pCurrentPlayer, bool isTopLevel, out decimal progress)
        {
 		
			// Cancellation returns 0 with full progress, so callers unwind quickly.
			if (aiInstruction == WorkingInstruction.ReturnBestNow)
			{
				progress = 1;
				return 0;
			}
			
			Move LastMove = pState.stateLastMove;
            progress = 0;

			bool reachedEnd = false;

			int otherplayer = (pCurrentPlayer == 2) ? 1 : 2;
			// The search ends early when the replying player has no pieces left in hand.
			int otherHandTotal = pState.statePieceCount[otherplayer - 1, 0] + pState.statePieceCount[otherplayer - 1, 1] + pState.statePieceCount[otherplayer - 1, 2] + pState.statePieceCount[otherplayer - 1, 3];
			if (otherHandTotal == 0)
            {
				reachedEnd = true;

			}

			int maxDepth = playerAIDepth[pCurrentPlayer];

			// Leaves are scored by counting lines and then running the heuristic for the side that
			// just moved.
			if ((pDepth > maxDepth) || reachedEnd || aiInstruction == WorkingInstruction.ReturnBestNow) //MaxDepth or Complete
            {
                SetStateScores(pState);
                int H = heuristic(pState, pCurrentPlayer);

                progress = 1;
                return H;
            }
			
            MoveListModel newMoveList = new MoveListModel();

            int[] hands = new int[4];

            for (int i = 0; i <= 3; i++)
            {
                hands[i] = pState.statePieceCount[otherplayer - 1, i];
            }

            // Replies come from the other player's hand, on the board and last move of this state.
            PopulateMoveList(pState.stateBoard, pState.stateLastMove, otherplayer, hands, newMoveList, false);

            decimal childProgress = 0;
            int childIndex = 0;
            int totalCount = newMoveList.Count;
			
			int greed = 0;
			int cruelty = 0;
			int ownNeighbours = 0;
			int nodeBonus = 0;

			// Depth weight is (pDepth / (limit + 1)) squared; depth 2 with limit 4 gives 0.4
			// squared, 0.16, so bonuses grow with depth.
			float multiplierDepth = 1.0f * pDepth / (maxDepth + 1); // Linear dimminishing returns.
			multiplierDepth = multiplierDepth * multiplierDepth; // Actually making it Contour.

			// If this state was reached by a pass, cruelty is a penalty of weight × 100 ×
			// aiCrueltyCoefficient.
			if (LastMove.pass)
            {
                cruelty = -(int)(multiplierDepth * 100 * playerPersonality[pCurrentPlayer].aiCrueltyCoefficient);
            }
            else
            {
                // Three or fewer replies earn (3 - count) × weight × 8 × coefficient; with 1 reply
                // and weight 0.16 that is 2. A reply list holding only a pass earns 300 × weight ×
                // coefficient instead, 48 at weight 0.16.
                if (totalCount <= 3)
                {
                    cruelty = (int)((3 - (float)(totalCount)) * multiplierDepth * _coefficientRestrictionWeight * playerPersonality[pCurrentPlayer].aiCrueltyCoefficient);
                    if (newMoveList[0].pass)
                    {
                        cruelty = (int)(300 * multiplierDepth * playerPersonality[pCurrentPlayer].aiCrueltyCoefficient);
                    }
                }

				// Scans the two-by-two block that starts at the last move, counting own pieces in
				// cells whose column and row both differ from the last move.
				for (int i = Math.Max(0, LastMove.x); i <= Math.Min(extentx, LastMove.x + 1); i++)
				{
					for (int j = Math.Max(0, LastMove.y); j <= Math.Min(extentx, LastMove.y + 1); j++)
					{
						if (i != LastMove.x && j != LastMove.y && pState.stateBoard[i, j] == pCurrentPlayer)
						{
							ownNeighbours++;
						}
					}
				}

				// Cluster bonus is neighbours × weight × 10 × aiClusterPreference.
				nodeBonus += ADJACENTNEG * (int)(ownNeighbours * multiplierDepth * _coefficientClusterWeight * playerPersonality[pCurrentPlayer].aiClusterPreference);


				// Lines are counted only when a neighbour was found; each window starting at the
				// last move whose next two cells are also own pieces adds 250 × weight ×
				// aiGreedCoefficient.
				if (ownNeighbours > 0)
				{
					int linesFromLastMove = 0;
					for (int dir = 0; dir < 4; dir++)
					{
						if (lineStart[LastMove.x, LastMove.y, dir])
						{
							if (pState.stateBoard[LastMove.x + (1 * dInc[dir, 0]), LastMove.y + (1 * dInc[dir, 1])] == pCurrentPlayer
							&&	pState.stateBoard[LastMove.x + (2 * dInc[dir, 0]), LastMove.y + (2 * dInc[dir, 1])] == pCurrentPlayer)
							{ 
								linesFromLastMove += 1;
							}
						}
					}

					greed = (int)(linesFromLastMove * multiplierDepth * _coefficientWeightLine * playerPersonality[pCurrentPlayer].aiGreedCoefficient);
					nodeBonus += greed;
				}
			}
			// nodeBonus is a per-node bonus that is added to every child score after negation,
			// so it shifts this node's result as a whole.
			nodeBonus += CRUELTYMODNEG * cruelty;
			int childValue = 0;
            // Each reply is applied to a pooled copy of this state and searched with the window
            // negated and swapped.
            foreach (Move move in newMoveList)
            {
				// Returning alpha early gives a partial result rather than a full search. Callers
				// tell such results apart from complete ones with the cutShort flag.
				if (aiInstruction == WorkingInstruction.ReturnBestNow || AITimeFraction > 0.95)
				{
					return pAlpha;
				}

                // Pool objects are reused, so every array entry within the extents is overwritten
                // before use.
                AIStateModel newState = NegaStatePool.GetObject();

                childIndex++;

                for (int i = 0; i <= 1; i++)
                {
                    for (int j = 0; j <= 3; j++)
                    {
                        newState.statePieceCount[i, j] = pState.statePieceCount[i, j];
                    }
                }

                for (int y = 0; y <= extenty; y++)
                {
                    for (int x = 0; x <= extentx; x++)
                    {
                        newState.stateBoard[x, y] = pState.stateBoard[x, y];
                    }
                }

                if (move.pass == false)
                {
                    newState.statePieceCount[otherplayer - 1, TileToIndex(move.tile)]--;
                    newState.stateBoard[move.x, move.y] = otherplayer;
                }

                newState.stateLastMove.pass = move.pass;
                newState.stateLastMove.tile = move.tile;
                newState.stateLastMove.x = move.x;
                newState.stateLastMove.y = move.y;
                newState.stateCurrentPlayer = otherplayer;

                // The child scores from the replier's view; negating gives this side's view.
                childValue = RECURSENEG * negamax(NegaStatePool, newState, pDepth + 1, -pBeta, -pAlpha, otherplayer, false, out childProgress);

                // The child state is returned to the pool right after the recursive call, as
                // nothing keeps it.
                NegaStatePool.PutObject(newState);
                childValue += nodeBonus;

                // Beta cutoff returns the child value itself, which can lie outside the window.
                if (childValue >= pBeta)
                {
                    return childValue;
                }
                if (childValue > pAlpha)
                {
                    pAlpha = childValue;
                }

                // Only the top call reports partial progress, such as 2 of 8 replies done giving
                // 0.25.
                if (isTopLevel)
                {
                    progress = (decimal)childIndex / totalCount;
                }
            }

            progress = 1;
            return pAlpha;
        }

		/// <summary>
		/// Maps placed tiles to hand indexes 0 to 3; None gives -1, so callers use it only for
		/// non-pass moves.
		/// </summary>
		public int TileToIndex(TileType tile)
		{
			switch (tile)
			{

				case TileType.Diagonal:
					return 0;

				case TileType.Straight:
					return 1;

				case TileType.Puller:
					return 2;

				case TileType.Pusher:
					return 3;

				case TileType.None:
					return -1;

			}

			// Values outside the switch map to index 0.
			return 0;
		}

		/// <summary>
		/// Counts completed three-in-a-rows for each player, using the windows precomputed in
		/// lineStart. Only cells with owner &gt; 0 are examined, and player p's count goes into
		/// stateScore[p-1].
		/// </summary>
		private void SetStateScores(AIStateModel state)
		{
			state.stateScore[0] = 0;
			state.stateScore[1] = 0;
			
			for (int y = 0; y <= extenty; y++)
			{
				for (int x = 0; x <= extentx; x++)
				{
					int owner = state.stateBoard[x, y];
					if (owner > 0)
					{
						for (int dir = 0; dir < 4; dir++)
						{
							if (lineStart[x, y, dir])
							{
								// Lines are anchored at one end by lineStart, so three in a row
								// counts once; four in a row holds two windows and counts twice.
								if (state.stateBoard[x + (1 * dInc[dir, 0]), y + (1 * dInc[dir, 1])] == owner
								&& state.stateBoard[x + (2 * dInc[dir, 0]), y + (2 * dInc[dir, 1])] == owner)
								{
									state.stateScore[owner - 1]++;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Scores a leaf for pThisPlayer from line counts already set by SetStateScores, piece
		/// counts, control values and end-of-game terms. ReturnBestNow yields 0.
		/// </summary>
		private int heuristic(AIStateModel state, int pThisPlayer)
        {
			if (aiInstruction == WorkingInstruction.ReturnBestNow)
			{
				return 0;
			}

			int otherPlayer = (pThisPlayer == 1) ? 2 : 1;

			int r = 0;

			bool thisPlayerAhead = false;
			bool otherPlayerAhead = false;

			// Line difference times aiPlayStrength × 250; with 2 lines against 1 at strength 1, r
			// starts at 250.
			float lineStrength = playerPersonality[pThisPlayer].aiPlayStrength * _coefficientWeightLine;

			if (pThisPlayer == 1)
			{
				r = (int)Math.Floor(state.stateScore[0] * lineStrength - (state.stateScore[1] * lineStrength));
			}
            else
            {
				r = (int)Math.Floor(state.stateScore[1] * lineStrength - (state.stateScore[0] * lineStrength));
			}

			if (r > 0)
			{
				thisPlayerAhead = true;
			}

			if (r < 0)
			{
				otherPlayerAhead = true;
			}

            // Playing a cell covered by many windows costs control value × 50 × aiCVMultiplier.
            if (state.stateLastMove.pass == false)
            {
				r -= (int)(controlValue[state.stateLastMove.x, state.stateLastMove.y] * _coefficientWeightControl * playerPersonality[pThisPlayer].aiCVMultiplier);
			}

			//Punish Opponent with higher CV
			int myPieces = 0;
			int myCV = 0;
			int otherCV = 0;
			int otherPieces = 0;

			// Counts pieces on the board and their summed control values for each side.
			for (int y = 0; y <= extenty; y++)
			{
				for (int x = 0; x <= extentx; x++)
				{
					if (state.stateBoard[x, y] == pThisPlayer)
					{
						myPieces++;
						myCV += controlValue[x, y];
					}
					else if (state.stateBoard[x, y] == otherPlayer)
					{
						otherPieces++;
						otherCV += controlValue[x, y];
					}
				}
			}

			// Piece difference weighs aiPiecePreference × 2, and control difference weighs 50 ×
			// aiCVMultiplier.
			r += (int)((myPieces - otherPieces) * playerPersonality[pThisPlayer].aiPiecePreference * _coefficientWeightPiece);
			r += (int)((myCV - otherCV) * _coefficientWeightControl * playerPersonality[pThisPlayer].aiCVMultiplier);

			// Eight opposing pieces on the board mark the end of the game: a line lead adds 5000 ×
			// strength, a deficit subtracts it, and a tie subtracts 150 × strength. The lead test
			// uses the line score taken before the other terms.
			if (otherPieces == 8) //game ends
			{
				if (thisPlayerAhead)
				{
					r += (int)(_coefficientWin * playerPersonality[pThisPlayer].aiPlayStrength);
				}
				else if (otherPlayerAhead)
				{
					r -= (int)(_coefficientWin * playerPersonality[pThisPlayer].aiPlayStrength);
				}
				else
				{
					r -= (int)(_coefficientDraw * playerPersonality[pThisPlayer].aiPlayStrength);
				}
			}
			else if (state.statePieceCount[pThisPlayer - 1, 0] > 0 && state.statePieceCount[pThisPlayer - 1, 1] > 0 && state.statePieceCount[pThisPlayer - 1, 2] > 0 && state.statePieceCount[pThisPlayer - 1, 3] > 0)
			{
				// Outside the end of the game, keeping all four tile types in hand adds 25 ×
				// strength.
				r += (int)(playerPersonality[pThisPlayer].aiPlayStrength * _coefficientAllTypesInHand);
			}

			return r;
		}

		void AddTangle(string tag, string message)
        {
        }

        void Detangle()
        {
        }
	}
}
