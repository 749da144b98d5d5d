using System.Windows.Forms;

namespace AlnoLio
{
	public class BWControllerView : Control
	{
		public BWControllerUIIfc UIController { get; set; }
	}
}
