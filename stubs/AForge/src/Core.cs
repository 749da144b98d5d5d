// Stand-in for AForge.NET's core types (namespace AForge): an integer point and an integer range.
using System;

namespace AForge {
    /// <summary>A point with integer coordinates, in pixels.</summary>
    public struct IntPoint {
        public int X;
        public int Y;

        internal IntPoint(int x, int y) {
            X = x;
            Y = y;
        }
    }

    /// <summary>A closed range of integers, both ends included.</summary>
    public struct IntRange {
        internal readonly int Min;
        internal readonly int Max;

        public IntRange(int min, int max) {
            Min = min;
            Max = max;
        }

        internal bool IsInside(int x) {
            return x >= Min && x <= Max;
        }
    }
}
