/*
 * Static hub that routes log output to subscribed handlers. The mask _logLevel selects what is
 * logged, and each method checks both the mask and whether a handler is attached before formatting
 * anything, returning true only when it delivered. Command logging pairs a begin call, which
 * returns a Guid (Guid.Empty when nothing is logged), with an end call that takes that Guid back.
 * Begin calls reset the per-response error count that error() raises and endResponse reports.
 * initFileLog connects the handlers to a debug file, and session and process changes are stored so
 * that later subscribers get the current value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using BWXmlRpcClient;


namespace AlnoLio
{
  public class BWLog  {
		private static BWSession _currentSession = null;

		private static BWPrcInfo _currentProcess = null;

		public static event LogEventDelegate OnLogEvent;
		public static event NotifyEventDelegate OnNotifyEvent;
		public static event LogEventCmdDelegate OnCmdLogEvent;

		// include Process information
		public static event LogBeginCmdDelegate OnCmdBeginLog;
		public static event LogEndCmdDelegate OnCmdEndLog;

		public static event LogRobotBeginCmdDelegate OnRobotBeginCmdLog;
		public static event LogRobotEndCmdDelegate OnRobotEndCmdLog;

		public static event LogBeginCUDelegate OnCUBeginLog;
		public static event LogEndCUDelegate OnCUEndLog;
		public static event LogCmdLevelDelegate OnCmdLevelChange;

		private static event LogSessionChangeDelegate OnSessionChangeProxy;
		public static event LogSessionChangeDelegate OnSessionChange {
			add { 
				OnSessionChangeProxy += value;
				// A new subscriber is called at once with the current session, which may still be
				// null.
				value(_currentSession);
			}
			remove { OnSessionChangeProxy -= value; }
		}
		private static event LogProcessChangeDelegate OnProcessChangeProxy;
		public static event LogProcessChangeDelegate OnProcessChange {
			add { 
				OnProcessChangeProxy += value;
				// As with sessions, the subscriber immediately receives the current process,
				// possibly null.
				value(_currentProcess);
			}
			remove { OnProcessChangeProxy -= value; }
		}
		
		
		/// <summary>
		/// Bit mask; a level counts as on only when all of its bits are set.
		/// </summary>
		private static LogLevel _logLevel = LogLevel.none;

		// comet method name
		public static string MTH_COMET = "longPoll";

		private static object LOG_SYNC = new object();

		/// <summary>
		/// Errors since the last beginResponse; error() raises it whether or not the error is
		/// logged.
		/// </summary>
		private static int _responseErrors = 0;
		private static string FATAL_LOGFILE = Path.Combine (BWRuntime.LogDir, "BWFatal.log");

		public static void	cmdLevelChange (Guid g, int level) {
			if (OnCmdLevelChange != null)
				OnCmdLevelChange (g, level);
		}

		public static void beginResponse() {
			_responseErrors = 0;
		}

		public static void endResponse () {
			// dispatch for the bundle
			if (OnNotifyEvent != null) {
				// With errors the message reads "2 Error(s) in response [time]"; with none, an
				// empty message is still sent at error level.
				OnNotifyEvent (LogLevel.error, _responseErrors > 0 ? 
					string.Format ("{0} Error(s) in response [{1}]", _responseErrors, DateTime.Now) : string.Empty, 
					string.Empty);
				// Reset only when a notify subscriber exists; otherwise the count runs on until
				// the next beginResponse.
				_responseErrors = 0;
			}
		}

		public static bool hasLogLevel (LogLevel l) {
			// Example: with error and warning in the mask, hasLogLevel(warning) is true, but
			// nothing is enabled while OnLogEvent has no subscriber.
			return OnLogEvent != null && (_logLevel & l) == l;
		}

		// disable cmd log for better performance
		public static bool hasCmdLogLevel (LogLevel l) {
			// True if any cmd subscriber exists, so callers check each event before invoking it.
			return (OnCmdLogEvent != null || OnCmdBeginLog != null || OnCUBeginLog != null) && (_logLevel & l) == l;
		}

		public static void changeLogLevel (string lvl, bool set) {
			// An unparsable name falls back to LogLevel.none.
			changeLogLevel (BWSysUtils.parseEnum<LogLevel>(lvl, LogLevel.none), set);
		}

		public static void changeLogLevel (LogLevel lvl, bool set) {
			// Setting ORs the bits in and clearing removes them, so other levels keep their state.
			if (set)
				_logLevel |= lvl;
			else
				_logLevel &= ~lvl;
		}
		
		public static bool logHttpRequest (WebRequest req) {
			if (hasLogLevel (LogLevel.http)) {
				String hdr = String.Format ("[REQ] {0}: {1}\n", req.Method, req.RequestUri);
				OnLogEvent (LogLevel.http, hdr);
				return true;
			}
			return false;
		}

		public static bool logHttpResponse (WebResponse res) {
			if (hasLogLevel (LogLevel.http)) {
				String hdr = String.Format ("[RES] {0} {1} {2}\n", res.ResponseUri, res.ContentType, res.ContentLength);
				OnLogEvent (LogLevel.http, hdr);
				return true;
			}
			return false;
		}

		// session XmlRpc
		public static Guid beginCmdLog(DateTime tSent, string cmd, params object[] args) {
			return beginCmdLog (Guid.Empty, tSent, cmd, args);
		}

		public static Guid beginCmdLog(Guid gRef, DateTime tSent, string cmd, params object[] args) {
			if (hasCmdLogLevel (LogLevel.bml)) {
				beginResponse ();
				// A caller-supplied Guid is reused so related entries share an id; this value is
				// what endCmdLog expects back.
				Guid g = gRef != Guid.Empty ? gRef : Guid.NewGuid ();
				if (OnCmdBeginLog != null)
					OnCmdBeginLog (g, cmd, tSent, args);
				return g;
			}
			return Guid.Empty;
		}

		//
		// Robot Begin - end log - LogLevel.robot
		//
		public static Guid	beginRobotCmdLog (Guid gRef, BWCmdEntry cmd) {
			// Unlike hasCmdLogLevel, any robot bit is enough and no other subscriber is needed.
			if (OnRobotBeginCmdLog != null && (_logLevel & LogLevel.robot) > 0) {
				Guid g = gRef != Guid.Empty ? gRef : Guid.NewGuid ();
				OnRobotBeginCmdLog (g, cmd);
				return g;
			}
			return Guid.Empty;
		}

		public static bool	endRobotCmdLog(Guid g, string response) {
			if (OnRobotEndCmdLog != null && (_logLevel & LogLevel.robot) > 0) {
				OnRobotEndCmdLog (g, response);
				return true;
			}
			return false;
		}

		public static Guid beginCmdBundleLog (Guid gRef, DateTime tSent, List<CmdStruct> cmds) {
			if (hasCmdLogLevel (LogLevel.bml)) {
				beginResponse ();
				Guid g = gRef != Guid.Empty ? gRef : Guid.NewGuid ();
				int i = 0;
				if (OnCmdBeginLog != null)
					foreach (CmdStruct c in cmds)
						OnCmdBeginLog (g, string.Format("Bundle[{0}] - ", i++) +  c.Method, tSent, c.Args);
				return g;
			}
			return Guid.Empty;
		}

		public static bool	endCmdLog(Guid g, string response, int ratio, DateTime tArrived, DateTime tDecoded) {
			if (hasCmdLogLevel (LogLevel.bml)) {
				// The end time is taken here, before any handler runs.
				DateTime tEnd = DateTime.Now;		// at this point
				if (OnCmdEndLog != null)
					OnCmdEndLog (Guid.Empty, g, response, tArrived, tDecoded, tEnd, ratio);
				endResponse ();
				return true;
			}
			return false;
		}

		public static bool	beginCULog(BWCmdUnit cu) {
      // Comet method names match MTH_COMET ignoring case; without the comet level such units are
      // not logged at all, even with bml on.
      if (!hasCmdLogLevel (LogLevel.comet)){
        if (cu._cmd.Method.Equals(MTH_COMET, StringComparison.CurrentCultureIgnoreCase))
				  return false;
			}

			if (hasCmdLogLevel (LogLevel.bml)) {
				beginResponse ();
				if (OnCUBeginLog != null)
					OnCUBeginLog(cu);
				if (OnCmdBeginLog != null) {
					string s = cu._cmd.Method;
					if (s.Equals(MTH_COMET, StringComparison.CurrentCultureIgnoreCase))
						s = "<-COMET";		// write differently
					OnCmdBeginLog(cu.Id, s, cu._tCreate, cu._cmd.Args);
				}
				return true;
			}	
			return false;
		}

		public static bool	endCULog(BWCmdUnit cu, string response) {
      if (!hasCmdLogLevel (LogLevel.comet)){
				if (cu._cmd.Method.Equals(MTH_COMET, StringComparison.CurrentCultureIgnoreCase))
					return false;
			}
			if (hasCmdLogLevel (LogLevel.bml)) {
				if (OnCUEndLog != null)
					OnCUEndLog(cu, response);
				if (OnCmdEndLog != null)
					OnCmdEndLog(Guid.Empty, cu.Id, response, cu._tEndCall, cu._tBeginDispatch, cu._tEndDispatch, cu._ratio);
				endResponse ();
				return true;
			}
			return false;
		}

		//
		// Comet Begin - end log - LogLevel.comet
		//
		public static Guid	beginCometLog(DateTime tArrived) {
			if (hasCmdLogLevel (LogLevel.comet)) {
				beginResponse ();
				Guid g = Guid.NewGuid ();
				if (OnCmdBeginLog != null)
					OnCmdBeginLog (g, "<-COMET", tArrived);
				return g;
			}
			return Guid.Empty;
		}

		public static bool	endCometLog (Guid gRef, Guid g, string response, int ratio, DateTime tArrived) {
			if (hasCmdLogLevel (LogLevel.comet)) {
				DateTime tEnd = DateTime.Now;		// at this point
				try {
					if (OnCmdEndLog != null)
						OnCmdEndLog (gRef, g, response, tArrived, tArrived, tEnd, ratio);
					endResponse ();
					return true;
				}
				catch (Exception x) {
					warning ("Bad comet end log", x);
				}
			}
			return false;
		}

		//
		// Log in 'bml' format
		//
		public static bool	logBML(string cmd, string response, int ratio, DateTime t1, DateTime t2, DateTime t3, params object[] args) {
			if (hasCmdLogLevel (LogLevel.bml)) {
				DateTime t4 = DateTime.Now; // at this point
				// The response is pretty-printed whenever bml is on, even with no OnCmdLogEvent
				// subscriber.
				string pp = XMLUtils.prettyPrint (response);
				if (OnCmdLogEvent != null)
					OnCmdLogEvent (LogLevel.bml, t1, response.Length, ratio, t2-t1, t3-t2, t4-t3, cmd, args, pp);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The low level logging procedure 
		/// </summary>
		/// <param name="msg">Message to be logged</param>
		public static bool log(LogLevel lvl, string msg) {
			if (hasLogLevel (lvl)) {
				OnLogEvent (lvl, msg);
				return true;
			}
			return false;
		}

		public static bool dbg(string msg) {
			return log (LogLevel.debug, msg);
		}
		
		public static void toFile(string name, params string[] msg) {
		}

		public static bool warning(string msg, Exception x = null) {
			if (hasLogLevel (LogLevel.warning)) {
				string s = BWSysUtils.unwindException(x, msg);
				string et = string.Format ("\n\n[WARNING]({0}) {1}", DateTime.Now, s);
				OnLogEvent (LogLevel.warning, et);
				return true;
			}
			return false;
		}

		public static bool	error(string msg, Exception x = null) {
			// Counted before the level check so the response summary includes errors that were not
			// logged.
			_responseErrors++;
			if (hasLogLevel (LogLevel.error)) {
				string s = BWSysUtils.unwindException(x, msg);
				string et = string.Format ("\n\n[ERROR]({0}) {1}", DateTime.Now, s);
				OnLogEvent (LogLevel.error, et);
				return true;
			}
			return false;
		}

		public static void	fatalError(string msg, Exception x) {
			string s = BWSysUtils.unwindException(x, msg);
			string et = string.Format ("\n\n[FATAL]({0}) {1}", DateTime.Now, s);
			// Written regardless of level and subscribers; AppendAllText creates the file if it is
			// missing.
			File.AppendAllText(FATAL_LOGFILE, et);
		}

		/// <summary>
		/// The lock keeps concurrent callers from interleaving lines in the file.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void dbgFileLog (string msg, Exception x = null) {
			// The path is read on every call, and an empty path turns the file log off.
			string path = BWSubsys.Default.getValue ("", "debug", "pathname");
			if (!string.IsNullOrEmpty(path)) {
				string s = BWSysUtils.unwindException(x, msg);
				string line = string.Format("[DEBUG]({0}) {1}", DateTime.Now, s);
				using (var fs = new FileStream(path, FileMode.Append, FileAccess.Write)) {
					StreamWriter writer = new StreamWriter(fs);
					writer.WriteLine(line);     
					writer.Flush();
					writer.Close();
				}
			}
		}

		/// <summary>
		/// The debug file log (Subsys debug/pathname) with the levels that debug/loglevel names,
		/// e.g. "error,warning,bml": it takes the messages, each command sent, and each command
		/// unit answered with its response and timings (total, client, network, server; then each
		/// cmd_ method as target,method,lookup ms,run ms).
		/// </summary>
		public static void initFileLog () {
			string lvl = BWSubsys.Default.getValue ("", "debug", "loglevel");
			// Both loglevel and pathname must be set, or no level is enabled and no handler
			// subscribed.
			if (lvl.Length == 0 || string.IsNullOrEmpty (BWSubsys.Default.getValue ("", "debug", "pathname")))
				return;
			foreach (string l in lvl.Split (','))
				changeLogLevel (l.Trim (), true);
			// Subscribing to OnLogEvent is what lets hasLogLevel return true; each call of this
			// method adds another set of handlers.
			OnLogEvent += (l, msg) => dbgFileLog (msg);
			OnCmdBeginLog += (g, cmd, t, args) => dbgFileLog (string.Format ("[CMD {0}] {1}({2})", g, cmd, args == null ? "" : string.Join (",", args)));
			OnCUEndLog += (cu, res) => dbgFileLog (string.Format ("[RES {0}] {1} methods: {2}\n{3}", cu.Id, cu,
				cu.MthProfiles == null ? "" : string.Join ("#", cu.MthProfiles.ConvertAll (p => p.serializeBIntern ())), res));
		}

		public static void	sessionChange (BWSession s) {
			// Stored first so a subscriber added later still gets this value.
			_currentSession = s;
			if (OnSessionChangeProxy != null)
				OnSessionChangeProxy (s);
		}

		public static void	processChange (BWPrcInfo p) {
			_currentProcess = p;
			if (OnProcessChangeProxy != null)
				OnProcessChangeProxy (p);
		}
  }
}
