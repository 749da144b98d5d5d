/*
 * Declares a callback that receives a TreeView and a TreeNode.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public delegate void TreeNodeCallback(TreeView v, TreeNode n);
}
