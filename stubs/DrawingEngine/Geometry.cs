// A plain stand-in for the CAD engine the control is written against, not that engine:
// the geometry the control's pan, orbit and wheel zoom compute through.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VectorDraw.Geometry
{
    public class gPoint
    {
        public double x;
        public double y;
        public double z;

        public gPoint()
        {
        }
        public gPoint(double x, double y) : this(x, y, 0)
        {
        }
        public gPoint(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public gPoint(gPoint point) : this(point.x, point.y, point.z)
        {
        }

        public static gPoint operator +(gPoint a, gPoint b)
        {
            return new gPoint(a.x + b.x, a.y + b.y, a.z + b.z);
        }
        public static gPoint operator -(gPoint a, gPoint b)
        {
            return new gPoint(a.x - b.x, a.y - b.y, a.z - b.z);
        }
        public static gPoint operator *(gPoint a, double scale)
        {
            return new gPoint(a.x * scale, a.y * scale, a.z * scale);
        }
        public static double Distance2D(gPoint a, gPoint b)
        {
            return Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
        }
    }

    public class gPoints : List<gPoint>
    {
    }

    public class Vector
    {
        public double x;
        public double y;
        public double z;

        public Vector(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        /// <summary>
        /// The unit vector at the given angle in the xy plane.
        /// </summary>
        public Vector(double angle) : this(Math.Cos(angle), Math.Sin(angle), 0)
        {
        }
    }

    /// <summary>
    /// A 4×4 matrix that maps column points. Each call appends its transform after those already
    /// in the matrix, so the first call is applied to a point first.
    /// </summary>
    public class Matrix
    {
        private double[,] m = { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };

        public Matrix()
        {
        }
        public Matrix(Matrix matrix)
        {
            m = (double[,])matrix.m.Clone();
        }

        public void Multiply(Matrix matrix)
        {
            Append(matrix.m);
        }
        public void TranslateMatrix(gPoint offset)
        {
            TranslateMatrix(offset.x, offset.y, offset.z);
        }
        public void TranslateMatrix(double dx, double dy, double dz)
        {
            Append(new double[,] { { 1, 0, 0, dx }, { 0, 1, 0, dy }, { 0, 0, 1, dz }, { 0, 0, 0, 1 } });
        }
        internal void ScaleMatrix(double sx, double sy, double sz)
        {
            Append(new double[,] { { sx, 0, 0, 0 }, { 0, sy, 0, 0 }, { 0, 0, sz, 0 }, { 0, 0, 0, 1 } });
        }
        public void RotateZMatrix(double angle)
        {
            RotateAboutAxis(new Vector(0, 0, 1), angle);
        }
        public void RotateAboutAxis(Vector axis, double angle)
        {
            double length = Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            double x = axis.x / length, y = axis.y / length, z = axis.z / length;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            Append(new double[,]
            {
                { t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0 },
                { t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0 },
                { t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0 },
                { 0, 0, 0, 1 }
            });
        }
        public void Transform(gPoints points)
        {
            for (int i = 0; i < points.Count; i++)
                points[i] = Transform(points[i]);
        }
        internal gPoint Transform(gPoint p)
        {
            return new gPoint(
                m[0, 0] * p.x + m[0, 1] * p.y + m[0, 2] * p.z + m[0, 3],
                m[1, 0] * p.x + m[1, 1] * p.y + m[1, 2] * p.z + m[1, 3],
                m[2, 0] * p.x + m[2, 1] * p.y + m[2, 2] * p.z + m[2, 3]);
        }

        /// <summary>
        /// The inverse, by Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        internal Matrix Inverse()
        {
            double[,] a = (double[,])m.Clone();
            Matrix inverse = new Matrix();
            double[,] b = inverse.m;
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                        pivot = row;
                for (int k = 0; k < 4; k++)
                {
                    double t = a[col, k]; a[col, k] = a[pivot, k]; a[pivot, k] = t;
                    t = b[col, k]; b[col, k] = b[pivot, k]; b[pivot, k] = t;
                }
                double d = a[col, col];
                for (int k = 0; k < 4; k++)
                {
                    a[col, k] /= d;
                    b[col, k] /= d;
                }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col) continue;
                    double f = a[row, col];
                    for (int k = 0; k < 4; k++)
                    {
                        a[row, k] -= f * a[col, k];
                        b[row, k] -= f * b[col, k];
                    }
                }
            }
            return inverse;
        }

        private void Append(double[,] t)
        {
            double[,] r = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += t[i, k] * m[k, j];
            m = r;
        }
    }

    /// <summary>
    /// An axis-aligned box; it enumerates its eight corner points.
    /// </summary>
    public class Box : IEnumerable<gPoint>
    {
        internal gPoint Min;
        internal gPoint Max;

        public Box(gPoint p1, gPoint p2)
        {
            Min = new gPoint(Math.Min(p1.x, p2.x), Math.Min(p1.y, p2.y), Math.Min(p1.z, p2.z));
            Max = new gPoint(Math.Max(p1.x, p2.x), Math.Max(p1.y, p2.y), Math.Max(p1.z, p2.z));
        }
        public Box(Box box) : this(box.Min, box.Max)
        {
        }

        public gPoint MidPoint
        {
            get
            {
                return (Min + Max) * 0.5;
            }
        }

        /// <summary>
        /// Becomes the box that holds the transformed corners.
        /// </summary>
        public void TransformBy(Matrix matrix)
        {
            gPoints corners = new gPoints();
            corners.AddRange(this);
            matrix.Transform(corners);
            Min = new gPoint(corners[0]);
            Max = new gPoint(corners[0]);
            foreach (gPoint p in corners)
            {
                Min = new gPoint(Math.Min(Min.x, p.x), Math.Min(Min.y, p.y), Math.Min(Min.z, p.z));
                Max = new gPoint(Math.Max(Max.x, p.x), Math.Max(Max.y, p.y), Math.Max(Max.z, p.z));
            }
        }

        public IEnumerator<gPoint> GetEnumerator()
        {
            for (int i = 0; i < 8; i++)
                yield return new gPoint((i & 1) == 0 ? Min.x : Max.x, (i & 2) == 0 ? Min.y : Max.y, (i & 4) == 0 ? Min.z : Max.z);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class Globals
    {
        public const double Default3DMatrixEquality = 1e-8;

        public static bool AreEqualLength(double a, double b)
        {
            return AreEqual(a, b, 1e-10);
        }
        public static bool AreEqual(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }
        /// <summary>
        /// The angle from p1 to p2 in the xy plane, from 0 up to 2π.
        /// </summary>
        public static double GetAngle(gPoint p1, gPoint p2)
        {
            double angle = Math.Atan2(p2.y - p1.y, p2.x - p1.x);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }
}
