using System;
using System.Collections.Generic;

namespace AlnoLio
{

	/// <summary>
	/// this class filters events. so we can have up and down streams and dont have to find out
	/// what the users did manualy in npa httpevent or so.
	/// </summary>
	public class BWEventFilter
	{
		private List<BWEvent> evtSkipList = null;

		/// <summary>
		/// checks whether an event (e) should be considered or not
		/// </summary>
		/// <returns>return false .. skip/ignore the event</returns>
		public bool checkSkipEvt(BWEvent e)
		{
			// Each registered event is skipped once and then forgotten, so the next equal event
			// passes.
			if( evtSkipList != null && evtSkipList.Contains( e ) )
			{
				evtSkipList.Remove( e );
				return false;
			}
			return true;
		}

		public void add(BWEvent e)
		{
			if( evtSkipList == null )
				evtSkipList = new List<BWEvent>();
			// Duplicates are not added, so adding twice still skips only once.
			if( ! evtSkipList.Contains( e ) )
				evtSkipList.Add( e );
		}
	}
}
