/*
 * Lets a tool strip container show through to a glass window frame when Win32 reports glass
 * enabled. In that mode it builds its own control collection of a content panel and four docked
 * tool strip panels in a fixed order, and its properties reach the panels by position in Controls.
 * The top panel is a BWTransparentStripPanel painted in the glass color. Both the container and
 * that panel answer WM_NCHITTEST with HTTRANSPARENT, so clicks over them fall through to the
 * window beneath. Without glass every member defers to the base ToolStripContainer.
 */
using System.Windows.Forms;

namespace AlnoLio {
/** this class is a temporary substitute for ToolStripContainer because the latter is flakey in some situations */
public class BWTransparentRaftingContainer: ToolStripContainer {
	/// <summary>
	/// C# runs field initializers before base constructors, so this flag is already set when base
	/// construction code reaches CreateControlsInstance.
	/// </summary>
	private bool GlassMode = Win32.IsGlassEnabled;

	protected override ControlCollection CreateControlsInstance() {
		if (!GlassMode) {
		return base.CreateControlsInstance();
		}

		// The order of the Add calls fixes the indices the properties below rely on: 0 content, 1
		// left, 2 right, 3 top, 4 bottom.
		ControlCollection ctrls = new ControlCollection(this);
		ToolStripContentPanel tscp = new ToolStripContentPanel();
		tscp.Dock = DockStyle.Fill;
		ctrls.Add(tscp);
		ToolStripPanel tsp = new ToolStripPanel();
		tsp.Dock = DockStyle.Left;
		ctrls.Add(tsp);
		tsp = new ToolStripPanel();
		tsp.Dock = DockStyle.Right;
		ctrls.Add(tsp);
		// Only the top panel is the transparent kind; the other three are plain ToolStripPanels.
		tsp = new BWTransparentStripPanel();
		tsp.Dock = DockStyle.Top;
		ctrls.Add(tsp);
		tsp = new ToolStripPanel();
		tsp.Dock = DockStyle.Bottom;
		ctrls.Add(tsp);
		return ctrls;
	}

	public ToolStripContentPanel ContentPanel {
		// In glass mode the base panels are never created, so each member reads its panel by
		// index; the as cast yields null if the control at that index is of another type.
		get { return GlassMode ? Controls[0] as ToolStripContentPanel : base.ContentPanel; }
	}

	public ToolStripPanel LeftToolStripPanel {
		get { return GlassMode ? Controls[1] as ToolStripPanel : base.LeftToolStripPanel; }
	}

	public bool LeftToolStripPanelVisible {
		set { if (GlassMode) Controls[1].Visible = value; else base.LeftToolStripPanelVisible = value; }
		get { return GlassMode ? Controls[1].Visible : base.LeftToolStripPanelVisible; }
	}

	public ToolStripPanel RightToolStripPanel {
		get { return GlassMode ? Controls[2] as ToolStripPanel : base.RightToolStripPanel; }
	}

	public bool RightToolStripPanelVisible {
		set { if (GlassMode) Controls[2].Visible = value; else base.RightToolStripPanelVisible = value; }
		get { return GlassMode ? Controls[2].Visible : base.RightToolStripPanelVisible; }
	}

	public ToolStripPanel TopToolStripPanel {
		get { return GlassMode ? Controls[3] as ToolStripPanel : base.TopToolStripPanel; }
	}

	public bool TopToolStripPanelVisible {
		set { if (GlassMode) Controls[3].Visible = value; else base.TopToolStripPanelVisible = value; }
		get { return GlassMode ? Controls[3].Visible : base.TopToolStripPanelVisible; }
	}

	public ToolStripPanel BottomToolStripPanel {
		get { return GlassMode ? Controls[4] as ToolStripPanel : base.BottomToolStripPanel; }
	}

	public bool BottomToolStripPanelVisible {
		set { if (GlassMode) Controls[4].Visible = value; else base.BottomToolStripPanelVisible = value; }
		get { return GlassMode ? Controls[4].Visible : base.BottomToolStripPanelVisible; }
	}

	protected override void WndProc(ref Message m) {
		// Marks the whole container area as transparent to hit testing so the mouse reaches the
		// window underneath.
		if (GlassMode && m.Msg == Win32.WM_NCHITTEST) {
			m.Result = new System.IntPtr(Win32.HTTRANSPARENT);
		} else {
			base.WndProc(ref m);
		}
	}
}

public class BWTransparentStripPanel: ToolStripPanel {
	public BWTransparentStripPanel() {
		this.Dock = DockStyle.Top;
		this.BackColor = Win32.GlassColor;
	}
	/// <summary>
	/// Any exception raised while handling a message, including in base processing, is caught and
	/// dropped here.
	/// </summary>
	protected override void WndProc(ref Message m) {
		try {
		if (m.Msg == Win32.WM_NCHITTEST) m.Result = new System.IntPtr(Win32.HTTRANSPARENT);
		else base.WndProc(ref m);
		}
		catch (System.Exception) {
		}
	}
}

}
