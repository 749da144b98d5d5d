/*
 * Shows tooltips through the standard WinForms ToolTip. applyTo creates a new ToolTip on each call
 * and sets its title, its initial delay from the wdginit config and its text. show reads that text
 * back for display, and dispose and revokeFrom both release the ToolTip.
 */
using System.Windows.Forms;


namespace AlnoLio {
internal class SystemImpl: IfcTooltip {

	private ToolTip _tooltip = null;

	public bool supportsTarget(object cc) { return cc == null ? false : cc is Control; }

	public bool applyTo(object o, BWToolTip tt) {
		Control cc = o as Control;
		_tooltip = new ToolTip();
		if (!string.IsNullOrEmpty(tt._caption)) {
			_tooltip.ToolTipTitle = tt._caption;
		}
		// -1 is the fallback when no delay is configured, and it leaves the ToolTip's own delay in
		// place.
		int delay = BWSubsys.Default.getValue(-1, "wdginit", "tooltip", "initdelay");
		if (delay > -1) _tooltip.InitialDelay = delay;
		_tooltip.ShowAlways = true;

		if (!string.IsNullOrEmpty(tt._text)) _tooltip.SetToolTip(cc, tt._text);

		return true;
	}

	public void show(Control cc, BWToolTip tt, int duration) {
		if (_tooltip != null) {
			string s = _tooltip.GetToolTip(cc);
			if (!string.IsNullOrEmpty(s)) {
				// Duration is in seconds, so 3 shows the tip for 3000 ms.
				if (duration > 0) _tooltip.Show(s, cc, duration * 1000);
				else _tooltip.Show(s, cc);
			}
		}
	}

	public void dispose() {
		if (_tooltip != null) {
			_tooltip.Dispose();
			_tooltip = null;
		}
	}

	public void revokeFrom(object cc) {
		if (_tooltip != null) {
			_tooltip.Dispose();
			_tooltip = null;
		}
	}
}

}
