using System;
using System.Collections.Generic;

namespace AlnoLio
{
	public class BWController
	{
		public static Dictionary<string, object> _globalDict = new Dictionary<string, object>();

		public BWControllerUIIfc UIController { get; protected set; }
		public BWControllerView View { get; protected set; }
		public BWSession MainSession { get; protected set; }
		public BWSession CurrentSession { get; protected set; }
		public DialogContainer DlgContainer { get; protected set; }

		public BWSession getSessionByGlobalID(int gsid) { throw new NotImplementedException(); }
		public bool selectSession(BWSession s) { throw new NotImplementedException(); }
	}
}
