/*
 * Contract for applying, showing and revoking a BWToolTip on target objects.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public interface IfcTooltip
	{
		bool supportsTarget(object c);
		bool applyTo(object c, BWToolTip t);
		void show(Control c, BWToolTip t, int duration);
		void revokeFrom(object c);
	}
}
