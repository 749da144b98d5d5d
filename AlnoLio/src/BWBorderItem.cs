/*
 * Holds a border spec parsed both as a Border3DStyle for painting and as a BorderStyle for native
 * controls.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
    public class BWBorderItem
    {
        public BWBorderItem(string spec, object src)
        {
            _spec = spec;
            // Adjust and FixedSingle are passed as fallbacks for specs that name neither style.
            _style = BWSysUtils.parseEnum(spec, Border3DStyle.Adjust);
            _borderStyle = BWSysUtils.parseEnum(spec, BorderStyle.FixedSingle);
        }

        public bool applyTo(BWElement e)
        {
            if (BWSysUtils.setProperty("BorderStyle", _borderStyle.ToString(), e._ctrl))
            {
                return true;
            }
            else
                return false;
        }

        public bool drawBorder(Graphics g, Rectangle r)
		{
			// Adjust means no painted border, so false tells the caller nothing was drawn.
			if(_style != Border3DStyle.Adjust)
			{
				ControlPaint.DrawBorder3D(g, r, _style);
				return true;
			}
			else
				return false;
		}
    	
		private string _spec;
        private Border3DStyle _style = Border3DStyle.Adjust;
        private BorderStyle _borderStyle = BorderStyle.FixedSingle;
	}
}
