// Stand-in for AForge.NET's AForge.Math.Geometry: tells whether a blob's edge points outline a quadrilateral. Own code.
using System;
using System.Collections.Generic;

namespace AForge.Math.Geometry {
    public class SimpleShapeChecker {
        private const double MinAcceptableDistortion = 0.5;
        private const double RelativeDistortionLimit = 0.03;

        /// <summary>
        /// Finds four corners (the point furthest from the centre, the point furthest from that one, and on each
        /// side of the line between them the point furthest from it) and accepts them when the edge points lie on
        /// the four sides on average within 0.5 px plus 3 % of the mean side length. The corners come in clockwise
        /// order as seen on the image (y downwards), starting from the lower of the two leftmost corners (the
        /// bottom-left one of an upright page).
        /// </summary>
        public bool IsQuadrilateral(List<IntPoint> edgePoints, out List<IntPoint> corners) {
            corners = new List<IntPoint>();
            if (edgePoints == null || edgePoints.Count < 4) {
                return false;
            }
            double cx = 0, cy = 0;
            foreach (IntPoint p in edgePoints) {
                cx += p.X;
                cy += p.Y;
            }
            cx /= edgePoints.Count;
            cy /= edgePoints.Count;

            IntPoint a = furthest(edgePoints, cx, cy);
            IntPoint c = furthest(edgePoints, a.X, a.Y);
            IntPoint b = a, d = a;
            double bestB = 0, bestD = 0;
            foreach (IntPoint p in edgePoints) {
                double side = cross(a, c, p);
                if (side > bestB) {
                    bestB = side;
                    b = p;
                }
                else if (-side > bestD) {
                    bestD = -side;
                    d = p;
                }
            }
            double diagonal = distance(a, c);
            if (diagonal == 0 || bestB / diagonal < 1 || bestD / diagonal < 1) {
                return false;
            }

            List<IntPoint> quad = new List<IntPoint> { a, b, c, d };
            double meanSide = 0;
            for (int i = 0; i < 4; i++) {
                meanSide += distance(quad[i], quad[(i + 1) % 4]) / 4;
            }
            double meanDistance = 0;
            foreach (IntPoint p in edgePoints) {
                double nearest = double.MaxValue;
                for (int i = 0; i < 4; i++) {
                    nearest = System.Math.Min(nearest, segmentDistance(quad[i], quad[(i + 1) % 4], p));
                }
                meanDistance += nearest / edgePoints.Count;
            }
            if (meanDistance > MinAcceptableDistortion + RelativeDistortionLimit * meanSide) {
                return false;
            }

            // clockwise on screen (y downwards) is a positive shoelace sum
            double area2 = 0;
            for (int i = 0; i < 4; i++) {
                area2 += (double)quad[i].X * quad[(i + 1) % 4].Y - (double)quad[(i + 1) % 4].X * quad[i].Y;
            }
            if (area2 < 0) {
                quad.Reverse();
            }
            List<int> byX = new List<int> { 0, 1, 2, 3 };
            byX.Sort((i, j) => quad[i].X != quad[j].X ? quad[i].X.CompareTo(quad[j].X) : quad[j].Y.CompareTo(quad[i].Y));
            int start = quad[byX[0]].Y >= quad[byX[1]].Y ? byX[0] : byX[1];
            for (int i = 0; i < 4; i++) {
                corners.Add(quad[(start + i) % 4]);
            }
            return true;
        }

        private static IntPoint furthest(List<IntPoint> points, double x, double y) {
            IntPoint best = points[0];
            double bestDist = -1;
            foreach (IntPoint p in points) {
                double dist = (p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y);
                if (dist > bestDist) {
                    bestDist = dist;
                    best = p;
                }
            }
            return best;
        }

        /// <summary>Twice the signed area of the triangle a, b, p: which side of the line a-b the point p is on.</summary>
        private static double cross(IntPoint a, IntPoint b, IntPoint p) {
            return (double)(b.X - a.X) * (p.Y - a.Y) - (double)(b.Y - a.Y) * (p.X - a.X);
        }

        private static double distance(IntPoint a, IntPoint b) {
            return System.Math.Sqrt((double)(b.X - a.X) * (b.X - a.X) + (double)(b.Y - a.Y) * (b.Y - a.Y));
        }

        private static double segmentDistance(IntPoint a, IntPoint b, IntPoint p) {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            double t = len2 == 0 ? 0 : System.Math.Max(0, System.Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return System.Math.Sqrt(ex * ex + ey * ey);
        }
    }
}
