using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// A tree node with several images, by key in the session's image list (ImageKeys). A TreeView
	/// shows one image a node, so the images are laid side by side into one image of the tree's own
	/// list (combineApplyImages), or the first is shown from the session's list (applyImages).
	/// </summary>
	public class BWTreeNode : TreeNode
	{
		public BWTreeNode() { }
		public BWTreeNode(string t) : base(t) { }

		public List<string> ImageKeys { get; set; }
		public BWStyle NodeStyle { get; set; }

		/// <summary>
		/// The images of the keys that l holds, in key order.
		/// </summary>
		private List<Image> getImages(ImageList l)
		{
			List<Image> imgs = new List<Image>();
			if (ImageKeys != null && l != null)
			{
				foreach (string k in ImageKeys)
				{
					if (k != null && l.Images.ContainsKey(k)) imgs.Add(l.Images[k]);
				}
			}
			return imgs;
		}

		/// <summary>
		/// Size of the images side by side: the widths add up and the tallest gives the height, e.g.
		/// 16x16 and 20x12 give 36x16. Empty without images; no more than 256 wide, the most an
		/// ImageList holds.
		/// </summary>
		public Size getImageSize(ImageList l)
		{
			Size sz = Size.Empty;
			foreach (Image img in getImages(l))
			{
				sz.Width += img.Width;
				sz.Height = Math.Max(sz.Height, img.Height);
			}
			sz.Width = Math.Min(sz.Width, 256);
			return sz;
		}

		/// <summary>
		/// Shows the first image straight from the tree's list; a node without image keys keeps
		/// what it shows.
		/// </summary>
		public void applyImages()
		{
			if (ImageKeys == null) return;
			string key = ImageKeys.Count > 0 ? ImageKeys[0] : null;
			ImageKey = key;
			SelectedImageKey = key;
		}

		/// <summary>
		/// Draws the images from l side by side, left-aligned and centred vertically, into one
		/// image of the tree's list size and shows it. The entry is keyed by the joined image keys,
		/// so nodes with the same images share it.
		/// </summary>
		public void combineApplyImages(ImageList l)
		{
			ImageList dst = TreeView != null ? TreeView.ImageList : null;
			if (dst == null || ImageKeys == null) return;
			string key = String.Join("|", ImageKeys);
			if (!dst.Images.ContainsKey(key))
			{
				Bitmap bm = new Bitmap(dst.ImageSize.Width, dst.ImageSize.Height);
				using (Graphics g = Graphics.FromImage(bm))
				{
					int x = 0;
					foreach (Image img in getImages(l))
					{
						g.DrawImage(img, x, (bm.Height - img.Height) / 2, img.Width, img.Height);
						x += img.Width;
					}
				}
				dst.Images.Add(key, bm);
			}
			ImageKey = key;
			SelectedImageKey = key;
		}
	}
}
