using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// Base form with a fixed maximum size.
	/// </summary>
	[Designer("AlnoLio.Design.BWFormDesigner, AlnoLio.Design")]
	public class BWForm : Form
	{
		/// <summary>
		/// The bound is shared by every BWForm instance.
		/// </summary>
		private static Size MSz = new Size(10000, 10000);

		/// <summary>
		/// Gets the fixed maximum size; assignments are ignored.
		/// </summary>
		public override Size MaximumSize
		{
			get
			{
				return MSz;
			}
			// Assignments are discarded, so 10000x10000 always stays the limit.
			set
			{
			}
		}

		public BWForm()
		{
			this.Name = "BWForm1";
		}
	}
}
