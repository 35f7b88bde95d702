// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004): collects the plain text
// the interpreter hands it.
using System;
using System.Linq;
using System.Text;

namespace Itenso.Rtf.Converter.Text
{
    public class RtfTextConverter
    {
        private readonly RtfTextConvertSettings settings;
        private readonly StringBuilder plainText = new StringBuilder();

        public RtfTextConverter(RtfTextConvertSettings settings)
        {
            this.settings = settings;
        }

        public string PlainText
        {
            get { return plainText.ToString(); }
        }

        internal int Length
        {
            get { return plainText.Length; }
        }

        internal void Text(string text)
        {
            plainText.Append(text);
        }

        internal void Break()
        {
            plainText.Append(Environment.NewLine);
        }

        internal void Bullet()
        {
            plainText.Append(settings.BulletText);
        }

        /// <summary>
        /// The text written since start is a list item's mark ({\pntext} or {\listtext}): a mark with no letter or
        /// digit is a bullet, and its glyph gives way to BulletText; numbers stay.
        /// </summary>
        internal void ListText(int start)
        {
            string mark = plainText.ToString(start, plainText.Length - start).TrimEnd('\t', ' ');
            if (mark.Length > 0 && !mark.Any(char.IsLetterOrDigit))
            {
                plainText.Remove(start, mark.Length).Insert(start, settings.BulletText);
            }
        }
    }
}
