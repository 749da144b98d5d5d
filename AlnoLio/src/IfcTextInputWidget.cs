/*
 * Contract for a text input that exposes its selection, a filter and checks for modification.
 */
namespace AlnoLio
{
	public interface IfcTextInputWidget
	{
		string SelectedText { get; set; }
		int SelectionStart { get; set; }
		int SelectionLength { get; set; }
		BWTextInputFilter Filter { get; set; }
		bool checkTextModified();
		bool checkSelModified();
	}
}
