/*
 * Pairs a drawing's stream contents with the format that stream holds.
 */
using System.IO;
using static vdrawWpfControlLibrary.vdrawControl;
namespace vdrawWpfControlLibrary
{
    public interface IDrawing
    {
        DrawingStreamTypeEnum DrawingType { get; set; }
        Stream ModelData { get; set; }
    }
}
