/*
 * Carries a drawing as a stream plus its format tag and owns that stream: Dispose closes it and
 * clears the reference. Equality compares the stream by reference together with the format.
 */
using System;
using System.IO;
using static vdrawWpfControlLibrary.vdrawControl;

namespace vdrawWpfControlLibrary
{
    public class Drawing : IDrawing, IDisposable
    {
        private System.IO.Stream mModelData;
        /// <summary>
        /// A new instance reports DXF until a format is assigned.
        /// </summary>
        private DrawingStreamTypeEnum mDrawingType = DrawingStreamTypeEnum.DXF;
        public Drawing()
        {
        }

        public DrawingStreamTypeEnum DrawingType
        {
            get
            {
                return mDrawingType;
            }
            set
            {
                mDrawingType = value;
            }
        }
        public Stream ModelData
        {
            get
            {
                return mModelData;
            }
            // Replacing the stream does not dispose the previous one.
            set
            {
                mModelData = value;
            }
        }

        public void Dispose()
        {
            if (mModelData != null)
            {
                mModelData.Dispose();
            }
            // Cleared so a repeated Dispose call does nothing.
            mModelData = null;
        }

        public override int GetHashCode()
        {
            return DrawingType.GetHashCode() + (ModelData == null ? 0 : ModelData.GetHashCode());
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (obj == this)
                return true;
            Drawing drawing = obj as Drawing;
            // Any other type falls back to reference equality, which is false here because the
            // same-instance case already returned.
            if (drawing == null)
                return base.Equals(obj);
            return ModelData == drawing.ModelData && DrawingType == drawing.DrawingType;
        }
    }
}
