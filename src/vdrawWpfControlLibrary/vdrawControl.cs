/*
 * Hosts a VectorDraw document in a WPF user control by rendering the active layout into a GDI+
 * bitmap and showing that bitmap as the background of mCanvas. Redraw only enables a dispatcher
 * timer, and the timer's tick does the actual render, so requests made between ticks collapse into
 * one render. Mouse input on the canvas drives several actions: panning and Alt-drag rotation
 * through the pan button, wheel zoom, and click or rubber-band selection with highlighting. Escape
 * in the host window clears the selection. Assigning the Drawing dependency property loads a
 * stream into the document. Loaded attaches the handlers, Unloaded detaches them, and Dispose
 * releases the document, bitmap and license.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Threading;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using System.Reflection;
using System.ComponentModel;

namespace vdrawWpfControlLibrary
{
public partial class vdrawControl : System.Windows.Controls.UserControl , IDisposable
{
    /// <summary>
    /// Chooses the loader that DrawingChanged applies to the Drawing stream. VDML and VDCL both go
    /// through document.LoadFromMemory, with its flag false and true respectively, and DXF goes
    /// through vdDXFopen.LoadFromStream.
    /// </summary>
    public enum DrawingStreamTypeEnum
    {
        VDML = 0,
        VDCL = 1,
        DXF = 2,

    }
    /// <summary>
    /// Governs how clicks fill mSelection in vdraw_MouseDown. Default adds each picked entity and
    /// starts a rubber band on empty space, and SelectOnlyOneEntity keeps only the latest pick.
    /// SelectOnlyOneDimensionOrText keeps only a picked dimension, text or multiline text. None
    /// matches no branch, so clicks select nothing.
    /// </summary>
    public enum vdSelectionModeEnum
    { 
        Default=0,
        SelectOnlyOneEntity=1,
        SelectOnlyOneDimensionOrText=2,
        None=3
    }
    /// <summary>
    /// Names the button whose press starts a pan, or a rotation when Alt is held, in
    /// vdraw_MouseDown.
    /// </summary>
    public enum PanMouseButtonsEnum
    { Middle=1,Left=0,Right=2,XButton1=3,XButton2=4}

    /// <summary>
    /// Tracks the drag in progress: vdraw_MouseDown sets it, vdraw_MouseMove and vdraw_MouseUp read
    /// it, and it returns to None on mouse up or when the pointer leaves the canvas.
    /// </summary>
    private enum ActiveCommand
    {
        None = 0,
        Pan = 1,
        DynRotate = 2,
        Select = 3,
    }


    /// <summary>
    /// Process-wide singleton that layers Mouse.OverrideCursor settings. Each Use pushes a cursor
    /// and makes it the override, and each Dispose pops one and restores the cursor beneath it.
    /// When the stack is empty, the override is cleared, so nested using blocks unwind in order.
    /// </summary>
    public class CursorStack : IDisposable
    {
        /// <summary>
        /// Stack of cursors. The <see cref="CurrentCursor"/> is at the top.
        /// `cursors will be popped off as they are <see cref="Dispose"/>d.
        /// </summary>
        protected Stack<Cursor> stack = new Stack<Cursor>();

        /// <summary>
        /// Created lazily on first access to Instance and shared by every control in the process.
        /// </summary>
        protected static CursorStack instance;

        public static CursorStack Instance
        {
            get { return (instance == null) ? instance = new CursorStack() : instance; }
        }

        /// <summary>
        /// Set a new cursor.
        /// </summary>
        /// <param name="cursor">Cursor to set</param>
        /// <returns>The singleton instance of <see cref="CursorStack"/>, for use with <see cref="IDisposable"/>/<c>using</c>.</returns>
        public static CursorStack Use(Cursor cursor)
        {
            Instance.UseCursor(cursor);
            return Instance;
        }

        /// <summary>
        /// Protected constructor prevents other instances from being created.
        /// </summary>
        protected CursorStack() { }

        public void UseCursor(Cursor cursor)
        {
            stack.Push(cursor);
            // The override is assigned only when it differs, so pushing the cursor already in
            // force leaves Mouse.OverrideCursor untouched.
            if (Mouse.OverrideCursor != cursor)
                Mouse.OverrideCursor = cursor;
        }

        public void Dispose()
        {
            // The pop is guarded, so a Dispose with nothing pushed does not throw and simply ends
            // with the override cleared.
            if (stack.Count > 0)
                stack.Pop();
            Cursor newc = (stack.Count > 0) ? stack.Peek() : null;
            if (Mouse.OverrideCursor != newc)
                Mouse.OverrideCursor = newc;
        }
    }
    /// <summary>
    /// Cursor shown over the control and pushed onto CursorStack during rendering, picking and
    /// mouse moves; the vdCursor setter applies a new value to this.Cursor at once.
    /// </summary>
    Cursor mvdCursor = Cursors.Cross;


    public Cursor vdCursor
    {
        get { return mvdCursor; }
        set { mvdCursor = value;
            this.Cursor = mvdCursor;
        }
    }
   bool mOpenDrawingWhenDrop = true;
   bool mShowAxis = true;
   public bool OpenDrawingWhenDrop { get { return mOpenDrawingWhenDrop; } set { mOpenDrawingWhenDrop=value;} }
    public bool ShowAxis { get { return mShowAxis; } set { mShowAxis = value; } }
    /// <summary>
    /// DrawingChanged is the change callback, so assigning or binding a new IDrawing loads its
    /// stream into this control's document.
    /// </summary>
    public static readonly DependencyProperty DrawingProperty = DependencyProperty.Register("Drawing", typeof(IDrawing), typeof(vdrawControl), new UIPropertyMetadata(DrawingChanged));
    public IDrawing Drawing
    {
        get
        {
            return (IDrawing)GetValue(DrawingProperty);
        }
        set
        {
            SetValue(DrawingProperty, value);
        }
    }
    /// <summary>
    /// Returns early for a sender that is not a vdrawControl, a null value or a null ModelData.
    /// Otherwise it loads the stream with the loader chosen by DrawingType.
    /// </summary>
    private static void DrawingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        vdrawControl d = sender as vdrawControl;
        if (d == null)
            return;

        IDrawing drawing = e.NewValue as IDrawing;
        if (drawing == null || drawing.ModelData==null)
            return;

        // Rewinding lets a stream that was already read load from its start; a non-seekable stream
        // is read from wherever it currently stands.
        if (drawing.ModelData.CanSeek)
            drawing.ModelData.Seek(0, System.IO.SeekOrigin.Begin);
        bool redraw = false;
        switch (drawing.DrawingType)
        {
            case DrawingStreamTypeEnum.VDML:
                redraw=d.document.LoadFromMemory(drawing.ModelData, false);
                break;  
            case DrawingStreamTypeEnum.VDCL:
                redraw=d.document.LoadFromMemory(drawing.ModelData, true);
                break;
            case DrawingStreamTypeEnum.DXF:
                redraw = vdDXF.vdDXFopen.LoadFromStream(d.document, drawing.ModelData);
                break;
        }

        // A failed load or a DrawingType outside the three cases leaves redraw false, so the image
        // on screen is not refreshed.
        if (redraw)
            d.Redraw();
    }

    public vdSelectionModeEnum SelectionMode { get { return mSelectionMode; } set { mSelectionMode = value; } }
       
    private vdSelectionModeEnum mSelectionMode = vdSelectionModeEnum.Default;

    /// <summary>
    /// Returns null once Dispose has released vddocComponent.
    /// </summary>
    public VectorDraw.Professional.vdObjects.vdDocument document { get { return (vddocComponent == null) ? null : vddocComponent.Document; } }
    /// <summary>
    /// Redraw only enables this timer, and the next Tick disables it and renders once. Ten Redraw
    /// calls between ticks therefore cost a single render.
    /// </summary>
    DispatcherTimer dispatcherTimer = new DispatcherTimer();
    VectorDraw.Professional.Components.vdDocumentComponent vddocComponent = new VectorDraw.Professional.Components.vdDocumentComponent();

    /// <summary>
    /// Replaced by Cross or Window in vdraw_MouseMove before any box selection, because
    /// vdraw_MouseUp selects only after a move has given the rectangle a non-zero size.
    /// </summary>
    VectorDraw.Render.RenderSelect.SelectingMode mSelectingMode = (VectorDraw.Render.RenderSelect.SelectingMode)6;

   PanMouseButtonsEnum mPanMouseButton = PanMouseButtonsEnum.Left;
    public  PanMouseButtonsEnum PanMouseButton { get { return mPanMouseButton; } set { mPanMouseButton = value; } }

    /// <summary>
    /// Window hosting the control, looked up on Loaded so that Escape reaches window_KeyDown even
    /// when the canvas lacks focus; null while unloaded.
    /// </summary>
    Window window = null;

    /// <summary>
    /// Validates the license first, then builds the XAML content so that mCanvas exists before it
    /// is configured. Event wiring is left to Loaded.
    /// </summary>
    public vdrawControl()
    {
        license = VectorDraw.Professional.Components.LicManager.Validate(typeof(vdrawControl), this, Assembly.GetCallingAssembly()) as System.ComponentModel.License;
        InitializeComponent();
        ib = new ImageBrush();
        mSelection = new VectorDraw.Professional.vdCollections.vdSelection();
        mCanvas.AllowDrop = true;
        mCanvas.Focusable = true;
        this.AllowDrop = true;
        this.Cursor = mvdCursor;
        this.Focusable = true;
        // TimeSpan(long) counts 100-nanosecond ticks, so this interval is 100 ticks, or 10
        // microseconds.
        dispatcherTimer.Interval = new TimeSpan(100);
       
        Loaded += new RoutedEventHandler(vdrawControl_Loaded);
        Unloaded += new RoutedEventHandler(vdrawControl_Unloaded);
    }

    /// <summary>
    /// Unloading detaches the timer, window, canvas and document handlers so the window does not
    /// keep this control alive and they are not attached twice; Loaded attaches them again.
    /// </summary>
    void vdrawControl_Unloaded(object sender, RoutedEventArgs e)
    {
        mCanvas.MouseMove -= new MouseEventHandler(vdraw_MouseMove);
        mCanvas.MouseDown -= new MouseButtonEventHandler(vdraw_MouseDown);
        mCanvas.MouseUp -= new MouseButtonEventHandler(vdraw_MouseUp);
        mCanvas.MouseLeave -= new MouseEventHandler(vdraw_MouseLeave);
        mCanvas.MouseWheel -= new MouseWheelEventHandler(vdraw_MouseWheel);
        mCanvas.Drop -= new DragEventHandler(vdraw_Drop);
        document.OnAfterNewDocument -= new vdDocument.AfterNewDocument(document_OnAfterNewDocument);
        document.OnAfterOpenDocument -= new vdDocument.AfterOpenDocument(document_OnAfterOpenDocument);
        dispatcherTimer.Tick-=new EventHandler(dispatcherTimer_Tick);
        dispatcherTimer.Stop();
        if (window != null)
        {
            window.KeyDown -= new KeyEventHandler(window_KeyDown);
        }
        window = null;
    }

    /// <summary>
    /// Attaches the canvas mouse and drop handlers, the document new and open handlers, the redraw
    /// timer and the window key handler. vdrawControl_Unloaded removes the same set, so each load
    /// and unload cycle leaves one subscription of each.
    /// </summary>
    void vdrawControl_Loaded(object sender, RoutedEventArgs e)
    {
        mCanvas.MouseMove += new MouseEventHandler(vdraw_MouseMove);

        mCanvas.MouseDown += new MouseButtonEventHandler(vdraw_MouseDown);
        mCanvas.MouseUp += new MouseButtonEventHandler(vdraw_MouseUp);

        mCanvas.MouseLeave += new MouseEventHandler(vdraw_MouseLeave);
        mCanvas.MouseWheel += new MouseWheelEventHandler(vdraw_MouseWheel);

        mCanvas.Drop += new DragEventHandler(vdraw_Drop);
        document.OnAfterNewDocument += new vdDocument.AfterNewDocument(document_OnAfterNewDocument);
        document.OnAfterOpenDocument += new vdDocument.AfterOpenDocument(document_OnAfterOpenDocument);

        dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
        // Enabling the timer queues a first render once the control is loaded.
        dispatcherTimer.IsEnabled = true;
        dispatcherTimer.Start();
        // GetWindow yields null when the canvas is not inside a Window, and Escape handling is
        // then skipped.
        window = System.Windows.Window.GetWindow(mCanvas);
        if (window != null)
        {
            window.KeyDown += new KeyEventHandler(window_KeyDown);
        }

    }
    System.ComponentModel.License license = null;

    /// <summary>
    /// Unhooks everything and releases owned resources. The document handlers are removed before
    /// vddocComponent is disposed and set to null, because the document property returns null from
    /// then on and a second Dispose skips that block.
    /// </summary>
    public void Dispose()
    {
        Loaded -= new RoutedEventHandler(vdrawControl_Loaded);
        Unloaded -= new RoutedEventHandler(vdrawControl_Unloaded);
        if (window != null)
        {
            window.KeyDown -= new KeyEventHandler(window_KeyDown);
        }
        window = null;
        dispatcherTimer.Tick-=new EventHandler(dispatcherTimer_Tick);
        if (dispatcherTimer.IsEnabled) dispatcherTimer.Stop();
        // Empties the selection before dropping the reference; figures are not un-highlighted
        // here, unlike ClearSelection.
        if (mSelection != null) mSelection.RemoveAll();
        mSelection = null;
        if (mCanvas != null)
        {
            // Clearing the background and the brush image lets go of the last rendered
            // BitmapSource.
            mCanvas.Background = null;
            ib.ImageSource = null;
            mCanvas.MouseMove-=new MouseEventHandler(vdraw_MouseMove);
            mCanvas.MouseDown-=new MouseButtonEventHandler(vdraw_MouseDown);
            mCanvas.MouseUp-=new MouseButtonEventHandler(vdraw_MouseUp);
            mCanvas.MouseLeave-=new MouseEventHandler(vdraw_MouseLeave);
            mCanvas.MouseWheel-=new MouseWheelEventHandler(vdraw_MouseWheel);
            mCanvas.Drop-=new DragEventHandler(vdraw_Drop);
        }

        if (document != null)
        {
            document.OnAfterNewDocument-=new vdDocument.AfterNewDocument(document_OnAfterNewDocument);
            document.OnAfterOpenDocument -= new vdDocument.AfterOpenDocument(document_OnAfterOpenDocument);
            vddocComponent.Dispose();
            vddocComponent = null;
        }
        if (bmp != null)
            bmp.Dispose();
        bmp = null;
        if (license != null)
        { 
            license.Dispose();
            this.license = null;
        }
    }

    /// <summary>
    /// Disabling first makes each tick a one-shot render; another Redraw is needed before the image
    /// is rendered again.
    /// </summary>
    void dispatcherTimer_Tick(object sender, EventArgs e)
    {
        dispatcherTimer.IsEnabled = false;
        UpdateImageSource(); 
    }
    /// <summary>
    /// Only schedules a render: the image changes on the next timer tick, not during this call.
    /// </summary>
    public void Redraw()
    {
        dispatcherTimer.IsEnabled = true;
    }
    /// <summary>
    /// A null name delegates to vdCommandAction.OpenEx and returns true; any other name returns
    /// whatever document.Open reports.
    /// </summary>
    public bool Open(string Filename)
    {
        if (Filename == null)
        {
            VectorDraw.Professional.ActionUtilities.vdCommandAction.OpenEx(document);
            return true;
        }
        return document.Open(Filename);
    }
    /// <summary>
    /// The image is refreshed through document_OnAfterNewDocument, which queues a Redraw when the
    /// document raises OnAfterNewDocument.
    /// </summary>
    public void New()
    {
        document.New();
    }
    public void ZoomExtends()
    {
        document.ZoomExtents();
        Redraw();
    }
    /// <summary>
    /// Hooked in Loaded, so a document opened by any path, including a drop, queues a render.
    /// </summary>
    void document_OnAfterOpenDocument(object sender)
    {
        Redraw();
    }
    void document_OnAfterNewDocument(object sender)
    {
        Redraw();
    }

    /// <summary>
    /// Keeps bmp matching the canvas size. A zero width or height disposes it and leaves it null,
    /// which makes UpdateImageSource skip rendering.
    /// </summary>
    void EnsureBitmap() 
    {
        if (mCanvas.Width == 0 || mCanvas.Height == 0) 
        { 
            if (bmp != null)
                bmp.Dispose();
            bmp = null; 
            return; 
        }
        // The bitmap is reused while the canvas size is unchanged and reallocated only when the
        // size changes, truncating fractional sizes to whole pixels; the old one is disposed.
        if (bmp == null || bmp.Width != (int)mCanvas.Width || bmp.Height != (int)mCanvas.Height) 
        { 
            if (bmp != null)
                bmp.Dispose();
            bmp = new System.Drawing.Bitmap((int)mCanvas.Width, (int)mCanvas.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb); 
        }
    }

    /// <summary>
    /// GDI+ bitmap the layout renders into; this control owns it and disposes it on resize and in
    /// Dispose.
    /// </summary>
    System.Drawing.Bitmap bmp = null;
    /// <summary>
    /// Brush that shows the rendered image as the canvas background; its ImageSource is replaced on
    /// every render.
    /// </summary>
    ImageBrush ib = null;
    ActiveCommand mActiveCommand = ActiveCommand.None;

    /// <summary>
    /// Canvas position of the last mouse press. It serves as the pan origin, the rotation press
    /// point and the rubber-band anchor.
    /// </summary>
    Point Pan_Point;
    /// <summary>
    /// Document view center at the press. Pan offsets are added to this value rather than to the
    /// current center, so a drag does not compound from move to move.
    /// </summary>
    VectorDraw.Geometry.gPoint Pan_ViewCenter;
    /// <summary>
    /// Render matrix captured when an Alt-drag starts. Each move rotates a fresh copy of it, so the
    /// view depends only on the press and current positions.
    /// </summary>
    VectorDraw.Geometry.Matrix DynRotate_curmat;
    /// <summary>
    /// Rotation pivot: the view center with z set to the depth midpoint of the drawing extents in
    /// view space.
    /// </summary>
    VectorDraw.Geometry.gPoint DynRotate_org;


    /// <summary>
    /// Rubber-band rectangle on mCanvas while a Select drag is active; it is removed on mouse up or
    /// mouse leave.
    /// </summary>
    Rectangle mSelectRect;
    /// <summary>
    /// Figures currently selected and highlighted; ClearSelection empties it.
    /// </summary>
    VectorDraw.Professional.vdCollections.vdSelection mSelection;

    /// <summary>
    /// Renders the active layout into bmp and passes its pixels to WPF as the canvas background. A
    /// SolidColorBrush background on the control is copied into the layout's BkColorEx first, so
    /// the drawing background matches it; other brush types leave the layout color as it was.
    /// </summary>
    public void UpdateImageSource() 
    {
        using (CursorStack.Use(mvdCursor))
        {
            EnsureBitmap();
            if (bmp != null)
            {
                var oldCursor = this.Cursor;
                this.Cursor = Cursors.Wait;
                if (this.Background != null && this.Background is System.Windows.Media.SolidColorBrush)
                {
                    System.Windows.Media.Color clr = ((System.Windows.Media.SolidColorBrush)this.Background).Color;
                    document.ActiveLayOut.BkColorEx = System.Drawing.Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
                }

                // The axis handler is attached only around this RenderToBitmap call, so the axes
                // appear only in this control's image.
                document.OnDrawAfter += new vdDocument.DrawAfterEventHandler(document_OnDrawAfter);
                document.ActiveLayOut.RenderToBitmap(bmp);
                document.OnDrawAfter -= new vdDocument.DrawAfterEventHandler(document_OnDrawAfter);

                // Paint the actual image
                System.Drawing.Imaging.BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, VectorDraw.Render.BitmapWrapper.DefaultPixelFormat);
                // Create reads Height × Stride bytes from Scan0, so it must run before UnlockBits.
                // At 96 DPI one bitmap pixel is one device-independent unit; an 800-pixel-wide
                // Pbgra32 image has a stride of 3200 bytes.
                var imageSource = System.Windows.Media.Imaging.BitmapSource.Create(bmp.Width, bmp.Height, 96.0, 96.0, System.Windows.Media.PixelFormats.Pbgra32, null, data.Scan0, data.Height * data.Stride, data.Stride);
                bmp.UnlockBits(data);
                ib.ImageSource = imageSource;
                mCanvas.Background= ib;
                this.Cursor = oldCursor;
            }
        }
    }

    /// <summary>
    /// Runs after the document draws during UpdateImageSource and adds the CCS axis in red, green
    /// and blue, unless ShowAxis is false.
    /// </summary>
    void document_OnDrawAfter(object sender, VectorDraw.Render.vdRender render)
    {
        if (!mShowAxis) return;
        (sender as vdDocument).ActiveLayOut.DrawCCSAxis(render, true, true, true, true, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue);
    }

    /// <summary>
    /// Each WPF render pass sizes mCanvas to the control's actual size and queues a redraw, so
    /// EnsureBitmap reallocates bmp after a resize.
    /// </summary>
    protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
       
        mCanvas.Margin = new System.Windows.Thickness(0);
        mCanvas.Width = ActualWidth;
        mCanvas.Height= ActualHeight;
        Redraw();
    }

    VectorDraw.Geometry.Vector ScreenToVector(int sx, int sy, VectorDraw.Render.vdRender Render)
    {
        int Width = Render.Width;  // Width
        int Height = Render.Height;  // Height

        // Translate top left redge to 0,0 from its present location as reported by UpperLeft
        sx -= Render.UpperLeft.X;
        sy -= Render.UpperLeft.Y;

        double x = (-(sx - Width / 2d) / (Width / 2d));
        double y = (sy - Height / 2d) / (Height / 2d);
        double z = 0;
        double r2 = x * x + y * y;
        z = Math.Sqrt(1 - r2);
        return new VectorDraw.Geometry.Vector(x, y, z);

    }
    /// <summary>
    /// Zooms about the pointer in the view under it. That view is the active viewport if there is
    /// one, otherwise the layout; for a split layout it is the viewport containing the point.
    /// </summary>
    void vdraw_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        System.Windows.Point point = e.GetPosition(mCanvas);
        System.Drawing.Point p = new System.Drawing.Point((int)point.X, (int)point.Y);
        VectorDraw.Professional.vdPrimaries.IvdRenderingView inView = null;
        if (document.ActiveLayOut.ActiveViewPort == null)
            inView = (IvdRenderingView)document.ActiveLayOut;
        else
            inView = (IvdRenderingView)document.ActiveLayOut.ActiveViewPort;
        if (document.ActiveLayOut is VectorDraw.Professional.vdPrimaries.vdLayoutSplit)
        {
            VectorDraw.Professional.vdFigures.vdViewport vp = document.ActiveLayOut.GetViewportFromPoint(p);
            if (vp != null)
               inView = (VectorDraw.Professional.vdPrimaries.IvdRenderingView)vp;
        }
        // Perspective zoom moves the camera along view z instead of changing ViewSize. It
        // translates the point under the cursor to the view center, then translates back after
        // re-projection, so that point stays under the pointer.
        if (inView.Render.PerspectiveMod == VectorDraw.Render.vdRender.VdConstPerspectiveMod.PerspectON)
        {

            VectorDraw.Geometry.Vector ext = inView.Render.GetNearFarHeight();
            double perspectiveDepth = ext.x - ext.y;
            // A zero near-to-far depth becomes 1, so the 5 percent floor below stays positive.
            if (VectorDraw.Geometry.Globals.AreEqual(perspectiveDepth, 0, VectorDraw.Geometry.Globals.Default3DMatrixEquality))
                perspectiveDepth = 1;
            VectorDraw.Geometry.Matrix projection = inView.Render.GetProjectionMatrix();
            VectorDraw.Geometry.gPoint pickPoint = null;
            double pickpointz = 1;
            //check if we have an entity exactly at specified pixel
            // The depth under the cursor is taken from the picked pixel when there is one;
            // otherwise the projected depth stays at 1.
            pickPoint = inView.Render.GetPixel3dProjection(p, -1);
            // When a pixel of an entity is under the cursor, its projected depth is used for
            // unprojecting; otherwise the depth stays at 1.
            if (pickPoint != null)
            {
                VectorDraw.Geometry.gPoint pickPointProjected = inView.Render.ProjectTransform(pickPoint, inView.Render.CurrentMatrix, projection);
                pickpointz = pickPointProjected.z;
            }
            VectorDraw.Geometry.gPoint projZoom = new VectorDraw.Geometry.gPoint(p.X, p.Y, pickpointz);
            VectorDraw.Geometry.gPoint projViewCenter = new VectorDraw.Geometry.gPoint(inView.Render.UpperLeft.X + inView.Render.Width * 0.5, inView.Render.UpperLeft.Y + inView.Render.Height * 0.5, pickpointz);
            VectorDraw.Geometry.gPoint wzoom = inView.Render.UnProjectTransform(projZoom, null, projection);
            VectorDraw.Geometry.gPoint wViewCenter = inView.Render.UnProjectTransform(projViewCenter, null, projection);
            VectorDraw.Geometry.gPoint originworld = inView.Render.UnProjectTransform(new VectorDraw.Geometry.gPoint(0, 0, 0), null, projection);
            // The step is sign × (MouseWheelZoomScale − 1). With a scale of 1.2, a forward notch
            // gives 0.2 and a backward one −0.2, before scaling by depth.
            double deltaz = (e.Delta < 0 ? -1.0 : 1.0) * (document.MouseWheelZoomScale - 1);

            double depthToOrigin = originworld.z - wzoom.z;
            // The distance to the origin is floored at 5 percent of the depth. With a depth of
            // 200, any smaller or negative value becomes 10, so zooming at or past the origin
            // still moves.
            if (depthToOrigin < 0.05 * perspectiveDepth)
                depthToOrigin = perspectiveDepth * 0.05;
            deltaz *= depthToOrigin;
            VectorDraw.Geometry.gPoint delta2d = wViewCenter - wzoom;
            double deltax = delta2d.x;
            double deltay = delta2d.y;

            VectorDraw.Geometry.Matrix mat = new VectorDraw.Geometry.Matrix(inView.Render.CurrentMatrix);
            mat.TranslateMatrix(deltax, deltay, 0);
            mat.TranslateMatrix(0, 0, deltaz);
            inView.Render.CurrentMatrix = mat;
            // The projection is rebuilt after the camera move, because the matrix change alters
            // it.
            projection = inView.Render.GetProjectionMatrix();

            // Projecting the same picked point again, and then translating by minus the new center
            // offset, returns the cursor point to under the pointer.
            if (pickPoint != null)
            {
                VectorDraw.Geometry.gPoint pickPointProjected = inView.Render.ProjectTransform(pickPoint, mat, projection);
                pickpointz = pickPointProjected.z;
            }
            projZoom = new VectorDraw.Geometry.gPoint(p.X, p.Y, pickpointz);
            projViewCenter = new VectorDraw.Geometry.gPoint(inView.Render.UpperLeft.X + inView.Render.Width * 0.5, inView.Render.UpperLeft.Y + inView.Render.Height * 0.5, pickpointz);
            wzoom = inView.Render.UnProjectTransform(projZoom, null, projection);
            wViewCenter = inView.Render.UnProjectTransform(projViewCenter, null, projection);

            delta2d = wViewCenter - wzoom;
            deltax = delta2d.x;
            deltay = delta2d.y;
            mat.TranslateMatrix(-deltax, -deltay, 0);
            // The result goes through World2ViewMatrix, after Render.CurrentMatrix was set only so
            // that the projection could be recomputed.
            inView.World2ViewMatrix = mat;
        }
        else
        {
            // Parallel zoom: the view point under the pointer is recorded, then ViewSize is
            // scaled. With a scale of 0.8, a backward notch turns ViewSize 100 into 80 and a
            // forward one turns it into 125.
            VectorDraw.Geometry.gPoint opoint1 = inView.Render.Pixel2View(p);
            inView.ViewSize = inView.ViewSize * (e.Delta < 0 ? document.MouseWheelZoomScale : 1 / document.MouseWheelZoomScale);
            // Zeroing the center makes Pixel2View(p) return the pointer's offset from the center
            // at the new size. Subtracting that offset from opoint1 gives the center that keeps
            // opoint1 under the pointer.
            inView.ViewCenter = new VectorDraw.Geometry.gPoint(0, 0, 0);
            inView.ViewCenter = inView.Render.Pixel2View(p);
            inView.ViewCenter = new VectorDraw.Geometry.gPoint(opoint1.x - inView.ViewCenter.x, opoint1.y - inView.ViewCenter.y);
        }
        Redraw();
    }
    /// <summary>
    /// Abandons any pan, rotation or rubber band once the pointer leaves the canvas; an unfinished
    /// box selects nothing.
    /// </summary>
    void vdraw_MouseLeave(object sender, MouseEventArgs e)
    {
        mActiveCommand = ActiveCommand.None;
        mCanvas.Children.Remove(mSelectRect);
    }
    /// <summary>
    /// Un-highlights every selected figure and empties mSelection, returning at once without a
    /// redraw when nothing is selected. Passing false lets a caller add a pick and redraw once.
    /// </summary>
    void ClearSelection(bool redraw)
    {
        if (mSelection.Count < 1) return;
        foreach (VectorDraw.Professional.vdPrimaries.vdFigure fig in mSelection)
            fig.HighLight = false;
        mSelection.RemoveAll();
        if (redraw) Redraw();
    }
    /// <summary>
    /// Ends the current drag; only a Select drag does work here.
    /// </summary>
    void vdraw_MouseUp(object sender, MouseButtonEventArgs e)
    {
        
        if (mActiveCommand == ActiveCommand.Select)
        {
            // A click with no drag leaves a zero-sized rectangle, so it clears nothing and selects
            // nothing.
            if (mSelectRect != null && !VectorDraw.Geometry.Globals.AreEqualLength(mSelectRect.Width, 0) &&    !VectorDraw.Geometry.Globals.AreEqualLength(mSelectRect.Height, 0))
            {
                //create your selection rectangle at world coordinates
                ClearSelection(true);
                // Box in canvas pixels, from the rectangle's top-left corner and size;
                // Pixel2ViewMatrix then maps its points into view coordinates for Select.
                VectorDraw.Geometry.Box selbox = new VectorDraw.Geometry.Box(new VectorDraw.Geometry.gPoint(Canvas.GetLeft(mSelectRect), Canvas.GetTop(mSelectRect)), new VectorDraw.Geometry.gPoint(Canvas.GetLeft(mSelectRect) + mSelectRect.Width, Canvas.GetTop(mSelectRect) + mSelectRect.Height));
                VectorDraw.Geometry.gPoints selpoints = new VectorDraw.Geometry.gPoints(); selpoints.AddRange(selbox);
                document.Pixel2ViewMatrix.Transform(selpoints);

                // actually select them
                mSelection.FreezeEvents = true;
                mSelection.SetUnRegisterDocument(document);
                // The drag direction recorded in vdraw_MouseMove decides between Window and Cross
                // selection.
                mSelection.Select(mSelectingMode, selpoints);

                if (mSelection != null && mSelection.Count > 0)
                {
                    foreach (vdFigure fig in mSelection)
                        fig.HighLight = true;

                    Redraw();
                }
            
            }
        }




        mActiveCommand = ActiveCommand.None;
        mCanvas.Children.Remove(mSelectRect);
    }

    /// <summary>
    /// Records the press, then either starts a pan or rotation with the configured button or
    /// handles a left-button pick or rubber band.
    /// </summary>
    void vdraw_MouseDown(object sender, MouseButtonEventArgs e)
    {
        
        // Stored on every press, whatever the button, because each drag mode measures from this
        // point.
        Pan_Point = e.GetPosition(mCanvas);
        Pan_ViewCenter = new VectorDraw.Geometry.gPoint(document.ViewCenter);
        bool firstDown=false;
          
        // With the default Left pan button, a left press is taken here, so the left-button
        // selection code below runs only when PanMouseButton is another button.
        if (e.LeftButton == MouseButtonState.Pressed && PanMouseButton== PanMouseButtonsEnum.Left)
            firstDown=true;
        else if (e.RightButton== MouseButtonState.Pressed && PanMouseButton== PanMouseButtonsEnum.Right)
            firstDown=true;
	    else if (e.MiddleButton==MouseButtonState.Pressed && PanMouseButton==PanMouseButtonsEnum.Middle)
            firstDown=true;
	    else if (e.XButton1==MouseButtonState.Pressed && PanMouseButton==PanMouseButtonsEnum.XButton1)
            firstDown=true;
	    else if (e.XButton2==MouseButtonState.Pressed && PanMouseButton==PanMouseButtonsEnum.XButton2)
            firstDown=true;

        if (firstDown)
        {
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) == System.Windows.Input.ModifierKeys.Alt)
            {
                DynRotate_curmat = new VectorDraw.Geometry.Matrix(document.ActiveRender.CurrentMatrix);
                DynRotate_org = new VectorDraw.Geometry.gPoint(document.ActiveRender.ViewCenter);
                // The extents are moved into view space, and their midpoint's depth becomes the
                // pivot's z, so rotation turns about the middle of the drawing's depth.
                VectorDraw.Geometry.Box box = new VectorDraw.Geometry.Box(document.ActiveRender.DrawingExtents);
                box.TransformBy(document.ActiveRender.CurrentMatrix);
                DynRotate_org.z = box.MidPoint.z;
                mActiveCommand = ActiveCommand.DynRotate;
            }
            else
                mActiveCommand = ActiveCommand.Pan;
            // Returns so that a pan or rotation press does not also pick an entity.
            return;
        }
        
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            //select an entity
            vdFigure snapEntity = GetEntityFromPoint((int)Pan_Point.X, (int)Pan_Point.Y);
            if (snapEntity != null)
            {
                if (mSelectionMode == vdSelectionModeEnum.Default)
                {
                    snapEntity.HighLight = true;
                    mSelection.AddItem(snapEntity, true);
                    Redraw();
                }
                else if (mSelectionMode == vdSelectionModeEnum.SelectOnlyOneDimensionOrText)
                {
                    ClearSelection(false);
                    // Clearing first means a pick of any other entity type just empties the
                    // selection.
                    if ((snapEntity is VectorDraw.Professional.vdFigures.vdDimension) || (snapEntity is VectorDraw.Professional.vdFigures.vdText) || (snapEntity is VectorDraw.Professional.vdFigures.vdMText))
                    {
                        snapEntity.HighLight = true;
                        mSelection.AddItem(snapEntity, true);
                    }
                    Redraw();
                }
                else if(mSelectionMode == vdSelectionModeEnum.SelectOnlyOneEntity)
                {
                    ClearSelection(false);
                    snapEntity.HighLight = true;
                    mSelection.AddItem(snapEntity, true);
                    Redraw();
                }
            }
            else //if no entity found statrt a selection
            {
                if (mSelectionMode == vdSelectionModeEnum.Default)
                {
                    mActiveCommand = ActiveCommand.Select;
                    mSelectRect = new Rectangle();
                    mCanvas.Children.Add(mSelectRect);
                }
                else if (mSelectionMode == vdSelectionModeEnum.SelectOnlyOneDimensionOrText)
                {
                    ClearSelection(true);
                }
                else if (mSelectionMode == vdSelectionModeEnum.SelectOnlyOneEntity)
                {
                    ClearSelection(true);
                }
            }
        }


    }
    /// <summary>
    /// Picks the entity at a canvas pixel within the document's PickSize. It returns null without
    /// picking when the layout has no entities.
    /// </summary>
    public vdFigure GetEntityFromPoint(int x, int y) 
    {
        if (document.ActiveLayOut.Entities.Count < 1)
            return null;

        using (CursorStack.Use(mvdCursor))
        {
            return document.ActiveLayOut.GetEntityFromPoint(new System.Drawing.Point(x, y), document.GlobalRenderProperties.PickSize, false);
        }
    }
    /// <summary>
    /// Every pointer move runs under the control's cursor and updates the view or rubber band for
    /// the active command; with no command, it does nothing.
    /// </summary>
    void vdraw_MouseMove(object sender, MouseEventArgs e)
    {
        using (CursorStack.Use(mvdCursor))
        {
            Point newPoint = e.GetPosition(mCanvas);
            if (mActiveCommand == ActiveCommand.Pan)
            {
                // X is negated and Y is not, since pixel y grows downward. Dragging 10 px right
                // and 4 down with PixelSize 0.5 moves the center by (−5, 2) from Pan_ViewCenter,
                // so the drawing follows the pointer.
                VectorDraw.Geometry.gPoint panOffset = new VectorDraw.Geometry.gPoint(-(newPoint.X - Pan_Point.X), (newPoint.Y - Pan_Point.Y));
                document.ViewCenter = Pan_ViewCenter + (panOffset * document.ActiveRender.PixelSize);
                Redraw();
            }
            else if (mActiveCommand == ActiveCommand.DynRotate)
            {
                VectorDraw.Render.vdRender vrender = document.ActiveRender;
                double beta = 1;
                // Positions are normalized by 85 percent of half the smaller side. For an 800 ×
                // 600 render, extent is 255 px, so a pointer 255 px right of center maps to −1 and
                // one 255 px below it to 1.
                double extent = 0.85d * Math.Min(vrender.Width, vrender.Height) / 2d;

                double press_x = -(Pan_Point.X - vrender.UpperLeft.X - vrender.Width / 2d) / extent;
                double press_y = (Pan_Point.Y - vrender.UpperLeft.Y - vrender.Height / 2d) / extent;
                double current_x = -(newPoint.X - vrender.UpperLeft.X - vrender.Width / 2d) / extent;
                double current_y = (newPoint.Y - vrender.UpperLeft.Y - vrender.Height / 2d) / extent;


                     VectorDraw.Geometry.gPoint pressPoint = new VectorDraw.Geometry.gPoint(press_x, press_y);

                    VectorDraw.Geometry.gPoint currentPoint = new VectorDraw.Geometry.gPoint(current_x, current_y);
                // A press inside the unit circle tumbles the view about an axis in the screen
                // plane; a press outside spins it about the view's z axis.
                if (Math.Sqrt(press_x * press_x + press_y * press_y) <= 1)
                {
                    // The angle is π·d/2, so a drag across the full extent (d = 1) turns 90
                    // degrees about the axis perpendicular to the drag direction.
                    double d = VectorDraw.Geometry.gPoint.Distance2D(pressPoint, currentPoint);
                    VectorDraw.Geometry.Vector sidevector = new VectorDraw.Geometry.Vector(VectorDraw.Geometry.Globals.GetAngle(pressPoint, currentPoint) + Math.PI * 0.5d);

                    VectorDraw.Geometry.Matrix newmat = new VectorDraw.Geometry.Matrix();
                    newmat.Multiply(DynRotate_curmat);
                    // Translating to the pivot, rotating and translating back makes the turn
                    // happen about DynRotate_org instead of the view origin.
                    newmat.TranslateMatrix(DynRotate_org * -1);
                    newmat.RotateAboutAxis(sidevector, -1 * beta * Math.PI * d / 2);
                    newmat.TranslateMatrix(DynRotate_org);
                    vrender.CurrentMatrix = newmat;

                }
              
                else
                {
                    double press2dangle = VectorDraw.Geometry.Globals.GetAngle(new VectorDraw.Geometry.gPoint(), pressPoint);
                    double new2dangle = VectorDraw.Geometry.Globals.GetAngle(new VectorDraw.Geometry.gPoint(), currentPoint);
                    double delta2dangle = new2dangle - press2dangle;
                    // Wraps the change into −π to π. A press at 170° and pointer at −170° give
                    // −340°, which becomes +20°, so crossing the ±180° line does not flip the
                    // view.
                    if (Math.Abs(delta2dangle) > Math.PI)
                    {
                        if(delta2dangle>0)
                            delta2dangle -=2*Math.PI;
                        else  
                            delta2dangle += 2 * Math.PI;
                    }
                    VectorDraw.Geometry.Matrix newmat = new VectorDraw.Geometry.Matrix();
                    newmat.Multiply(DynRotate_curmat);
                    newmat.TranslateMatrix(DynRotate_org * -1);
                    newmat.RotateZMatrix(beta * delta2dangle);
                    newmat.TranslateMatrix(DynRotate_org);
                    vrender.CurrentMatrix = newmat;

                }
                Redraw();
            }
            else if (mActiveCommand == ActiveCommand.Select)
            {
               
                // Signed drag offsets from the anchor.
                double x = (newPoint.X - Pan_Point.X);
                double y = (newPoint.Y - Pan_Point.Y);
                  // With no movement, the rectangle keeps its size and mode.
                  if (VectorDraw.Geometry.Globals.AreEqualLength(x, 0) && VectorDraw.Geometry.Globals.AreEqualLength(y, 0))
                    return;

                // Leftward drags (x ≤ 0) are green and select with Cross, rightward ones blue with
                // Window. The top-left corner is the smaller of anchor and pointer on each axis; a
                // press at (100,100) with the pointer at (40,150) gives left 40, top 100, width
                // 60, height 50 and Cross.
                if (x <= 0 && y <= 0)
                {
                    mSelectRect.Stroke = new SolidColorBrush(Colors.Green);
                    mSelectRect.Fill = new SolidColorBrush(Colors.Green);
                    mSelectRect.Opacity = 0.3;
                    Canvas.SetLeft(mSelectRect, newPoint.X);
                    Canvas.SetTop(mSelectRect, newPoint.Y);
                    mSelectingMode = VectorDraw.Render.RenderSelect.SelectingMode.Cross;
                }
                else if (x >= 0 && y <= 0)
                {
                    mSelectRect.Stroke = new SolidColorBrush(Colors.Blue);
                    mSelectRect.Fill = new SolidColorBrush(Colors.Blue);
                    mSelectRect.Opacity = 0.3;
                    Canvas.SetLeft(mSelectRect, Pan_Point.X);
                    Canvas.SetTop(mSelectRect, newPoint.Y);
                    mSelectingMode = VectorDraw.Render.RenderSelect.SelectingMode.Window;
                }
                else if (x >= 0 && y >= 0)
                {
                    mSelectRect.Stroke = new SolidColorBrush(Colors.Blue);
                    mSelectRect.Fill = new SolidColorBrush(Colors.Blue);
                    mSelectRect.Opacity = 0.3;
                    Canvas.SetLeft(mSelectRect, Pan_Point.X);
                    Canvas.SetTop(mSelectRect, Pan_Point.Y);
                    mSelectingMode = VectorDraw.Render.RenderSelect.SelectingMode.Window;
                }
                else if (x <= 0 && y >= 0)
                {
                    mSelectRect.Stroke = new SolidColorBrush(Colors.Green);
                    mSelectRect.Fill = new SolidColorBrush(Colors.Green);
                    mSelectRect.Opacity = 0.3;
                    Canvas.SetLeft(mSelectRect, newPoint.X);
                    Canvas.SetTop(mSelectRect, Pan_Point.Y);
                    mSelectingMode = VectorDraw.Render.RenderSelect.SelectingMode.Cross;
                }

                mSelectRect.Width = Math.Abs(x);
                mSelectRect.Height = Math.Abs(y);
            }
        }
    }

    /// <summary>
    /// Escape pressed anywhere in the host window clears and un-highlights the selection.
    /// </summary>
    void window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Escape)
        {
            ClearSelection(true);
        }
    }

    /// <summary>
    /// Opens only the first dropped file, and only while OpenDrawingWhenDrop is true; further files
    /// in the drop are ignored.
    /// </summary>
    void vdraw_Drop(object sender, DragEventArgs e)
    {

        if (!mOpenDrawingWhenDrop)
            return;
        System.Windows.DataObject myDataObject = new System.Windows.DataObject(e.Data);
        if (myDataObject != null)
        {
            System.Collections.Specialized.StringCollection myStringCollection = myDataObject.GetFileDropList();
            if (myStringCollection.Count > 0)
            {
                string strFilename = myStringCollection[0];
                document.Open(strFilename);

            }
        }
    }
}
}
