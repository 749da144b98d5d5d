using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// The context of one dispatched reply: the controls and elements that its commands changed are
	/// collected and invalidated once at the end, and commands that widgets post while the reply is
	/// applied wait until it has been dispatched.
	/// </summary>
	public class BWResponseContext
	{
		private static readonly object LOCK = new object();
		private static readonly Stack<BWResponseContext> _stack = new Stack<BWResponseContext>();
		private static readonly HashSet<long> _undispatched = new HashSet<long>();
		private static long _nextID = 0;
		private static readonly BWResponseContext NONE = new BWResponseContext();

		public static BWResponseContext Current
		{
			get { lock (LOCK) { return _stack.Count > 0 ? _stack.Peek() : NONE; } }
		}

		/// <summary>
		/// The id of the reply being dispatched, or 0 outside of a dispatch.
		/// </summary>
		internal static long CurrentID
		{
			get { lock (LOCK) { return _stack.Count > 0 && _undispatched.Contains(_stack.Peek()._id) ? _stack.Peek()._id : 0; } }
		}

		private long _id;
		private BWController _controller;
		private readonly List<Control> _invalid = new List<Control>();

		public static BWResponseContext begin(BWController c)
		{
			BWResponseContext ctx = new BWResponseContext();
			ctx._controller = c;
			lock (LOCK)
			{
				ctx._id = Interlocked.Increment(ref _nextID);
				_stack.Push(ctx);
				_undispatched.Add(ctx._id);
			}
			return ctx;
		}

		/// <summary>
		/// Every command of the reply has been applied.
		/// </summary>
		public static void dispatched()
		{
			lock (LOCK)
			{
				if (_stack.Count > 0) _undispatched.Remove(_stack.Peek()._id);
			}
		}

		/// <summary>
		/// Closes the context and invalidates what its commands changed.
		/// </summary>
		public static void end()
		{
			BWResponseContext ctx;
			lock (LOCK)
			{
				if (_stack.Count == 0) return;
				ctx = _stack.Pop();
				_undispatched.Remove(ctx._id);
			}
			foreach (Control c in ctx._invalid) invalidate(c);
		}

		/// <summary>
		/// True while the reply during whose dispatch the command was made is still being applied.
		/// </summary>
		public static bool requiresDispatched(BWCmdEntry cmd)
		{
			lock (LOCK) { return cmd._dispatchCtxID != 0 && _undispatched.Contains(cmd._dispatchCtxID); }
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
