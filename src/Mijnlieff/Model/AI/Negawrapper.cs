using System;
using System.Threading;

namespace Mijnlieff.Model.AI
{
	/// <summary>
	/// The class to help Negamaxing with multiple parts in different threads.
	/// It encapsulates the work that should be done in a separate thread, and seemlessly integrates
	/// with the .Net thread pool. It allows the returned HV value to be retrieved easily.
	/// It achieves this using callbacks / event system (ThreadPoolCallback function, doneEvent).
	/// It is necessary so that work can be completed externally, but that the multithreaded work
	/// is completed in a thread safe way.
	/// </summary>
	public class Negawrapper
	{
		private int _hv;
		private int _moveIndex;
		private ManualResetEvent _doneEvent;
		private AIModel _parent;

		private AIStateModel _pState;
		private int _pDepth;
		private int _pAlpha;
		private int _pBeta;
		private int _pCurrentPlayer;
		
		public bool finished;
		public bool working;
		public decimal progressfraction;
		public bool cutShort;
		
		public Negawrapper(AIModel parent, AIStateModel pState, int pDepth, int pAlpha, int pBeta, int pCurrentPlayer, int moveIndex, ManualResetEvent doneEvent)
		{
			_moveIndex = moveIndex;
			_doneEvent = doneEvent;
			_parent = parent;
			_pState = pState;
			_pDepth = pDepth;
			_pAlpha = pAlpha;
			_pBeta = pBeta;
			_pCurrentPlayer = pCurrentPlayer;
			finished = false;

			cutShort = false;
		}

		/// <summary>
		/// Each wrapper has its own pool, so its states are not shared with other threads.
		/// </summary>
		private ObjectPool<AIStateModel> NWStatePool = new ObjectPool<AIStateModel>(() => new AIStateModel());

		// Wrapper method for use with thread pool
		public void ThreadPoolCallback(Object threadContext)
		{
			finished = false;
			working = true;
			progressfraction = 0;
			// progressfraction is the out argument, so only the value negamax hands back when it
			// returns is stored here.
			_hv = _parent.negamax(NWStatePool, _pState, _pDepth, _pAlpha, _pBeta, _pCurrentPlayer, true, out progressfraction);
			finished = true;
			// Marks results cut short by a ReturnBestNow instruction.
			if (_parent.AiInstruction == WorkingInstruction.ReturnBestNow)
			{
				cutShort = true;
			}
			working = false;
			progressfraction = 1;
			// Set last so a waiter sees HV and the flags already written.
			_doneEvent.Set();
		}

		public int MoveIndex
		{
			get { return _moveIndex; }
		}
		
		public int HV {
			get { return _hv; }
			set { _hv = value; }
		}
	}
}
