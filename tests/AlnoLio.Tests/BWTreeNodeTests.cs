/*
 * Checks how a tree node joins the images named by its keys into one wide image. getImageSize sums
 * the widths of the images found in a source list, and combineApplyImages puts the joined image
 * into the tree's own image list under one key, which nodes with the same keys share.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlnoLio;
using Xunit;

public class BWTreeNodeTests
{
    /// <summary>
    /// Each string is both the image key and a colour name for Color.FromName, and every image is
    /// filled with that one colour.
    /// </summary>
    static ImageList images(Size sz, params string[] keysAndColors)
    {
        ImageList l = new ImageList { ImageSize = sz, ColorDepth = ColorDepth.Depth32Bit };
        foreach (string k in keysAndColors)
        {
            Bitmap bm = new Bitmap(sz.Width, sz.Height);
            using (Graphics g = Graphics.FromImage(bm)) g.Clear(Color.FromName(k));
            l.Images.Add(k, bm);
        }
        return l;
    }

    [Fact]
    public void ImagesAreCombinedSideBySideIntoOneEntry()
    {
        ImageList ses = images(new Size(16, 16), "Red", "Blue");
        // The tree's list is 32 wide so that it can hold two 16-wide images side by side.
        TreeView v = new TreeView { ImageList = images(new Size(32, 16)) };
        BWTreeNode n = new BWTreeNode("n") { ImageKeys = new List<string> { "Red", "Missing", "Blue" } };
        BWTreeNode m = new BWTreeNode("m") { ImageKeys = new List<string> { "Red", "Missing", "Blue" } };
        v.Nodes.Add(n);
        v.Nodes.Add(m);

        // "Missing" is not in ses, so only Red and Blue count: 16 + 16 = 32 wide and 16 high.
        Assert.Equal(new Size(32, 16), n.getImageSize(ses));
        n.combineApplyImages(ses);
        m.combineApplyImages(ses);

        // Both nodes have the same keys, so the second call adds no new entry.
        Assert.Equal(1, v.ImageList.Images.Count);
        Assert.Equal(n.ImageKey, m.ImageKey);
        Bitmap bm = (Bitmap)v.ImageList.Images[n.ImageKey];
        Assert.Equal(Color.Red.ToArgb(), bm.GetPixel(4, 8).ToArgb());
        // x = 4 lies in the left 16 pixels (Red) and x = 20 in the right ones, 16 to 31 (Blue).
        Assert.Equal(Color.Blue.ToArgb(), bm.GetPixel(20, 8).ToArgb());
    }

    [Fact]
    public void NodeWithoutLoadedImagesHasNoImageSize()
    {
        BWTreeNode n = new BWTreeNode { ImageKeys = new List<string> { null, "Missing" } };
        // A null key and a key with no image contribute nothing, which leaves an empty size.
        Assert.True(n.getImageSize(images(new Size(16, 16), "Red")).IsEmpty);
    }
}
