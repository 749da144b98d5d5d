/*
 * Wraps the Skybound.VisualTips library entirely through reflection, so no compile time reference
 * to its types is needed. init must run first: it loads the assembly, creates the shared tip
 * provider and an office renderer, sets that renderer as the default, hooks the popup event and
 * applies the TTSkyBound config. applyTo then builds one tip per target from a BWToolTip and
 * attaches it to the provider. show and revokeFrom also act through the provider, so all instances
 * share one provider and one renderer.
 */
using System;
using System.Windows.Forms;

using System.Reflection;

namespace AlnoLio {
public class SkyBound: IfcTooltip {
	/// <summary>
	/// The delegate applies the config's provider and renderer sub-properties to whatever objects
	/// the static fields hold when it runs.
	/// </summary>
	public static BWXmlConfig _config = BWXmlConfig.getConfig("TTSkyBound", false, delegate(BWXmlConfig cfg) {
		BWXmlConfigUtils.applySubProps(cfg, _tipProvider, "provider", "*");
		BWXmlConfigUtils.applySubProps(cfg, _renderer, "renderer", "*");
	});

	private static object /* VisualTipProvider */ _tipProvider;
	private static object _renderer;
	private static Assembly _asm;
	public static bool init() {
		try {
			// In a merged executable the library types live inside the entry assembly, so it is
			// used in place of loading the library by name.
			if (BWRuntime.IsMergedExe) _asm = Assembly.GetEntryAssembly();
			else _asm = Assembly.Load("Skybound.VisualTips");

			// Initialize tip provider
			_tipProvider = _asm.CreateInstance("Skybound.VisualTips.VisualTipProvider");

			// Hooks the provider's TipPopup event to the private static handleTipPopup, so hidden
			// targets do not pop tips.
			registerHandler(_tipProvider, "TipPopup", "handleTipPopup");
			BWXmlConfigUtils.applySubProps(_config, _tipProvider, "provider", "*");

			// Initialize renderer
			Type tRndr = _asm.GetType("Skybound.VisualTips.Rendering.VisualTipRenderer");
			_renderer = _asm.CreateInstance("Skybound.VisualTips.Rendering.VisualTipOfficeRenderer");
			// SetDefault is static, hence the null target in Invoke.
			tRndr.GetMethod("SetDefault").Invoke(null, new object[] { _renderer });
			BWXmlConfigUtils.applySubProps(_config, _renderer, "renderer", "*");

			return true;

		}
		catch (Exception) {
			// Any failure in loading, creating or reflecting gives false, and the static fields
			// may be left partly set.
			return false;
		}
	}

	private static void registerHandler(object target, string evtName, string handlerName) {
		// Finds the event, finds the static non-public handler, builds a delegate of the event's
		// own handler type with no target object, and adds it through the event's add accessor.
		var evtInfo = target.GetType().GetEvent(evtName);
		var trgtMthd = typeof(SkyBound).GetMethod(handlerName, BindingFlags.Static | BindingFlags.NonPublic);
		var dlgt = Delegate.CreateDelegate(evtInfo.EventHandlerType, null, trgtMthd);
		var mthd = evtInfo.GetAddMethod();
		mthd.Invoke(target, new object[] { dlgt });
	}

	/** Suppress tooltips (for subtrees) which have become invisible */
	private static void handleTipPopup(object sender, EventArgs args) {
		// Reads the event's Instance and, when it has a Visible property that is false, sets
		// Cancel to true to stop the popup.
		Type tArgs = args.GetType();
		var oVTE = tArgs.GetProperty("Instance").GetValue(args, null);
		if (oVTE != null) {
			PropertyInfo piVisible = oVTE.GetType().GetProperty("Visible");
			if (piVisible != null) {
				bool visible = (bool)piVisible.GetValue(oVTE, null);
				if (!visible) tArgs.GetProperty("Cancel").SetValue(args, true, null);
			}
		}
	}

	public static void showTip(object sender, EventArgs args) {
	}

	public bool supportsTarget(object cc) { return cc != null; }

	public bool applyTo(object cc, BWToolTip tt) {
		try {
			// Each call creates a fresh tip, fills it from the tip config section and then from
			// the BWToolTip fields below.
			object vtip = _asm.CreateInstance("Skybound.VisualTips.VisualTip");
			BWXmlConfigUtils.applySubProps(_config, vtip, "tip", "*");

			if (!string.IsNullOrEmpty(tt._caption)) vtip.GetType().GetProperty("Title").SetValue(vtip, tt._caption, null);
			if (!string.IsNullOrEmpty(tt._text   )) vtip.GetType().GetProperty("Text" ).SetValue(vtip, tt._text   , null);
			if (!tt._showFooter                   ) vtip.GetType().GetProperty("HideFooter").SetValue(vtip, true , null);
			// The disabled text comes from the trimmed inner text of ttdb, passed through
			// XMLUtils.renormalizeXMLText.
			if (tt.ttdb != null                   ) vtip.GetType().GetProperty("DisabledText").SetValue(vtip, XMLUtils.renormalizeXMLText(tt.ttdb.InnerText.Trim()), null);

			_tipProvider.GetType().GetMethod("SetVisualTip").Invoke(_tipProvider, new object[] { cc, vtip });

			return true;
		}
		catch (Exception) {
		}
		// Reached only after an exception; the target then has no tip set.
		return false;
	}

	public void show(Control cc, BWToolTip tt, int duration) {
		try {
			// Focus goes to the control first, so the HideOnLostFocus option applies once focus
			// later moves elsewhere.
			cc.Focus();
			Type tDO = _asm.GetType("Skybound.VisualTips.VisualTipDisplayOptions");
			// The three display option values are read as ints and OR-ed into one flag value.
			_tipProvider.GetType().GetMethod("ShowTip", new Type[] { typeof(Control), tDO }).Invoke(_tipProvider, new object[] { cc, (int)tDO.GetField("Default").GetValue(tDO) | (int)tDO.GetField("HideOnLostFocus").GetValue(tDO) | (int)tDO.GetField("HideOnMouseDown").GetValue(tDO) });
			if (duration > 0) {
				Timer t = new Timer();
				// Duration is in seconds; for example 5 gives an interval of 5000 ms.
				t.Interval = duration * 1000;
				t.Start();
				// The handler hides the tip once, then stops and disposes the timer, so it acts as
				// a one-shot.
				t.Tick += (o, e) => {
					_tipProvider.GetType().GetMethod("HideTip").Invoke(_tipProvider, new object[] { });
					t.Stop();
					t.Dispose();
				};
			}
		}
		catch (Exception) {
		}
	}

	public void revokeFrom(object cc) {
		// Passing null as the tip detaches it from the target; nothing happens if init never
		// created a provider.
		if (_tipProvider != null) _tipProvider.GetType().GetMethod("SetVisualTip").Invoke(_tipProvider, new object[] { cc, null });
	}

	public void dispose() {
	}
}

}
