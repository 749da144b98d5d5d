// Stand-in for AForge.NET's AForge.Imaging.Filters: the filters the camera widget uses, own code working on the
// pixels of 24 bpp RGB and 32 bpp (A)RGB images (other formats raise UnsupportedImageFormatException).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace AForge.Imaging.Filters {
    /// <summary>Flips an image top to bottom and/or left to right.</summary>
    public class Mirror {
        private readonly bool topBottom;
        private readonly bool leftRight;

        public Mirror(bool topBottom, bool leftRight) {
            this.topBottom = topBottom;
            this.leftRight = leftRight;
        }

        public void ApplyInPlace(Bitmap image) {
            Pixels.change(image, data => {
                int bpp = Pixels.bytesPerPixel(data.PixelFormat);
                byte[] src = Pixels.read(data);
                byte[] dst = new byte[src.Length];
                int w = data.Width, h = data.Height, stride = data.Stride;
                for (int y = 0; y < h; y++) {
                    int sy = topBottom ? h - 1 - y : y;
                    for (int x = 0; x < w; x++) {
                        int sx = leftRight ? w - 1 - x : x;
                        Buffer.BlockCopy(src, sy * stride + sx * bpp, dst, y * stride + x * bpp, bpp);
                    }
                }
                Pixels.write(data, dst);
            });
        }
    }

    /// <summary>
    /// Keeps or blacks out pixels by colour: a pixel is in range when its red, green and blue each lie in their range.
    /// FillOutsideRange (the default) blacks out the pixels outside the ranges; cleared, it blacks out those inside.
    /// </summary>
    public class ColorFiltering {
        private readonly IntRange red, green, blue;

        public ColorFiltering(IntRange red, IntRange green, IntRange blue) {
            this.red = red;
            this.green = green;
            this.blue = blue;
            FillOutsideRange = true;
        }

        public bool FillOutsideRange { get; set; }

        public void ApplyInPlace(BitmapData imageData) {
            int bpp = Pixels.bytesPerPixel(imageData.PixelFormat);
            byte[] px = Pixels.read(imageData);
            for (int y = 0; y < imageData.Height; y++) {
                for (int i = y * imageData.Stride, end = i + imageData.Width * bpp; i < end; i += bpp) {
                    bool inside = blue.IsInside(px[i]) && green.IsInside(px[i + 1]) && red.IsInside(px[i + 2]);
                    if (inside != FillOutsideRange) {
                        px[i] = px[i + 1] = px[i + 2] = 0;
                    }
                }
            }
            Pixels.write(imageData, px);
        }
    }

    /// <summary>Spreads each colour channel linearly so that its darkest value becomes 0 and its brightest 255.</summary>
    public class ContrastStretch {
        public void ApplyInPlace(Bitmap image) {
            Pixels.change(image, data => {
                int bpp = Pixels.bytesPerPixel(data.PixelFormat);
                byte[] px = Pixels.read(data);
                for (int c = 0; c < 3; c++) {
                    int min = 255, max = 0;
                    forEachPixel(data, bpp, i => {
                        min = System.Math.Min(min, px[i + c]);
                        max = System.Math.Max(max, px[i + c]);
                    });
                    if (max > min) {
                        forEachPixel(data, bpp, i => px[i + c] = (byte)((px[i + c] - min) * 255 / (max - min)));
                    }
                }
                Pixels.write(data, px);
            });
        }

        private static void forEachPixel(BitmapData data, int bpp, Action<int> work) {
            for (int y = 0; y < data.Height; y++) {
                for (int i = y * data.Stride, end = i + data.Width * bpp; i < end; i += bpp) {
                    work(i);
                }
            }
        }
    }

    /// <summary>Sharpens with the 3x3 kernel 0 -1 0 / -1 5 -1 / 0 -1 0 on each colour channel (edges repeat the border pixels).</summary>
    public class Sharpen {
        public void ApplyInPlace(Bitmap image) {
            Pixels.change(image, data => {
                int bpp = Pixels.bytesPerPixel(data.PixelFormat);
                byte[] src = Pixels.read(data);
                byte[] dst = (byte[])src.Clone();
                int w = data.Width, h = data.Height, stride = data.Stride;
                for (int y = 0; y < h; y++) {
                    int up = System.Math.Max(0, y - 1) * stride, down = System.Math.Min(h - 1, y + 1) * stride, row = y * stride;
                    for (int x = 0; x < w; x++) {
                        int left = System.Math.Max(0, x - 1) * bpp, right = System.Math.Min(w - 1, x + 1) * bpp, col = x * bpp;
                        for (int c = 0; c < 3; c++) {
                            int v = 5 * src[row + col + c] - src[up + col + c] - src[down + col + c] - src[row + left + c] - src[row + right + c];
                            dst[row + col + c] = (byte)System.Math.Max(0, System.Math.Min(255, v));
                        }
                    }
                }
                Pixels.write(data, dst);
            });
        }
    }

    /// <summary>Edge detector; the widget only constructs it and calls none of its members.</summary>
    public class SobelEdgeDetector {
    }

    /// <summary>
    /// Perspective warp of a quadrilateral of the source into a new NewWidth x NewHeight image: the corners of
    /// SourceQuadrilateral, in order, go to the top-left, top-right, bottom-right and bottom-left of the result
    /// (bilinear sampling). The result has the source's pixel format.
    /// </summary>
    public class SimpleQuadrilateralTransformation {
        public List<IntPoint> SourceQuadrilateral { get; set; }
        public int NewWidth { get; set; }
        public int NewHeight { get; set; }

        public Bitmap Apply(Bitmap image) {
            int bpp = Pixels.bytesPerPixel(image.PixelFormat);
            Bitmap result = new Bitmap(NewWidth, NewHeight, image.PixelFormat);
            BitmapData from = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
            BitmapData to = result.LockBits(new Rectangle(0, 0, NewWidth, NewHeight), ImageLockMode.WriteOnly, image.PixelFormat);
            try {
                byte[] src = Pixels.read(from);
                byte[] dst = new byte[System.Math.Abs(to.Stride) * NewHeight];
                double[] m = squareToQuad(SourceQuadrilateral);
                for (int y = 0; y < NewHeight; y++) {
                    double v = NewHeight > 1 ? (double)y / (NewHeight - 1) : 0;
                    for (int x = 0; x < NewWidth; x++) {
                        double u = NewWidth > 1 ? (double)x / (NewWidth - 1) : 0;
                        double z = m[6] * u + m[7] * v + 1;
                        double sx = (m[0] * u + m[1] * v + m[2]) / z;
                        double sy = (m[3] * u + m[4] * v + m[5]) / z;
                        sample(src, from, bpp, sx, sy, dst, y * to.Stride + x * bpp);
                    }
                }
                Pixels.write(to, dst);
            }
            finally {
                image.UnlockBits(from);
                result.UnlockBits(to);
            }
            return result;
        }

        /// <summary>
        /// The projective map (a b c / d e f / g h 1) taking the unit square's corners (0,0), (1,0), (1,1), (0,1)
        /// to the four points in turn.
        /// </summary>
        private static double[] squareToQuad(List<IntPoint> q) {
            double x0 = q[0].X, y0 = q[0].Y, x1 = q[1].X, y1 = q[1].Y, x2 = q[2].X, y2 = q[2].Y, x3 = q[3].X, y3 = q[3].Y;
            double sx = x0 - x1 + x2 - x3, sy = y0 - y1 + y2 - y3;
            double g = 0, h = 0;
            double den = (x1 - x2) * (y3 - y2) - (x3 - x2) * (y1 - y2);
            if ((sx != 0 || sy != 0) && den != 0) {
                g = (sx * (y3 - y2) - (x3 - x2) * sy) / den;
                h = ((x1 - x2) * sy - sx * (y1 - y2)) / den;
            }
            return new double[] {
                x1 - x0 + g * x1, x3 - x0 + h * x3, x0,
                y1 - y0 + g * y1, y3 - y0 + h * y3, y0,
                g, h
            };
        }

        /// <summary>Bilinear sample at (sx, sy), clamped to the image, into dst at offset o (alpha is copied from the nearest pixel).</summary>
        private static void sample(byte[] src, BitmapData d, int bpp, double sx, double sy, byte[] dst, int o) {
            sx = System.Math.Max(0, System.Math.Min(d.Width - 1, sx));
            sy = System.Math.Max(0, System.Math.Min(d.Height - 1, sy));
            int x0 = (int)sx, y0 = (int)sy;
            int x1 = System.Math.Min(d.Width - 1, x0 + 1), y1 = System.Math.Min(d.Height - 1, y0 + 1);
            double fx = sx - x0, fy = sy - y0;
            int p00 = y0 * d.Stride + x0 * bpp, p10 = y0 * d.Stride + x1 * bpp;
            int p01 = y1 * d.Stride + x0 * bpp, p11 = y1 * d.Stride + x1 * bpp;
            for (int c = 0; c < bpp; c++) {
                if (c == 3) {
                    dst[o + c] = src[(fx < 0.5 ? (fy < 0.5 ? p00 : p01) : (fy < 0.5 ? p10 : p11)) + c];
                    continue;
                }
                double top = src[p00 + c] * (1 - fx) + src[p10 + c] * fx;
                double bottom = src[p01 + c] * (1 - fx) + src[p11 + c] * fx;
                dst[o + c] = (byte)(top * (1 - fy) + bottom * fy + 0.5);
            }
        }
    }
}
