/*
 * Holds string constants naming the tree's body, head, data, item and column parts and its
 * expanded, checked, autoex and parent node id attributes.
 */
using System.Windows.Forms;

namespace AlnoLio {
internal class CBWTree {
	public const string BODY = "tbody";
	public const string HEAD = "thead";
	public const string DATA = "tdata";
	public const string ITEM = "ti";
	public const string COL = "tc";

	public const string ATTR_EXPANDED = "expanded";
	public const string ATTR_CHECKED = "checked";
	public const string ATTR_AUTOEX = "autoex";
	public const string ATTR_PARENT_NODE_ID = "parentNodeId";
}

}
