// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004).
namespace Itenso.Rtf.Converter.Text
{
    public class RtfTextConvertSettings
    {
        /// <summary>
        /// Text written in place of a \bullet and of a list item's bullet glyph.
        /// </summary>
        public string BulletText { get; set; }
    }
}
