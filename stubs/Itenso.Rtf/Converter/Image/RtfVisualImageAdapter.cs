// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004). Pictures are skipped when
// converting to text, so the adapter has nothing to do.
using System.Drawing.Imaging;

namespace Itenso.Rtf.Converter.Image
{
    public class RtfVisualImageAdapter
    {
        public RtfVisualImageAdapter(string imageFileNamePattern, ImageFormat imageFormat)
        {
        }
    }
}
