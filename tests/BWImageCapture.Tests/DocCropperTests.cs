using System;
using System.Drawing;
using System.Drawing.Imaging;
using BWImageCapture;
using Xunit;

// Document mode of the camera widget: its DocCropper (internal, reached by reflection) on a frame of a light page on a dark ground.
public class DocCropperTests {
    static readonly Point[] Page = { new Point(150, 90), new Point(500, 115), new Point(485, 400), new Point(130, 375) };

    static Bitmap frame(Action<Graphics> more) {
        Bitmap b = new Bitmap(640, 480, PixelFormat.Format24bppRgb);
        using (Graphics g = Graphics.FromImage(b)) {
            g.Clear(Color.FromArgb(20, 24, 28));
            g.FillPolygon(new SolidBrush(Color.FromArgb(235, 232, 225)), Page);
            // a blue mark inside the page's top-left corner
            g.FillRectangle(new SolidBrush(Color.FromArgb(40, 40, 200)), 170, 110, 30, 30);
            if (more != null) more(g);
        }
        return b;
    }

    static Bitmap crop(Bitmap frame, bool final) {
        Type t = typeof(CaptureEventArgs).Assembly.GetType("BWImageCapture.DocCropper", true);
        object cropper = Activator.CreateInstance(t);
        return (Bitmap)t.GetMethod("setCurrentImage").Invoke(cropper, new object[] { frame, final });
    }

    static bool light(Color c) { return c.R > 150 && c.G > 150 && c.B > 150; }

    [Fact]
    public void CaptureStraightensThePageIntoTheResult() {
        Bitmap doc = crop(frame(null), true);

        Assert.Equal(new Size(400, 300), doc.Size);
        // the page fills the result up to its corners, upright: the mark sits top left
        foreach (Point p in new[] { new Point(4, 4), new Point(395, 4), new Point(395, 295), new Point(4, 295), new Point(200, 150) }) {
            Assert.True(light(doc.GetPixel(p.X, p.Y)), "page at " + p);
        }
        Color mark = doc.GetPixel(40, 37);
        Assert.True(mark.B > mark.R + 80, "mark " + mark);

        // with a second page in the frame, the page kept is straightened from the frame as well
        doc = crop(frame(g => g.FillPolygon(new SolidBrush(Color.FromArgb(235, 232, 225)),
            new[] { new Point(525, 120), new Point(630, 125), new Point(628, 440), new Point(522, 436) })), true);
        foreach (Point p in new[] { new Point(10, 10), new Point(390, 290), new Point(200, 150) }) {
            Assert.True(light(doc.GetPixel(p.X, p.Y)), "second page at " + p);
        }
    }

    [Fact]
    public void PreviewOutlinesOnlyLargeQuadrilaterals() {
        Bitmap shown = crop(frame(g => {
            g.FillEllipse(Brushes.White, 520, 250, 110, 110);
            g.FillRectangle(Brushes.White, 560, 20, 60, 60);
        }), false);

        Func<Point, bool> redNear = p => {
            for (int y = p.Y - 3; y <= p.Y + 3; y++)
                for (int x = p.X - 3; x <= p.X + 3; x++) {
                    Color c = shown.GetPixel(x, y);
                    if (c.R > 200 && c.G < 60 && c.B < 60) return true;
                }
            return false;
        };
        foreach (Point corner in Page) {
            Assert.True(redNear(corner), "corner " + corner);
        }
        Assert.False(redNear(new Point(575, 250)), "circle outlined");
        Assert.False(redNear(new Point(560, 20)), "small square outlined");
    }
}
