using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// The process tab strip: a tool strip whose host item holds the tab container, which takes the
	/// width that the strip's other items leave.
	/// </summary>
	public class BWExtTabStrip : ToolStrip
	{
		public static bool GlassMode;

		public BWExtTabContainer Tabs { get; private set; }

		private readonly BWExtTabStripCtrlHost _host;

		public BWExtTabStrip() : this(BWExtTabStripRenderParams.Default) { }

		public BWExtTabStrip(BWExtTabStripRenderParams p)
		{
			GripStyle = ToolStripGripStyle.Hidden;
			Padding = Padding.Empty;
			Tabs = new BWExtTabContainer(p);
			_host = new BWExtTabStripCtrlHost(Tabs) { AutoSize = false };
			Items.Add(_host);
		}

		/// <summary>
		/// The host takes its preferred size (the width that the other items leave) before each
		/// layout.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs e)
		{
			Size s = _host != null && _host.Owner != null ? _host.GetPreferredSize(Size.Empty) : Size.Empty;
			if (s.Width > 0 && _host.Size != s) _host.Size = s;
			base.OnLayout(e);
		}
	}
}
