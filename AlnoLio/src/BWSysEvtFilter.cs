using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// Summary description for BWSysEvtFilter.
	/// </summary>
	public class BWSysEvtFilter
	{
	    private BWEventCollection _col;

	    private BWCtrl _bc;

	    private string[] _sysEvtNames;

		public static BWSysEvtFilter apply(BWCtrl bc, params string[] sysEvtNames)
		{
			return new BWSysEvtFilter(bc._events, bc, sysEvtNames);				
		}

		/// <summary>
		/// With active false the delegate runs unfiltered; otherwise system events are held until
		/// it returns. If it throws, dispose still runs, so events resume and the flag is cleared.
		/// </summary>
		public static void filter(bool active, BWCtrl bc, MethodInvoker d, params string[] sysEvtNames)
		{
			if(!active)
			{
				d.DynamicInvoke();
				return;
			}

			BWSysEvtFilter f = new BWSysEvtFilter(bc._events, bc, sysEvtNames);
			try
			{
				d.DynamicInvoke();
			}
			finally
			{
				f.dispose();
			}
		}

		public BWSysEvtFilter(BWEventCollection col, BWCtrl bc, params string[] sysEvtNames)
		{
			_col = col;
			_bc = bc;
            if (bc != null)
                bc._inEvtFilter = true;
			_sysEvtNames = sysEvtNames;

			if(col != null)
				col.deferSysEvents(bc, sysEvtNames);
		}

		/// <summary>
		/// Resumes the same names that were deferred, then drops references so a second call does
		/// nothing.
		/// </summary>
		public void dispose()
		{
			if(_col != null)
				_col.resumeSysEvents(_bc, _sysEvtNames);
            if (_bc != null)
                _bc._inEvtFilter = false;
			_col = null;
			_bc = null;
		}

	}
}
