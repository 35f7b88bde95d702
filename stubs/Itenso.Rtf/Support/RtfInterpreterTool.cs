// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004): walks the group tree and
// hands the document's text to the text converter, leaving out the destinations that hold no text.
using System;
using System.Collections.Generic;
using System.Text;
using Itenso.Rtf.Converter.Text;
using Itenso.Rtf.Interpreter;

namespace Itenso.Rtf.Support
{
    public static class RtfInterpreterTool
    {
        private static readonly string[] skippedDestinations =
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "pn", "listtable", "listoverridetable"
        };

        private static readonly Dictionary<string, string> symbols = new Dictionary<string, string>
        {
            { "tab", "\t" }, { "~", "\u00a0" }, { "_", "\u2011" }, { "emdash", "\u2014" },
            { "endash", "\u2013" }, { "lquote", "\u2018" }, { "rquote", "\u2019" }, { "ldblquote", "\u201c" },
            { "rdblquote", "\u201d" }
        };

        /// <summary>
        /// Interprets the document; throws FormatException where it does not start with \rtf.
        /// </summary>
        public static void Interpret(RtfGroup rtfDocument, RtfInterpreterSettings settings, RtfTextConverter listener)
        {
            if (rtfDocument == null || rtfDocument.Destination != "rtf")
            {
                throw new FormatException("RTF document does not start with \\rtf");
            }
            // The settings argument is ignored in this stub. Text is decoded in code page 1252
            // until \ansicpg names another, and font charsets are never consulted. The Itenso
            // interpreter instead applies these settings to its font table and decodes text by the
            // current font.
            Encoding encoding = Encoding.GetEncoding(1252);
            Interpret(rtfDocument, 1, ref encoding, listener);
        }

        /// <summary>
        /// Interprets one group; unicodeSkip is the count of fallback characters after \u (\uc), kept per group.
        /// </summary>
        private static void Interpret(RtfGroup group, int unicodeSkip, ref Encoding encoding, RtfTextConverter listener)
        {
            var bytes = new List<byte>();
            int skip = 0;
            foreach (object element in group.Elements)
            {
                var tag = element as RtfTag;
                if (tag != null && tag.Name == "'" && skip == 0)
                {
                    bytes.Add((byte)tag.Value);
                    continue;
                }
                Flush(bytes, encoding, listener);
                var text = element as string;
                var child = element as RtfGroup;
                if (text != null)
                {
                    int skipped = Math.Min(skip, text.Length);
                    skip -= skipped;
                    listener.Text(text.Substring(skipped));
                }
                else if (child != null)
                {
                    skip = 0;
                    string destination = child.Destination;
                    if (destination == "*" || Array.IndexOf(skippedDestinations, destination) >= 0)
                    {
                        continue;
                    }
                    int start = listener.Length;
                    Interpret(child, unicodeSkip, ref encoding, listener);
                    if (destination == "pntext" || destination == "listtext")
                    {
                        listener.ListText(start);
                    }
                }
                else if (skip > 0)
                {
                    skip--;
                }
                else if (tag.Name == "par" || tag.Name == "line")
                {
                    listener.Break();
                }
                else if (tag.Name == "ansicpg")
                {
                    encoding = Encoding.GetEncoding(tag.Value);
                }
                else if (tag.Name == "uc")
                {
                    unicodeSkip = tag.Value;
                }
                else if (tag.Name == "u")
                {
                    listener.Text(((char)(tag.Value & 0xFFFF)).ToString());
                    skip = unicodeSkip;
                }
                else if (tag.Name == "bullet")
                {
                    listener.Bullet();
                }
                else if (symbols.TryGetValue(tag.Name, out string symbol))
                {
                    listener.Text(symbol);
                }
            }
            Flush(bytes, encoding, listener);
        }

        /// <summary>
        /// Writes the bytes of a run of hex escapes, decoded together in the document's code page.
        /// </summary>
        private static void Flush(List<byte> bytes, Encoding encoding, RtfTextConverter listener)
        {
            if (bytes.Count > 0)
            {
                listener.Text(encoding.GetString(bytes.ToArray()));
                bytes.Clear();
            }
        }
    }
}
