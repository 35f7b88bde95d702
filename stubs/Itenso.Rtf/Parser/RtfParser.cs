// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004): splits RTF into groups,
// control words, control symbols and text, and hands them to the structure builder.
using System;
using System.Globalization;
using System.Text;
using Itenso.Rtf.Support;

namespace Itenso.Rtf.Parser
{
    public class RtfParser
    {
        private readonly RtfParserListenerStructureBuilder listener;

        public RtfParser(RtfParserListenerStructureBuilder listener)
        {
            this.listener = listener;
        }

        public bool IgnoreContentAfterRootGroup { get; set; }

        /// <summary>
        /// Parses the source; throws FormatException where it is no well-formed RTF group.
        /// </summary>
        public void Parse(RtfSource source)
        {
            string rtf = source.Text;
            int depth = 0;
            bool rootDone = false;
            var text = new StringBuilder();

            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (depth == 0 && !char.IsWhiteSpace(c) && c != '\0' && (rootDone || c != '{'))
                {
                    if (rootDone && IgnoreContentAfterRootGroup)
                    {
                        break;
                    }
                    // Malformed input raises FormatException in this stub, whereas the Itenso
                    // parser reports structure errors with its own RtfException types.
                    throw new FormatException("RTF content outside the root group at " + i);
                }
                if (depth == 0 && c != '{')
                {
                    continue;
                }
                if (c != '{' && c != '}' && c != '\\' && c != '\r' && c != '\n')
                {
                    text.Append(c);
                    continue;
                }
                if (text.Length > 0)
                {
                    listener.Text(text.ToString());
                    text.Clear();
                }
                if (c == '{')
                {
                    depth++;
                    listener.GroupBegin();
                }
                else if (c == '}')
                {
                    depth--;
                    listener.GroupEnd();
                    rootDone = depth == 0;
                }
                else if (c == '\\')
                {
                    i = ParseControl(rtf, i + 1, text);
                }
            }
            if (!rootDone)
            {
                throw new FormatException("RTF root group not closed");
            }
        }

        /// <summary>
        /// Reads the control word or symbol starting at start; returns the index of its last character.
        /// </summary>
        private int ParseControl(string rtf, int start, StringBuilder text)
        {
            if (start >= rtf.Length)
            {
                throw new FormatException("RTF ends in a backslash");
            }
            char c = rtf[start];
            if (c == '\\' || c == '{' || c == '}')
            {
                text.Append(c);
                return start;
            }
            if (c == '\'')
            {
                if (start + 2 >= rtf.Length)
                {
                    throw new FormatException("RTF ends in a hex escape");
                }
                listener.Tag("'", int.Parse(rtf.Substring(start + 1, 2), NumberStyles.HexNumber));
                return start + 2;
            }
            if (!IsLetter(c))
            {
                listener.Tag(c == '\r' || c == '\n' ? "par" : c.ToString(), 0);
                return start;
            }
            int end = start;
            while (end < rtf.Length && IsLetter(rtf[end]))
            {
                end++;
            }
            string name = rtf.Substring(start, end - start);
            int numberStart = end;
            if (end + 1 < rtf.Length && rtf[end] == '-' && IsDigit(rtf[end + 1]))
            {
                end++;
            }
            while (end < rtf.Length && IsDigit(rtf[end]))
            {
                end++;
            }
            int value = end > numberStart ? int.Parse(rtf.Substring(numberStart, end - numberStart), CultureInfo.InvariantCulture) : 0;
            listener.Tag(name, value);
            return end < rtf.Length && rtf[end] == ' ' ? end : end - 1;
        }

        private static bool IsLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
