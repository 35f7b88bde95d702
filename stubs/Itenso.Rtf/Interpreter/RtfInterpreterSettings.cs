// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004). The stand-in skips the
// font table and decodes text in the document's code page, so these font settings have nothing to act on.
namespace Itenso.Rtf.Interpreter
{
    public class RtfInterpreterSettings
    {
        public bool IgnoreDuplicatedFonts { get; set; }

        public bool IgnoreUnknownFonts { get; set; }
    }
}
