using System;

namespace AlnoLio
{
	public class BWEventProcessor
	{
		protected BWSession _session;

		public BWEventProcessor(BWSession s) { _session = s; }

		public object processMethod(object sender, BWMethod m, bool blocking, params object[] args) { throw new NotImplementedException(); }
		public object processScriptFunc(BWCtrl c, string name, object[] args) { throw new NotImplementedException(); }
		public bool spawnSlaveSession(BWSession s, string hostUri, string method, params object[] args) { throw new NotImplementedException(); }
		public object process(object sender, EventType t, string target, int timeout, bool blocking, string method, params object[] args) { throw new NotImplementedException(); }
	}
}
