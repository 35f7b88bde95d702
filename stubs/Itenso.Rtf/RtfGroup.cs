// Stand-in for the Itenso RTF library (no registry serves it), written for RtfToTxt (004): the parsed structure,
// a group holding texts, control words and groups in document order.
using System.Collections.Generic;

namespace Itenso.Rtf
{
    public class RtfGroup
    {
        internal List<object> Elements { get; } = new List<object>();

        /// <summary>
        /// Name of the group's leading control word ("*" for an ignorable destination), or null.
        /// </summary>
        internal string Destination
        {
            get { return Elements.Count > 0 && Elements[0] is RtfTag tag ? tag.Name : null; }
        }
    }

    /// <summary>
    /// A control word or symbol with its parameter; a hex escape \'hh is the tag "'" holding the byte.
    /// </summary>
    internal class RtfTag
    {
        internal RtfTag(string name, int value)
        {
            Name = name;
            Value = value;
        }

        internal string Name { get; }

        internal int Value { get; }
    }
}
