// Stand-in for AForge.NET's AForge.Imaging: image copy, the unsupported-format error, and blob (connected region)
// counting. Own code working on the pixels of 24 bpp RGB and 32 bpp (A)RGB images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging {
    /// <summary>The image's pixel format is not one that the filter handles.</summary>
    public class UnsupportedImageFormatException : ArgumentException {
        internal UnsupportedImageFormatException(string message) : base(message) {
        }
    }

    public static class Image {
        /// <summary>Copies a bitmap into a new one of the same size and pixel format.</summary>
        public static Bitmap Clone(Bitmap source) {
            Bitmap copy = new Bitmap(source.Width, source.Height, source.PixelFormat);
            if ((source.PixelFormat & PixelFormat.Indexed) != 0) {
                copy.Palette = source.Palette;
            }
            Rectangle all = new Rectangle(0, 0, source.Width, source.Height);
            BitmapData from = source.LockBits(all, ImageLockMode.ReadOnly, source.PixelFormat);
            BitmapData to = copy.LockBits(all, ImageLockMode.WriteOnly, source.PixelFormat);
            try {
                Pixels.write(to, Pixels.read(from));
            }
            finally {
                source.UnlockBits(from);
                copy.UnlockBits(to);
            }
            return copy;
        }
    }

    /// <summary>Raw pixel access: whole-image byte buffers in the bitmap's own layout (B, G, R[, A] per pixel).</summary>
    internal static class Pixels {
        /// <summary>Bytes per pixel of the colour formats handled; others are refused.</summary>
        internal static int bytesPerPixel(PixelFormat format) {
            switch (format) {
                case PixelFormat.Format24bppRgb:
                    return 3;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                    return 4;
                default:
                    throw new UnsupportedImageFormatException("Unsupported pixel format of the image: " + format);
            }
        }

        internal static byte[] read(BitmapData data) {
            byte[] buf = new byte[System.Math.Abs(data.Stride) * data.Height];
            Marshal.Copy(data.Scan0, buf, 0, buf.Length);
            return buf;
        }

        internal static void write(BitmapData data, byte[] buf) {
            Marshal.Copy(buf, 0, data.Scan0, buf.Length);
        }

        /// <summary>Runs an in-place change on a bitmap's pixels (after checking the format).</summary>
        internal static void change(Bitmap image, Action<BitmapData> work) {
            bytesPerPixel(image.PixelFormat);
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, image.PixelFormat);
            try {
                work(data);
            }
            finally {
                image.UnlockBits(data);
            }
        }
    }

    /// <summary>One connected region found by BlobCounter.</summary>
    public class Blob {
        internal readonly int ID;
        internal readonly Rectangle Rectangle;
        internal readonly int Area;

        internal Blob(int id, Rectangle rectangle, int area) {
            ID = id;
            Rectangle = rectangle;
            Area = area;
        }
    }

    /// <summary>
    /// Finds the blobs of an image: regions of 8-connected object pixels, an object pixel being one with any colour
    /// channel above 0 (the background is black). With FilterBlobs set, blobs narrower than MinWidth or lower than
    /// MinHeight are dropped.
    /// </summary>
    public class BlobCounter {
        private int[] labels;
        private int width;
        private Blob[] blobs = new Blob[0];

        public bool FilterBlobs { get; set; }
        public int MinWidth { get; set; }
        public int MinHeight { get; set; }

        public void ProcessImage(BitmapData imageData) {
            int bpp = Pixels.bytesPerPixel(imageData.PixelFormat);
            byte[] px = Pixels.read(imageData);
            int stride = imageData.Stride;
            width = imageData.Width;
            int height = imageData.Height;
            labels = new int[width * height];

            List<Blob> found = new List<Blob>();
            Stack<int> todo = new Stack<int>();
            int next = 0;
            for (int start = 0; start < labels.Length; start++) {
                if (labels[start] != 0 || !isObject(px, start % width, start / width, stride, bpp)) {
                    continue;
                }
                // flood the region from its first pixel in scan order
                int id = ++next;
                int left = width, top = height, right = -1, bottom = -1, area = 0;
                labels[start] = id;
                todo.Push(start);
                while (todo.Count > 0) {
                    int p = todo.Pop();
                    int x = p % width, y = p / width;
                    area++;
                    left = System.Math.Min(left, x);
                    right = System.Math.Max(right, x);
                    top = System.Math.Min(top, y);
                    bottom = System.Math.Max(bottom, y);
                    for (int ny = System.Math.Max(0, y - 1); ny <= System.Math.Min(height - 1, y + 1); ny++) {
                        for (int nx = System.Math.Max(0, x - 1); nx <= System.Math.Min(width - 1, x + 1); nx++) {
                            int n = ny * width + nx;
                            if (labels[n] == 0 && isObject(px, nx, ny, stride, bpp)) {
                                labels[n] = id;
                                todo.Push(n);
                            }
                        }
                    }
                }
                int w = right - left + 1, h = bottom - top + 1;
                if (!FilterBlobs || (w >= MinWidth && h >= MinHeight)) {
                    found.Add(new Blob(id, new Rectangle(left, top, w, h), area));
                }
            }
            blobs = found.ToArray();
        }

        private static bool isObject(byte[] px, int x, int y, int stride, int bpp) {
            int i = y * stride + x * bpp;
            return px[i] > 0 || px[i + 1] > 0 || px[i + 2] > 0;
        }

        public Blob[] GetObjectsInformation() {
            return (Blob[])blobs.Clone();
        }

        /// <summary>
        /// The blob's outline: in each of its rows the leftmost and rightmost pixel, and in each of its columns the
        /// topmost and bottommost, each point once.
        /// </summary>
        public List<IntPoint> GetBlobsEdgePoints(Blob blob) {
            Rectangle r = blob.Rectangle;
            HashSet<long> seen = new HashSet<long>();
            List<IntPoint> points = new List<IntPoint>();
            Action<int, int> add = (x, y) => {
                if (seen.Add(((long)y << 32) | (uint)x)) {
                    points.Add(new IntPoint(x, y));
                }
            };
            for (int y = r.Top; y < r.Bottom; y++) {
                int first = -1, last = -1;
                for (int x = r.Left; x < r.Right; x++) {
                    if (labels[y * width + x] == blob.ID) {
                        if (first < 0) first = x;
                        last = x;
                    }
                }
                if (first >= 0) {
                    add(first, y);
                    add(last, y);
                }
            }
            for (int x = r.Left; x < r.Right; x++) {
                int first = -1, last = -1;
                for (int y = r.Top; y < r.Bottom; y++) {
                    if (labels[y * width + x] == blob.ID) {
                        if (first < 0) first = y;
                        last = y;
                    }
                }
                if (first >= 0) {
                    add(x, first);
                    add(x, last);
                }
            }
            return points;
        }
    }
}
