/*
 * Records a session into file + ".bra": each command, response or click opens a new zip entry,
 * stamped with its id, type and delay through LogEntry, and its text is written into that entry.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace AlnoLio
{
	public class BWLogWriter
	{
		private FileStream _f;
		private ZipOutputStream _zos;
		private StreamWriter _sw;		
		private int _count = 0;
		private DateTime _dt = DateTime.MinValue;
		
		public BWLogWriter(string file)
		{
			this._f = new FileStream(file +".bra", FileMode.Create, FileAccess.Write);
			this._zos = new ZipOutputStream(_f);
			this._sw = new StreamWriter(_zos);
			// AutoFlush puts each text into its own entry before the next PutNextEntry closes it.
			this._sw.AutoFlush = true;
		}
				
		private void newEntry(LogEntryType t)
		{
			int iDelay = (t == LogEntryType.mouse) ? getDelay() : 0;
			// For example, the third entry, a click 250 ms after the previous click, is named
			// "3_mouse_250.bre".
			string eName = String.Format("{0}_{1}_{2}.bre", ++_count, t, iDelay);
			ZipEntry ze = new ZipEntry(eName);
			new LogEntry(ze, _count, t, iDelay);
            _zos.PutNextEntry(ze);
		}

		private int getDelay()
		{
            DateTime tNow = DateTime.Now;
            TimeSpan dt = TimeSpan.MinValue;
            if(_dt != DateTime.MinValue)
                dt  = tNow - _dt;
            _dt = tNow;
            // The first click has no earlier one and gets 0.
            return (int)((dt != TimeSpan.MinValue) ? Math.Floor(dt.TotalMilliseconds) : 0);
		}

		public void logCmd(LogEntryType t, string cmd)
		{
			newEntry(t);
			_sw.Write(cmd);
		}

		public void logResponse(string res)
		{
			newEntry(LogEntryType.response);
			_sw.Write(res);
		}

		public void close()
		{
			this._sw.Close();
		}
	}
}
