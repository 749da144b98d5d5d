/*
 * Most methods turn the IntPtr into a Control with Control.FromHandle and act on that control,
 * giving zero, false or IntPtr.Zero when no control of this process owns the handle. The int
 * overload of SendMessage reaches a control by invoking its protected WndProc through reflection,
 * and LeftClick builds a click out of two such calls. The scroll methods share the private scroll
 * lookup, which knows only ScrollableControl. IsTabbing adds a process-wide message filter on its
 * first read. GetWindowDC and BitBlt form a pair: the source handle given to BitBlt is a window
 * handle, not a real device context.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AlnoLio
{
	// Window calls done through managed WinForms on the handle's Control; calls with no managed route return the "failed" value.
	public class Win32
	{
		public const int GWL_EXSTYLE = -20;
		public const int CB_SETITEMHEIGHT = 0x0153;
		public const int SIF_RANGE = 0x1;
		public const int SIF_POS = 0x4;
		public const int SIF_TRACKPOS = 0x10;
		public const int SB_HORZ = 0;
		public const int SB_VERT = 1;
		public const int CTRL_C_EVENT = 0;
		public const int WM_SETCURSOR = 0x0020;
		public const int WM_NCHITTEST = 0x0084;
		public const int HTTRANSPARENT = -1;
		public const int LVM_SETTEXTBKCOLOR = 0x1026;
		/// <summary>
		/// The only message the LVBKIMAGE overload of SendMessage acts on; any other msg value
		/// returns zero.
		/// </summary>
		private const int LVM_SETBKIMAGE = 0x1044;

		/// <summary>
		/// GetComboBoxInfo fills only hwndCombo and rcItem; the other members keep whatever the
		/// caller put there.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COMBOBOXINFO
		{
			public int cbSize;
			public Rectangle rcItem, rcButton;
			public int stateButton;
			public IntPtr hwndCombo, hwndItem, hwndList;
		}

		/// <summary>
		/// GetScrollInfo ignores cbSize and fMask and always fills nMin, nMax, nPage, nPos and
		/// nTrackPos.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ScrollInfoStruct
		{
			public int cbSize, fMask, nMin, nMax, nPage, nPos, nTrackPos;
		}

		/// <summary>
		/// Only hbm and ulFlags are read, by the matching SendMessage overload.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct LVBKIMAGE
		{
			public uint ulFlags;
			public IntPtr hbm;
		}

		/// <summary>
		/// The members follow System.IO.DriveType in order and number (Unknown 0 through RamDisk
		/// 6), so GetDriveType can convert by casting.
		/// </summary>
		public enum DriveType { Unknown, NoRootDirectory, Removable, Fixed, Remote, CDRom, RamDisk }

		/// <summary>
		/// BitBlt never reads its rop argument and always copies, so SRCCOPY is the only value that
		/// matches what happens.
		/// </summary>
		public enum RasterOp : uint { SRCCOPY = 0x00CC0020 }

		/// <summary>
		/// Always false, so callers take their non-glass path.
		/// </summary>
		public static bool IsGlassEnabled
		{
			get { return false; }
		}

		public static Color GlassColor
		{
			get { return Color.Black; }
		}

		/// <summary>
		/// Only TabFilter writes _tabDown; _tabFilter keeps the filter from being added twice.
		/// </summary>
		private static bool _tabDown, _tabFilter;

		// True while the Tab key is held, as seen by a message filter added on first use.
		public static bool IsTabbing
		{
			get
			{
				// The filter is added on the first read, so Tab presses before that are not seen
				// and the first read returns false.
				if (!_tabFilter)
				{
					_tabFilter = true;
					Application.AddMessageFilter(new TabFilter());
				}
				return _tabDown;
			}
		}

		private class TabFilter : IMessageFilter
		{
			public bool PreFilterMessage(ref Message m)
			{
				// For WM_KEYDOWN and WM_KEYUP the WParam carries the virtual key code: Tab down
				// sets the flag and Tab up clears it.
				if ((m.Msg == (int)NativeMethods.WindowMessages.WM_KEYDOWN || m.Msg == (int)NativeMethods.WindowMessages.WM_KEYUP) && (Keys)(int)m.WParam == Keys.Tab)
					_tabDown = m.Msg == (int)NativeMethods.WindowMessages.WM_KEYDOWN;
				// Returning false passes every message on to its control, so the filter only
				// observes.
				return false;
			}
		}

		public static int GetWindowLong(IntPtr h, int i)
		{
			return 0;
		}

		public static int SetWindowLong(IntPtr h, int i, int v)
		{
			return 0;
		}

		// Delivers the message to the window procedure of the handle's control.
		public static IntPtr SendMessage(IntPtr h, int msg, IntPtr w, IntPtr l)
		{
			// A handle that no WinForms control of this process owns gets zero, as if the message
			// went unhandled.
			Control c = Control.FromHandle(h);
			if (c == null) return IntPtr.Zero;
			object[] args = { Message.Create(h, msg, w, l) };
			// WndProc is protected, so reflection is the way to call it from outside; Message is a
			// struct taken by ref, so the handled copy, with its Result, is read back from the
			// args array.
			typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, args);
			return ((Message)args[0]).Result;
		}

		// LVM_SETBKIMAGE: the bitmap becomes the control's background image (tiled with LVBKIF_STYLE_TILE).
		public static IntPtr SendMessage(IntPtr h, uint msg, uint w, LVBKIMAGE l)
		{
			Control c = Control.FromHandle(h);
			// Any other message, or a zero bitmap, returns zero and leaves the background
			// unchanged.
			if (c == null || msg != LVM_SETBKIMAGE || l.hbm == IntPtr.Zero) return IntPtr.Zero;
			c.BackgroundImage = Image.FromHbitmap(l.hbm);
			// Bit 0x10 picks tiling: for example ulFlags 0x11 & 0x10 = 0x10, which gives Tile,
			// while 0x01 gives None, one copy at the top left.
			c.BackgroundImageLayout = (l.ulFlags & 0x10) != 0 ? ImageLayout.Tile : ImageLayout.None;
			// A nonzero result tells the caller the image was set.
			return new IntPtr(1);
		}

		public static bool GetComboBoxInfo(IntPtr h, ref COMBOBOXINFO i)
		{
			ComboBox cb = Control.FromHandle(h) as ComboBox;
			if (cb == null) return false;
			// The button rectangle and the child handles stay as the caller passed them.
			i.hwndCombo = h;
			i.rcItem = cb.ClientRectangle;
			return true;
		}

		public static int GetScrollInfo(IntPtr h, int bar, ref ScrollInfoStruct si)
		{
			ScrollProperties sp = scroll(h, bar);
			if (sp == null) return 0;
			si.nMin = sp.Minimum;
			si.nMax = sp.Maximum;
			// nPage takes LargeChange, the distance one page click scrolls.
			si.nPage = sp.LargeChange;
			// No drag position is kept separately, so the track position equals the current value.
			si.nPos = si.nTrackPos = sp.Value;
			return 1;
		}

		public static int GetScrollPos(IntPtr h, int bar)
		{
			ScrollProperties sp = scroll(h, bar);
			return sp != null ? sp.Value : 0;
		}

		public static int SetScrollPos(IntPtr h, int bar, int pos, bool redraw)
		{
			ScrollProperties sp = scroll(h, bar);
			if (sp == null) return 0;
			int old = sp.Value;
			// ScrollProperties.Value throws outside Minimum..Maximum, so pos is clamped first:
			// with range 0..100, pos 150 sets 100 and pos -5 sets 0. The old value is returned
			// either way.
			sp.Value = Math.Max(sp.Minimum, Math.Min(sp.Maximum, pos));
			// FromHandle cannot give null here, because scroll already found a control for h.
			if (redraw) Control.FromHandle(h).Invalidate();
			return old;
		}

		private static ScrollProperties scroll(IntPtr h, int bar)
		{
			ScrollableControl sc = Control.FromHandle(h) as ScrollableControl;
			if (sc == null) return null;
			// Any bar value other than SB_VERT, SB_HORZ included, picks the horizontal scroll.
			return bar == SB_VERT ? (ScrollProperties)sc.VerticalScroll : sc.HorizontalScroll;
		}

		// Returns true when the window was disabled before.
		public static bool EnableWindow(IntPtr h, bool b)
		{
			Control c = Control.FromHandle(h);
			if (c == null) return false;
			// Read before the assignment: EnableWindow(h, true) returns true on a disabled control
			// and false on one that is already enabled.
			bool was = !c.Enabled;
			c.Enabled = b;
			return was;
		}

		// Drawing cannot be held back with managed calls; resumeUpdate repaints when asked.
		public static int deferUpdate(Control c)
		{
			// The returned state is always zero and resumeUpdate ignores it; calling resumeUpdate
			// matters only for its repaint.
			return 0;
		}

		public static void resumeUpdate(Control c, int state, bool b)
		{
			// Refresh invalidates and repaints at once, so the control is drawn before this
			// returns.
			if (b) c.Refresh();
		}

		public static bool isMouseMsg(Message m)
		{
			// 0x0200 through 0x020E is the client mouse range, WM_MOUSEMOVE to WM_MOUSEHWHEEL;
			// non-client mouse messages lie outside it.
			return m.Msg >= 0x0200 && m.Msg <= 0x020E;
		}

		// Sends a left button down and up to the control under the screen point.
		public static void LeftClick(Point p)
		{
			// Moves the real cursor as well, so hover handling sees the click position.
			Cursor.Position = p;
			// Takes the last visible form in OpenForms whose bounds contain p.
			Control c = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Bounds.Contains(p));
			// Goes down to the deepest child at p, turning p into each control's client
			// coordinates; it stops when GetChildAtPoint finds no child.
			for (Control k = c; k != null; k = k.GetChildAtPoint(k.PointToClient(p)))
				c = k;
			// No form under p means no click is sent.
			if (c == null) return;
			Point cp = c.PointToClient(p);
			// lParam packs y into the high word and x into the low word: client point (10, 20)
			// gives 0x0014000A.
			IntPtr l = new IntPtr((cp.Y << 16) | (cp.X & 0xFFFF));
			// wParam 1 is MK_LBUTTON, the button held during the down message; the up message
			// passes zero.
			SendMessage(c.Handle, (int)NativeMethods.WindowMessages.WM_LBUTTONDOWN, new IntPtr(1), l);
			SendMessage(c.Handle, (int)NativeMethods.WindowMessages.WM_LBUTTONUP, IntPtr.Zero, l);
		}

		// A window "DC" is the window handle itself; BitBlt copies that window's area of the screen into the
		// target DC (Mono's DrawToBitmap paints no child controls).
		public static IntPtr GetWindowDC(IntPtr h)
		{
			return h;
		}

		public static bool BitBlt(IntPtr hdc, int x, int y, int w, int h, IntPtr src, int sx, int sy, uint rop)
		{
			Control c = Control.FromHandle(src);
			// A source with no control, or a size that is not positive, copies nothing and returns
			// false.
			if (c == null || w <= 0 || h <= 0) return false;
			// A control without a parent is placed by its Location as is; a child's Location is
			// turned into screen coordinates through its parent.
			Point o = c.Parent == null ? c.Location : c.Parent.PointToScreen(c.Location);
			using (Graphics g = Graphics.FromHdc(hdc))
				g.CopyFromScreen(o.X + sx, o.Y + sy, x, y, new Size(w, h));
			return true;
		}

		public static int ReleaseDC(IntPtr h, IntPtr dc)
		{
			// GetWindowDC allocated nothing, so there is nothing to release; 1 reports success.
			return 1;
		}

		// Base address of a module loaded in this process, or zero.
		public static IntPtr GetModuleHandle(string dll)
		{
			// Names are compared without their extension, so "user32.dll" and "user32" find the
			// same module.
			string name = Path.GetFileNameWithoutExtension(dll);
			// Reading the process modules can throw; any exception ends in IntPtr.Zero, as if the
			// module were absent.
			try
			{
				foreach (ProcessModule m in Process.GetCurrentProcess().Modules)
					if (BWSysUtils.equalsIgnoreCase(Path.GetFileNameWithoutExtension(m.ModuleName), name))
						return m.BaseAddress;
			}
			catch (Exception) { }
			return IntPtr.Zero;
		}

		public static bool AttachConsole(uint pid)
		{
			return false;
		}

		public static bool SetConsoleCtrlHandler(Delegate h, bool add)
		{
			return false;
		}

		public static bool GenerateConsoleCtrlEvent(int ev, uint grp)
		{
			return false;
		}

		public static bool FreeConsole()
		{
			return false;
		}

		public static DriveType GetDriveType(string root)
		{
			// Because the two enums share numbers, the double cast keeps the kind; a root that
			// DriveInfo rejects throws and maps to NoRootDirectory.
			try { return (DriveType)(int)new DriveInfo(root).DriveType; }
			catch (Exception) { return DriveType.NoRootDirectory; }
		}

		public static int IsIconic(IntPtr h)
		{
			Form f = Control.FromHandle(h) as Form;
			// A handle that is not a Form counts as not minimized.
			return f != null && f.WindowState == FormWindowState.Minimized ? 1 : 0;
		}

		public static int OpenIcon(IntPtr h)
		{
			Form f = Control.FromHandle(h) as Form;
			if (f == null) return 0;
			// Sets Normal even on a maximized form, not only on a minimized one.
			f.WindowState = FormWindowState.Normal;
			return 1;
		}

		public static int SetForegroundWindow(IntPtr h)
		{
			Form f = Control.FromHandle(h) as Form;
			if (f == null) return 0;
			// Activate works only on forms of this process; other handles return zero.
			f.Activate();
			return 1;
		}
	}
}
