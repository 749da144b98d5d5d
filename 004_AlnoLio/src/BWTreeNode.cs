using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	public class BWTreeNode : TreeNode
	{
		public BWTreeNode() { }
		public BWTreeNode(string t) : base(t) { }

		public List<string> ImageKeys { get; set; }
		public BWStyle NodeStyle { get; set; }

		public Size getImageSize(ImageList l) { throw new NotImplementedException(); }
		public void applyImages() { throw new NotImplementedException(); }
		public void combineApplyImages(ImageList l) { throw new NotImplementedException(); }
	}
}
