// A plain stand-in for the CAD engine the control is written against, not that engine:
// a document with one layout that reads no drawing format and keeps no figures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;

namespace VectorDraw.Professional.vdObjects
{
    public class vdDocument
    {
        public delegate void AfterNewDocument(object sender);
        public delegate void AfterOpenDocument(object sender);
        public delegate void DrawAfterEventHandler(object sender, vdRender render);

        public event AfterNewDocument OnAfterNewDocument;
        public event AfterOpenDocument OnAfterOpenDocument;
        public event DrawAfterEventHandler OnDrawAfter;

        public vdDocument()
        {
            ActiveLayOut = new vdLayout(this);
        }

        public vdLayout ActiveLayOut { get; private set; }
        public RenderProperties GlobalRenderProperties { get; } = new RenderProperties();
        public double MouseWheelZoomScale { get; } = 1.2;

        public vdRender ActiveRender
        {
            get
            {
                return ActiveLayOut.Render;
            }
        }
        public gPoint ViewCenter { get { return ActiveLayOut.ViewCenter; } set { ActiveLayOut.ViewCenter = value; } }
        public Matrix Pixel2ViewMatrix
        {
            get
            {
                return ActiveRender.Pixel2ViewMatrix;
            }
        }

        /// <summary>
        /// Empties the document and resets the view.
        /// </summary>
        public void New()
        {
            ActiveLayOut = new vdLayout(this);
            OnAfterNewDocument?.Invoke(this);
        }
        public bool Open(string path)
        {
            if (!File.Exists(path))
                return false;
            using (FileStream stream = File.OpenRead(path))
            {
                Read(stream);
            }
            OnAfterOpenDocument?.Invoke(this);
            return true;
        }
        /// <summary>
        /// The stand-in reads no drawing format, compressed or not.
        /// </summary>
        public bool LoadFromMemory(Stream stream, bool compressed)
        {
            return Read(stream);
        }
        /// <summary>
        /// Fits the view to the drawing extents; an empty drawing keeps the view size.
        /// </summary>
        public void ZoomExtents()
        {
            vdRender render = ActiveRender;
            Box box = new Box(render.DrawingExtents);
            box.TransformBy(render.CurrentMatrix);
            render.ViewCenter = new gPoint(box.MidPoint.x, box.MidPoint.y);
            double size = Math.Max(box.Max.y - box.Min.y, (box.Max.x - box.Min.x) * render.Height / render.Width);
            if (size > 0)
                render.ViewSize = size;
        }

        /// <summary>
        /// Reads the stream to its end into an emptied document, keeping no figures, and answers
        /// whether it held data.
        /// </summary>
        internal bool Read(Stream stream)
        {
            ActiveLayOut = new vdLayout(this);
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            return data.Length > 0;
        }
        internal void DrawAfter(vdRender render)
        {
            OnDrawAfter?.Invoke(this, render);
        }
    }
}

namespace VectorDraw.Professional.vdPrimaries
{
    public interface IvdRenderingView
    {
        vdRender Render { get; }
        gPoint ViewCenter { get; set; }
        double ViewSize { get; set; }
        Matrix World2ViewMatrix { get; set; }
    }

    public class vdFigure
    {
        public bool HighLight { get; set; }
    }

    public class vdLayout : IvdRenderingView
    {
        private vdDocument mDocument;

        internal vdLayout(vdDocument document)
        {
            mDocument = document;
        }

        public vdRender Render { get; } = new vdRender();
        public Color BkColorEx { get; set; } = Color.White;
        public List<vdFigure> Entities { get; } = new List<vdFigure>();
        public vdViewport ActiveViewPort
        {
            get
            {
                return null;
            }
        }
        public gPoint ViewCenter { get { return Render.ViewCenter; } set { Render.ViewCenter = value; } }
        public double ViewSize { get { return Render.ViewSize; } set { Render.ViewSize = value; } }
        public Matrix World2ViewMatrix { get { return Render.CurrentMatrix; } set { Render.CurrentMatrix = value; } }

        /// <summary>
        /// The layout holds no viewports.
        /// </summary>
        public vdViewport GetViewportFromPoint(Point pixel)
        {
            return null;
        }
        /// <summary>
        /// The stand-in's figures hold no geometry, so no pixel lies on one.
        /// </summary>
        public vdFigure GetEntityFromPoint(Point pixel, int pickSize, bool checkLockLayer)
        {
            return null;
        }
        /// <summary>
        /// Sizes the render to the bitmap, clears it with BkColorEx and raises the document's
        /// OnDrawAfter while the render draws into the bitmap.
        /// </summary>
        public void RenderToBitmap(Bitmap bitmap)
        {
            Render.Width = bitmap.Width;
            Render.Height = bitmap.Height;
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(BkColorEx);
                Render.mGraphics = graphics;
                mDocument.DrawAfter(Render);
                Render.mGraphics = null;
            }
        }
        /// <summary>
        /// Draws the X, Y and Z axes from the world origin, a tenth of the view height long.
        /// The stand-in keeps no other axis option, so the fourth flag changes nothing.
        /// </summary>
        public void DrawCCSAxis(vdRender render, bool drawX, bool drawY, bool drawZ, bool option, Color xColor, Color yColor, Color zColor)
        {
            double length = render.ViewSize / 10;
            Matrix world2pixel = new Matrix(render.CurrentMatrix);
            world2pixel.Multiply(render.GetProjectionMatrix());
            gPoint origin = world2pixel.Transform(new gPoint());
            DrawAxis(render, drawX, xColor, origin, world2pixel.Transform(new gPoint(length, 0, 0)));
            DrawAxis(render, drawY, yColor, origin, world2pixel.Transform(new gPoint(0, length, 0)));
            DrawAxis(render, drawZ, zColor, origin, world2pixel.Transform(new gPoint(0, 0, length)));
        }
        private static void DrawAxis(vdRender render, bool draw, Color color, gPoint from, gPoint to)
        {
            if (!draw)
                return;
            using (Pen pen = new Pen(color))
            {
                render.mGraphics.DrawLine(pen, (float)from.x, (float)from.y, (float)to.x, (float)to.y);
            }
        }
    }

    public class vdLayoutSplit : vdLayout
    {
        internal vdLayoutSplit(vdDocument document) : base(document)
        {
        }
    }
}

namespace VectorDraw.Professional.vdFigures
{
    public class vdViewport : vdFigure, IvdRenderingView
    {
        public vdRender Render { get; } = new vdRender();
        public gPoint ViewCenter { get { return Render.ViewCenter; } set { Render.ViewCenter = value; } }
        public double ViewSize { get { return Render.ViewSize; } set { Render.ViewSize = value; } }
        public Matrix World2ViewMatrix { get { return Render.CurrentMatrix; } set { Render.CurrentMatrix = value; } }
    }

    public class vdDimension : vdFigure
    {
    }

    public class vdText : vdFigure
    {
    }

    public class vdMText : vdFigure
    {
    }
}

namespace VectorDraw.Professional.vdCollections
{
    public class vdSelection : IEnumerable<vdFigure>
    {
        private List<vdFigure> mItems = new List<vdFigure>();
        private vdDocument mDocument;

        public bool FreezeEvents { get; set; }
        public int Count
        {
            get
            {
                return mItems.Count;
            }
        }

        /// <summary>
        /// With checkDuplicate set, a figure already in the selection is not added again.
        /// </summary>
        public void AddItem(vdFigure item, bool checkDuplicate)
        {
            if (!checkDuplicate || !mItems.Contains(item))
                mItems.Add(item);
        }
        public void RemoveAll()
        {
            mItems.Clear();
        }
        public void SetUnRegisterDocument(vdDocument document)
        {
            mDocument = document;
        }
        /// <summary>
        /// Adds the figures of the document's active layout that the view polygon holds or
        /// crosses. The stand-in's figures hold no geometry, so none is added.
        /// </summary>
        public void Select(RenderSelect.SelectingMode mode, gPoints points)
        {
        }

        public IEnumerator<vdFigure> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace VectorDraw.Professional.Components
{
    public class vdDocumentComponent : IDisposable
    {
        public vdDocument Document { get; private set; } = new vdDocument();

        public void Dispose()
        {
            Document = null;
        }
    }

    public static class LicManager
    {
        /// <summary>
        /// The licence check stays in force: the stand-in always refuses and returns no licence.
        /// </summary>
        public static object Validate(Type type, object instance, Assembly callingAssembly)
        {
            return null;
        }
    }
}

namespace VectorDraw.Professional.ActionUtilities
{
    public static class vdCommandAction
    {
        /// <summary>
        /// Asks for a file with an open-file dialog and opens it in the document.
        /// </summary>
        public static void OpenEx(vdDocument document)
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    document.Open(dialog.FileName);
            }
        }
    }
}

namespace vdDXF
{
    public static class vdDXFopen
    {
        /// <summary>
        /// As vdDocument.LoadFromMemory, for DXF.
        /// </summary>
        public static bool LoadFromStream(vdDocument document, Stream stream)
        {
            return document.Read(stream);
        }
    }
}
