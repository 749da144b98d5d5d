using System;
using System.Drawing;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms;

namespace AlnoLio
{	
	/// <summary>
	/// Recording and playback can run together; traceCmd and traceResponse feed both the reader and
	/// the writer.
	/// </summary>
	public class BWRobot
	{			
		public static BWRobot Default = new BWRobot();
		/// <summary>
		/// Runs of two or more whitespace characters collapse to one space, so spacing differences
		/// do not count as mismatches.
		/// </summary>
		private static Regex NORM_EX = new Regex(@"\s{2,}");

		public event PlaybackProgress OnPlaybackProgress;
		public event PlaybackReady OnPlaybackReady;

		private BWLogWriter _writer;
		private BWLogReader _reader;

		private StringBuilder _cmds = new StringBuilder();
		private BWXmlConfig _config = null;
		private bool _record = false;
		private bool _active = false;
		private bool _play = false;

		public bool IsPlaying
		{
			get{ return _play;}
		}

		public bool IsRecording
		{
			get{ return _record;}
		}

		public bool Active
		{
			get{ return _active;}
			set{ _active = value;}
		}

		public bool Record
		{
			get{return _record;}
			set{_record = value;}
		}

		/// <summary>
		/// Left clicks in the main view, while recording.
		/// </summary>
		private FilterBase _mouse;

		/// <summary>
		/// The sessions' robot log (each command sent, each response received) is handed to
		/// traceCmd and traceResponse; the session thread and the mouse share the writer one at a
		/// time.
		/// </summary>
		public BWRobot()
		{
			BWLog.OnRobotBeginCmdLog += delegate(Guid g, BWCmdEntry cmd) { lock(this) traceCmd(cmd); };
			BWLog.OnRobotEndCmdLog += delegate(Guid g, string res) { lock(this) traceResponse(res); };
			BWLog.changeLogLevel(LogLevel.robot, true);
		}

		public void startRecord(string name)
		{
			if(_writer == null)
			{
				Record = true;
				_writer = new BWLogWriter(name);
				BWController._globalDict["RobotMode"] = "record";
				BWController ctrl = BWSysUtils.getGlobalValue<BWController>("MainController", null);
				// The filter belongs to the view's (UI) thread.
				if(ctrl != null)
					BWSysUtils.uiOp(ctrl.View, delegate()
					{
						if(_mouse == null)
							_mouse = new FilterBase("ROBOT", onMouseDown, PInvoke.WM_LBUTTONDOWN);
						_mouse.start(ctrl.View);
					});
			}
		}

		public void stopRecord()
		{
			if(_writer != null)
			{
				if(_mouse != null)
					_mouse.stop(null);
				Record = false;
				lock(this)
				{
					this._writer.close();
					_writer = null;
				}
				BWController._globalDict.Remove("RobotMode");
			}
		}

		/// <summary>
		/// A click is logged at its place in the view; a click on a widget with server events is
		/// not, as the command it sends is logged (and played back) as a trigger. The click goes on.
		/// </summary>
		private bool onMouseDown(ref Message m)
		{
			Control c = Control.FromHandle(m.HWnd);
			while(c != null && !(c.Tag is BWCtrl))
				c = c.Parent;
			BWController ctrl = BWSysUtils.getGlobalValue<BWController>("MainController", null);
			if(ctrl != null && (c == null || ((BWCtrl)c.Tag)._events == null))
				lock(this) logMouseEvent(ctrl.View.PointToClient(Control.MousePosition));
			return false;
		}

		public void traceCmd(BWCmdEntry cmd)
		{
			if(_reader == null && _writer == null)
				return;
			// _cmds is a shared buffer; formatCmd clears it before writing.
			LogEntryType t = formatCmd(cmd, _cmds);
			string scmd = normalize(_cmds.ToString().Trim());
			if(_reader != null)
				_reader.compareCmd(t, scmd);
			if(_writer != null)
				_writer.logCmd(t, scmd);
		}

		public void logMouseEvent(Point p)
		{
			if(_writer != null)
			{
				LogEntryType t = formatMouseEvent(p, _cmds);
				_writer.logCmd(t, _cmds.ToString());
			}
		}

		public void traceResponse(string res)
		{
			if(_reader == null && _writer == null)
				return;
			string sres = normalize(res);
			if(_reader != null)
				_reader.compareResponse(sres);
			if(_writer != null)
				_writer.logResponse(sres);
		}

		public static string normalize(string str)
		{
			return NORM_EX.Replace(str, " ");
		}

		/// <summary>
		/// Writes "method(a,b,c)" plus a line break, which traceCmd trims. A user's command is a
		/// trigger (playback posts it again); any other is a command that playback waits for.
		/// </summary>
		public static LogEntryType formatCmd(BWCmdEntry cmd, StringBuilder sb)
		{
			sb.Length = 0;
			sb.Append(cmd._method);
			sb.Append('(');
			for(int i = 0; i < cmd._args.Length; i++)
			{
				sb.Append(cmd._args[i]);
				if(i < cmd._args.Length-1)
					sb.Append(',');
			}
			sb.AppendLine(")");
			return (cmd._cmdMode == BWCmdEntry.CmdMode.User) ? LogEntryType.trigger : LogEntryType.command;
		}

		public static LogEntryType formatMouseEvent(Point p, StringBuilder sb)
		{
			sb.Length = 0;
			sb.AppendFormat("{0},{1}", p.X, p.Y);
			return LogEntryType.mouse;
		}
		
		public void preparePlay(string name)
		{
			if(_reader == null)
			{
				_active = true;
				_play = true;
				_reader = new BWLogReader(name, _config);
				_reader.OnPlaybackProgress += new PlaybackProgress(_reader_OnPlaybackProgress);
				_reader.OnPlaybackReady += new PlaybackReady(_reader_OnPlaybackReady);
				BWController._globalDict["RobotMode"] = "play";
			}
		}

		public void play(string name, BWXmlConfig cfg, BWController ctrl)
		{
			this._config = cfg;
			// With a config, the file name comes from its record value, defaulting to "bwrecord",
			// and name is not used.
			this.play((cfg != null) ? cfg.getValue("bwrecord", "record") : name, ctrl);
		}

		/// <summary>
		/// The first entries play under the same lock as the sessions' trace, so a response that
		/// arrives meanwhile waits for them.
		/// </summary>
		public void play(string name, BWController ctrl)
		{
			lock(this)
			{
				if(_reader == null)
					preparePlay(name);
				_reader.play(ctrl);
			}
		}

		/// <summary>
		/// Ends playback early with an empty mismatch list, which also closes the reader.
		/// </summary>
		public void stopPlay()
		{
			if(_reader != null)
			{
				this._reader_OnPlaybackReady(_config, new LogErrorEntry[0]);
			}
		}

		private void _reader_OnPlaybackProgress(BWXmlConfig cfg, int block, int size, int delay)
		{
            if(this.OnPlaybackProgress != null)
				OnPlaybackProgress(cfg, block, size, delay);
		}
		
		/// <summary>
		/// The mode is cleared and the reader closed before handlers run, so they see IsPlaying
		/// false and a new preparePlay can start.
		/// </summary>
		private void _reader_OnPlaybackReady(BWXmlConfig cfg, params LogErrorEntry[] entries)
		{
			BWController._globalDict.Remove("RobotMode");
			_play = false;
			_reader.close();
			_reader = null;
            if(this.OnPlaybackReady != null)
				OnPlaybackReady(cfg, entries);
		}

		public string getFileName(BWXmlConfig ct, string def, string tag)
		{
			string prefix = ct.getAttrValue(String.Empty, "prefix", tag);
			string name = ct.getValue(def, tag);
			if(BWSysUtils.equalsIgnoreCase(prefix, "@datetime"))
			{
				DateTime d = DateTime.Now;
				name = String.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}-{5}", d.Year, d.Month, d.Day, d.Hour, d.Minute, name);
			}
			else if(BWSysUtils.equalsIgnoreCase(prefix, "@index"))
			{
				var files = Directory.GetFiles(".", "*-"+name+"*");
				name = String.Format("{0}-{1}", files.Length, name);
			}
			else
			{
				name = prefix+name;
			}
			return name;
		}

		public bool dumpResult(params LogErrorEntry[] entries)
		{
			// The file name carries the mismatch count, e.g. "bwresult-3.bpr".
			string fnOut = getFileName(_config, "bwresult", "result") +"-"+entries.Length+".bpr";
			FileStream fstr = new FileStream(fnOut, FileMode.Create, FileAccess.Write);
            ZipOutputStream zstr = new ZipOutputStream(fstr);
			StreamWriter swr = new StreamWriter(zstr);
			swr.AutoFlush = true;
			for(int i = 0; i < entries.Length; i++)
			{
				LogErrorEntry e = entries[i];
				ZipEntry ze = new ZipEntry(e._name);
				// The trigger command goes into the entry's extra data as UTF-8 under ZID_TRIGGER.
				if(!String.IsNullOrEmpty(e._triggerCmd))
				{
					ZipExtraData zed = new ZipExtraData();
					byte[] tbuf = System.Text.Encoding.UTF8.GetBytes(e._triggerCmd);
					zed.AddEntry(LogErrorEntry.ZID_TRIGGER, tbuf);
					ze.ExtraData = zed.GetEntryData();
				}
				zstr.PutNextEntry(ze);
				swr.Write(e.format());
			}
			swr.Close();
			return true;
		}
	}
}
