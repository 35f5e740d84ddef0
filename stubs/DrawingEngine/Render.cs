// A plain stand-in for the CAD engine the control is written against, not that engine:
// one parallel view with no perspective, drawing into the bitmap it is rendered to.
using System.Drawing;
using VectorDraw.Geometry;

namespace VectorDraw.Render
{
    /// <summary>
    /// World points go through CurrentMatrix into view coordinates; the view shows ViewSize
    /// drawing units over its Height pixels about ViewCenter, with y up in the view and down in
    /// pixels.
    /// </summary>
    public class vdRender
    {
        public enum VdConstPerspectiveMod
        {
            PerspectOFF = 0,
            PerspectON = 1,
        }

        internal Graphics mGraphics;

        public int Width { get; set; }
        public int Height { get; set; }
        public Point UpperLeft { get; }
        public gPoint ViewCenter { get; set; } = new gPoint();
        public double ViewSize { get; set; } = 100;
        public Matrix CurrentMatrix { get; set; } = new Matrix();
        /// <summary>
        /// The stand-in keeps no figures, so the extents are the empty box at the origin.
        /// </summary>
        public Box DrawingExtents { get; } = new Box(new gPoint(), new gPoint());

        public double PixelSize
        {
            get
            {
                return ViewSize / Height;
            }
        }
        public VdConstPerspectiveMod PerspectiveMod
        {
            get
            {
                return VdConstPerspectiveMod.PerspectOFF;
            }
        }

        /// <summary>
        /// View coordinates to pixels; z is kept.
        /// </summary>
        public Matrix GetProjectionMatrix()
        {
            Matrix matrix = new Matrix();
            matrix.TranslateMatrix(-ViewCenter.x, -ViewCenter.y, 0);
            matrix.ScaleMatrix(1 / PixelSize, -1 / PixelSize, 1);
            matrix.TranslateMatrix(UpperLeft.X + Width / 2d, UpperLeft.Y + Height / 2d, 0);
            return matrix;
        }
        internal Matrix Pixel2ViewMatrix
        {
            get
            {
                return GetProjectionMatrix().Inverse();
            }
        }
        public gPoint Pixel2View(Point pixel)
        {
            return Pixel2ViewMatrix.Transform(new gPoint(pixel.X, pixel.Y));
        }

        /// <summary>
        /// The near and far view depths of the drawing extents, and the view height.
        /// </summary>
        public Vector GetNearFarHeight()
        {
            Box box = new Box(DrawingExtents);
            box.TransformBy(CurrentMatrix);
            return new Vector(box.Max.z, box.Min.z, ViewSize);
        }
        /// <summary>
        /// The stand-in keeps no depth, so no pixel has a known 3D point.
        /// </summary>
        public gPoint GetPixel3dProjection(Point pixel, int size)
        {
            return null;
        }
        public gPoint ProjectTransform(gPoint point, Matrix world2view, Matrix projection)
        {
            Matrix matrix = new Matrix(world2view);
            matrix.Multiply(projection);
            return matrix.Transform(point);
        }
        /// <summary>
        /// Undoes ProjectTransform; a null world2view stops at view coordinates.
        /// </summary>
        public gPoint UnProjectTransform(gPoint point, Matrix world2view, Matrix projection)
        {
            Matrix matrix = new Matrix(world2view ?? new Matrix());
            matrix.Multiply(projection);
            return matrix.Inverse().Transform(point);
        }
    }

    public class RenderSelect
    {
        public enum SelectingMode
        {
            Window = 0,
            Cross = 1,
        }
    }

    public static class BitmapWrapper
    {
        public const System.Drawing.Imaging.PixelFormat DefaultPixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
    }

    /// <summary>
    /// The render settings of a document that the control reads.
    /// </summary>
    public class RenderProperties
    {
        public int PickSize { get; } = 5;
    }
}
