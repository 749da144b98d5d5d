using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// The context of one dispatched reply: the controls and elements that its commands changed are
	/// collected and invalidated once at the end, and commands that are made on the dispatching
	/// thread while the reply is applied wait until it has been dispatched.
	/// </summary>
	public class BWResponseContext
	{
		private static readonly object LOCK = new object();
		private static readonly List<BWResponseContext> _active = new List<BWResponseContext>();
		private static long _nextID = 0;
		private static readonly BWResponseContext NONE = new BWResponseContext();

		/// <summary>
		/// The contexts that this thread began and has not ended; a thread applies one reply at a
		/// time, so a new one ends those that a failed dispatch left behind.
		/// </summary>
		[ThreadStatic] private static Stack<BWResponseContext> _mine;

		/// <summary>
		/// The context of the reply that this thread dispatches; on another thread (a command method
		/// that the UI thread runs) one that invalidates at once.
		/// </summary>
		public static BWResponseContext Current
		{
			get { return _mine != null && _mine.Count > 0 ? _mine.Peek() : NONE; }
		}

		/// <summary>
		/// The id of the reply that this thread is dispatching, or 0.
		/// </summary>
		internal static long CurrentID
		{
			get { return _mine != null && _mine.Count > 0 && !_mine.Peek()._dispatched ? _mine.Peek()._id : 0; }
		}

		private long _id;
		private bool _dispatched;
		private BWController _controller;
		private readonly List<Control> _invalid = new List<Control>();

		public static BWResponseContext begin(BWController c)
		{
			BWResponseContext ctx = new BWResponseContext();
			ctx._controller = c;
			ctx._id = Interlocked.Increment(ref _nextID);
			if (_mine == null) _mine = new Stack<BWResponseContext>();
			lock (LOCK)
			{
				while (_mine.Count > 0) _active.Remove(_mine.Pop());
				_active.Add(ctx);
			}
			_mine.Push(ctx);
			return ctx;
		}

		/// <summary>
		/// Every command of the reply has been applied.
		/// </summary>
		public static void dispatched()
		{
			if (_mine != null && _mine.Count > 0) _mine.Peek()._dispatched = true;
		}

		/// <summary>
		/// Closes the context and invalidates what its commands changed.
		/// </summary>
		public static void end()
		{
			if (_mine == null || _mine.Count == 0) return;
			BWResponseContext ctx = _mine.Pop();
			ctx._dispatched = true;
			lock (LOCK) _active.Remove(ctx);
			foreach (Control c in ctx._invalid) invalidate(c);
		}

		/// <summary>
		/// True while the reply during whose dispatch the command was made is still being applied.
		/// </summary>
		public static bool requiresDispatched(BWCmdEntry cmd)
		{
			if (cmd._dispatchCtxID == 0) return false;
			lock (LOCK) return _active.Exists(c => c._id == cmd._dispatchCtxID && !c._dispatched);
		}

		public void pushInvalidate(Control c)
		{
			if (c == null) return;
			if (this == NONE) invalidate(c);
			else lock (_invalid) { if (!_invalid.Contains(c)) _invalid.Add(c); }
		}

		public void pushInvalidate(BWElement e)
		{
			if (e != null) pushInvalidate(e._ctrl);
		}

		private static void invalidate(Control c)
		{
			if (c.IsDisposed) return;
			if (c.InvokeRequired) c.BeginInvoke((MethodInvoker)delegate { if (!c.IsDisposed) c.Invalidate(true); });
			else c.Invalidate(true);
		}
	}
}
