/*
 * Replays a recorded .bra zip archive against a live session. Each entry is one step with its id,
 * type and delay in its extra data. continuePlay posts trigger steps to the session queue, replays
 * mouse clicks and stops at the first other step, which it keeps in _current. compareEntry checks
 * each logged command or response against _current, records mismatches and resumes playback, and
 * the end of the archive fires OnPlaybackReady with the mismatches.
 */
using System;
using System.Drawing;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace AlnoLio
{
	/// <summary>
	/// One mismatch: the entry name, the first differing character (-1 when the types differed),
	/// the recorded text, the current text and the trigger command in effect.
	/// </summary>
	public class LogErrorEntry
	{
		//static 
		public const int ZID_TRIGGER = 1001;

		//decl
		public string _name;
		public int _pos;
		public string _corg;
		public string _ccur;
		public string _triggerCmd;
		
		//impl
		public LogErrorEntry(string name)
		{
			_name = name;
		}

		public LogErrorEntry(string name, int pos, string co, string cc, string tc)
		{
			_name = name;
			_pos = pos;
			_corg = co;
			_ccur = cc;
			_triggerCmd = (tc != null) ? tc : String.Empty;
		}

		public string format()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("### Bad record: {0} pos: {1} trigger: {2} ###", _name, _pos, _triggerCmd).AppendLine();
			sb.AppendLine("<<<");
			sb.AppendLine(_corg);
			sb.AppendLine("===");
			sb.AppendLine(_ccur);
			sb.AppendLine(">>>");
			return sb.ToString();
		}
	}

	/// <summary>
	/// Step metadata kept in a zip entry's extra data under tag 1000 as three little-endian ints:
	/// id, type and delay.
	/// </summary>
	public class LogEntry
	{
		public int _id;
		public int _delay;
		public LogEntryType _type;
		public ZipEntry _entry;

		public LogEntry(ZipEntry e, int id, LogEntryType t, int delay)
		{
			_entry = e;
			_id = id ;
			_type = t;
			_delay = delay;
			writeTo(e);
        }

		public LogEntry(ZipEntry e)
		{
			_entry = e;
			readFrom(e);
		}


		public void readFrom(ZipEntry e)
		{
			ZipExtraData zed = new ZipExtraData(e.ExtraData);
			if(zed.Find(1000))
			{
				_id = zed.ReadInt();
				_type = (LogEntryType)zed.ReadInt();
				_delay = zed.ReadInt();
			}
		}

		public void writeTo(ZipEntry e)
		{
			ZipExtraData zed = new ZipExtraData();
            zed.StartNewEntry();
			zed.AddLeInt(_id);
			zed.AddLeInt((int)_type);
			zed.AddLeInt(_delay);
			zed.AddNewEntry(1000);
			e.ExtraData = zed.GetEntryData();
		}
	}

	public class BWLogReader
	{
		/// <summary>
		/// Bit flags from the logLevel setting: Errors reports type mismatches, Diffs reports text
		/// differences, and 3 enables both.
		/// </summary>
		enum LogLevel : int
		{
			None = 0x0,
			Errors = 0x1,
			Diffs = 0x2,
		}

		public event PlaybackProgress OnPlaybackProgress;
		public event PlaybackReady OnPlaybackReady;

		private FileStream _f;
		private ZipInputStream _zis;
		private StreamReader _sr;
		private LogEntry _current;
		private BWController _ctrl;
		private int _curBlock = 0;
		private int _numBlocks = 0;
		private bool _realTime = true;
		private LogLevel _logLevel = LogLevel.None;
		private BWXmlConfig _config = null;
		private BWDOMFilter _filter = null;
		private System.Collections.Generic.List<LogErrorEntry> _checkEntries = new System.Collections.Generic.List<LogErrorEntry>();
		private DateTime _tTime = DateTime.MinValue;
		private string _currentTrigger;

		public BWLogReader(string file, BWXmlConfig cfg)
		{
			_config = cfg;
			if(_config != null)
			{
				string[] tags;
				XMLUtils.trySelectNodeVals(_config.DocElement, out tags, "filter", "tag");
				_filter = new BWDOMFilter(tags);
				_realTime = _config.getValue(true, "realtime");
				_logLevel = XMLUtils.parseEnumVal<LogLevel>(XMLUtils.selectNode(_config.DocElement, "logLevel"));
			}
			// ZipFile only counts the entries for progress reports; the file is then reopened as a
			// stream for sequential reading.
			string fnBRA = file +".bra";
			ZipFile zf = new ZipFile(fnBRA);
			_numBlocks = (int)zf.Count;
			zf.Close();
			this._f = new FileStream(fnBRA, FileMode.Open, FileAccess.Read);
            this._zis = new ZipInputStream(_f);
			this._sr = new StreamReader(_zis);
			_tTime = DateTime.Now;
		}

		public bool compareEntry(LogEntryType t, string data, out LogErrorEntry check)
		{
			check = null;
			// With no step pending, before play or after the end, every input passes.
			if(_current == null) return true;
			else if(t == LogEntryType.trigger)
			{
				// A trigger logged by the session is the replay of the trigger step just posted,
				// so it is not compared; nextEntry only advances _current, without playing the
				// step it reaches.
				nextEntry();
				return true;
			}
			Console.WriteLine("CompareEntry: {0} <-> {1}", t, _current._type);
			string curData = getEntryData();
			if(_current._type == t)
			{
				// Text is compared only with the Diffs bit set. A raw difference is checked again
				// on the filtered texts, and only a difference that survives filtering is
				// recorded, at its filtered position.
				if((_logLevel & LogLevel.Diffs) == LogLevel.Diffs)
				{
					int pos = compare(curData, data);
					if(pos > -1)
					{
						if(_filter != null)
						{
							string flt1 = _filter.applyTo(curData);
							string flt2 = _filter.applyTo(data);
							pos = compare(flt1, flt2);
						}
						if(pos > -1)
						{
							check = new LogErrorEntry(_current._entry.Name, pos, curData, data, _currentTrigger);
						}
					}
				}
			}
			else if(((_logLevel & LogLevel.Errors) == LogLevel.Errors))
			{
				Console.WriteLine("CompareEntry type mismatch: " + _current._entry.Name +" " + data);
				check = new LogErrorEntry(_current._entry.Name, -1, curData, data, _currentTrigger);
			}
			if(check != null)
			{
				_checkEntries.Add(check);
			}
			// Every compared step resumes playback, whether it matched or not.
			continuePlay();
			return check == null;
		}

		/// <summary>
		/// Returns the index of the first differing character, reading both strings up to their
		/// terminating NUL; "abc" and "abd" give 2, while "ab" and "abc" give -1 because the
		/// shorter string ends the loop.
		/// </summary>
		public static unsafe int compare(string s1, string s2)
		{
			fixed(char* p1 = s1, p2 = s2)
			{
				char* c1 = p1;
				char* c2 = p2;
				for(int i = 0; (*c1 != '\0' && *c2 != '\0'); c1++, c2++, i++)
				{
					if(*c1 != *c2)
						return i;
				}
			}
			return -1;
		}
		
		public bool compareCmd(LogEntryType t, string cmd)
		{
			Console.WriteLine("CompareCmd: " + cmd);
			LogErrorEntry check;
			if(!compareEntry(t, cmd, out check))
			{
				logEntry(check);
				return false;
			}
			return true;
		}

		public bool compareResponse(string res)
		{
			Console.WriteLine("CompareResponse: " + res);
			LogErrorEntry check;
			if(!compareEntry(LogEntryType.response, res, out check))
			{
				logEntry(check);
				return false;
			}
			return true;
		}

		private void logEntry(LogErrorEntry err)
		{
			BWLog.log(AlnoLio.LogLevel.robot, err.format());
		}


		public bool nextEntry()
		{
			try
			{
				// At the end of the archive GetNextEntry returns null and reading its extra data
				// throws, so the catch below is where playback ends: it reports all mismatches and
				// clears _current.
				_current = new LogEntry(_zis.GetNextEntry());
				Console.WriteLine("nextEntry: " + _current._type);
				if(this.OnPlaybackProgress != null)
					OnPlaybackProgress(_config, ++_curBlock, _numBlocks, -1);
				return _current._entry != null;
			}
			catch(Exception)
			{
				if(this.OnPlaybackReady != null)
					OnPlaybackReady(_config, _checkEntries.ToArray());
				_current = null;
				return false;
			}
		}

		public string getEntryData()
		{
			try
			{
				// ReadToEnd stops where the zip stream ends the current entry, so this yields one
				// step's text.
				return _sr.ReadToEnd();
			}
			catch(Exception)
			{
				return String.Empty;
			}
		}
		
		private int elapsedTriggerTime()
		{
			int delay = 0;
			DateTime tOld = _tTime;
			DateTime tNow = DateTime.Now;
			if(tOld != DateTime.MinValue)
				delay = (int)(tNow - tOld).TotalMilliseconds;
			_tTime = tNow;
			return delay;
		}

		public void processTrigger(string data)
		{
			// Data has the form method(a,b) written when recording; for example "save(1,x)" posts
			// command "save" with values "1" and "x", and "m()" posts no values.
			int pos = data.IndexOf('(');
			string cmd = data.Substring(0, pos);
			string args = data.Substring(pos);
			string[] vals = args.Split(new char[]{'(', ',', ')', ';'}, StringSplitOptions.RemoveEmptyEntries);
			_currentTrigger = data;
			
			BWCmdEntry cmdEntry = BWCmdEntry.createUserCmd(null, cmd, vals);
			BWCmdQueue.post(_ctrl.CurrentSession, cmdEntry);
			
			_tTime = DateTime.Now;
		}
		
		private void processMouseEvent(string data)
		{
			int tDelta = elapsedTriggerTime();
			// The wait is the recorded gap minus the time already spent: a 1500 ms gap with 400 ms
			// elapsed sleeps 1100 ms. With realtime off or no time left, the click happens at
			// once.
			int tDelay = _current._delay - tDelta;
			if(_realTime && tDelay > 0)
			{
				if(this.OnPlaybackProgress != null)
					OnPlaybackProgress(_config, _curBlock, _numBlocks, tDelay);
				try
				{
					Thread.Sleep(tDelay);
				}
				catch(Exception)
				{
				}
			}
			string[] pos = data.Split(new char[]{','});
			Point p = new Point(Int32.Parse(pos[0]), Int32.Parse(pos[1]));
			BWSysUtils.uiOp(_ctrl.View, new MethodInvoker(delegate()
			{
				Point p0 = _ctrl.View.PointToScreen(p);
				Console.WriteLine("Clicking: " + p0);
				Win32.LeftClick(p0);
			}), 1000);
			_tTime = DateTime.Now;
		}

		/// <summary>
		/// Mouse steps chain straight to the next step and triggers stop after posting. Any other
		/// step type returns false and is left in _current for the next compare.
		/// </summary>
		public bool continuePlay()
		{
			if(!nextEntry())
				return false;
			switch(_current._type)
			{
				case LogEntryType.trigger:
					processTrigger(getEntryData());
					return true;
				case LogEntryType.mouse:
					processMouseEvent(getEntryData());
					return continuePlay();
			}
			return false;
		}


		public void play(BWController ctrl)
		{
			this._ctrl = ctrl;
			continuePlay();
		}
		
		public void close()
		{
			this._sr.Close();
		}
	}	
}
