// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004): builds the group tree
// from what the parser reports.
using System.Collections.Generic;

namespace Itenso.Rtf.Support
{
    public class RtfParserListenerStructureBuilder
    {
        private readonly Stack<RtfGroup> open = new Stack<RtfGroup>();

        /// <summary>
        /// The document's root group, once it is closed; null before.
        /// </summary>
        public RtfGroup StructureRoot { get; private set; }

        internal void GroupBegin()
        {
            var group = new RtfGroup();
            if (open.Count > 0)
            {
                open.Peek().Elements.Add(group);
            }
            open.Push(group);
        }

        internal void GroupEnd()
        {
            RtfGroup group = open.Pop();
            if (open.Count == 0)
            {
                StructureRoot = group;
            }
        }

        internal void Tag(string name, int value)
        {
            open.Peek().Elements.Add(new RtfTag(name, value));
        }

        internal void Text(string text)
        {
            open.Peek().Elements.Add(text);
        }
    }
}
