using System;
using System.Collections.Generic;

namespace RENVATRA
{
	/// <summary>
	/// index is -1 only while the history is empty. Otherwise it points at the current state.
	/// </summary>
	public sealed class UndoHistory<T> : IEnumerable<T>
	{
		private List<T> history = new List<T>();

		private int index = -1;
		public int Index
		{
			get
			{
				return index;
			}
		}

		private int? limit = null;
		public int? Limit
		{
			get
			{
				return limit;
			}
			set
			{
				limit = value;
				EnforceLimit();
			}
		}
		private void EnforceLimit()
		{
			if( limit == null )
				return;
			// Drops the oldest states first and moves index down with them, so it keeps pointing
			// at the same state. Once the current state is the oldest, redo states are dropped from the end.
			while( history.Count > limit.Value )
			{
				if( index == 0 && history.Count > 1 )
					history.RemoveAt( history.Count - 1 );
				else
				{
					history.RemoveAt( 0 );
					--index;
				}
			}
		}

		public int Count
		{
			get
			{
				return history.Count;
			}
		}
		public T Current
		{
			get
			{
				if( index < 0 )
					return default(T);

				return history[index];
			}
		}
		public bool CanUndo
		{
			get
			{
				// The first entry is the base state and cannot be undone.
				return index > 0;
			}
		}
		public bool CanRedo
		{
			get
			{
				return index >= 0 && index < history.Count - 1;
			}
		}

		/// <summary>
		/// Clear all undo history.
		/// </summary>
		/// <param name="initialState">The state that becomes the only entry of the history.</param>
		public void Reset( T initialState )
		{
			history.Clear();
			index = 0;
			history.Add( initialState );
		}

		/// <summary>
		/// Add the specified state to the undo stack.  The current undo history is truncated at the current point.
		/// </summary>
		public void Do( T state )
		{
			// The first Do on an empty history acts as Reset, so that state becomes the base.
			if( index == -1 )
			{
				Reset( state );
				return;
			}
			// States after the current one are discarded before appending. With A,B,C at index 1,
			// Do(D) leaves A,B,D at index 2.
			++index;
			while( index < history.Count )
				history.RemoveAt( index );
			history.Add( state );
			EnforceLimit();
		}

		/// <summary>
		/// Step one state back in the history, returning whatever state is encountered.
		/// </summary>
		public T Undo()
		{
			if( !CanUndo )
				throw new Exception( "Undo not permitted." );

			--index;
			return Current;
		}

		/// <summary>
		/// Find out what state will be reached if UNDO is called, without changing the position in the history.
		/// </summary>
		public T UndoPreview()
		{
			if( !CanUndo )
				throw new Exception( "Undo not permitted." );

			return history[index - 1];
		}

		/// <summary>
		/// Step one state forward in the history, returning whatever state is encountered.
		/// </summary>
		public T Redo()
		{
			if( !CanRedo )
				throw new Exception( "Redo not permitted." );

			++index;
			return Current;
		}

		/// <summary>
		/// Find out what state will be reached if REDO is called, without changing the position in the history.
		/// </summary>
		public T RedoPreview()
		{
			if( !CanRedo )
				throw new Exception( "Redo not permitted." );

			return history[index + 1];
		}

		#region IEnumerable<T> Members

		/// <summary>
		/// Enumerates from the oldest state, including states still reachable by Redo.
		/// </summary>
		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return history.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return history.GetEnumerator();
		}

		#endregion
	}
}
