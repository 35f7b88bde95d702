// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004): the RTF text to parse.
namespace Itenso.Rtf
{
    public class RtfSource
    {
        public RtfSource(string rtf)
        {
            Text = rtf;
        }

        internal string Text { get; }
    }
}
