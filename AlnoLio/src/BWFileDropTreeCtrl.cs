/*
 * A BWTreeCtrl that also carries a settable DropFormats string.
 */
namespace AlnoLio
{
	public class BWFileDropTreeCtrl : BWTreeCtrl
	{
		public string DropFormats { get; set; }
	}
}
