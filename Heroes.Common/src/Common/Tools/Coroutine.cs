using System.Collections;
using System.Collections.Generic;

namespace Heroes.Common.Tools
{
	/// <summary>
	/// Runs an IEnumerator routine step by step without an engine. A yielded IEnumerator runs as a
	/// nested routine, and its caller goes on when it ends. Any other yielded value, null included,
	/// ends the current step and is returned by Process.
	/// </summary>
	public class Coroutine
	{
		private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();

		public Coroutine(IEnumerator routine)
		{
			_routines.Push(routine);
		}

		public bool IsFinished
		{
			get { return _routines.Count == 0; }
		}

		/// <summary>
		/// Runs the routine to its next yielded value that is not an IEnumerator and returns it, or
		/// returns null when the routine has ended. An exception from the routine ends it and is
		/// passed on.
		/// </summary>
		public object Process()
		{
			try
			{
				while (_routines.Count > 0)
				{
					IEnumerator routine = _routines.Peek();
					if (!routine.MoveNext())
					{
						_routines.Pop();
						continue;
					}

					IEnumerator nested = routine.Current as IEnumerator;
					if (nested == null)
					{
						return routine.Current;
					}
					_routines.Push(nested);
				}
				return null;
			}
			catch
			{
				_routines.Clear();
				throw;
			}
		}
	}
}
