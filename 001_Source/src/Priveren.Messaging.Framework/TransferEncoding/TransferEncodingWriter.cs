using System;
using System.Text;
using System.IO;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Serves as an abstract base for text writers that use a transfer encoding scheme to 'escape' character sequences from decoding.
    /// </summary>
    /// <remarks>This class does not implement the encoding/decoding scheme, but rather provides property and method stubs that typically apply to all transfer encoding writers.</remarks>
    public abstract class TransferEncodingWriter : TextWriter
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="characterSet">The character set.</param>
        /// <param name="extraCharactersToEncode">Characters to be encoded in addition to the default set of control characters.</param>
        /// <param name="maxLineLength">The max length of a line before soft line breaks are applied.</param>
        public TransferEncodingWriter(Encoding characterSet, char[] extraCharactersToEncode, int maxLineLength)
        {
            // Gets the Encoding in which the output is written.
            this.CharacterSet = characterSet;

            // Gets the NewLine which is always CRLF for ANSI compatibility.
            this.NewLine = "\r\n";

            // create an empty soft line break
            this.SoftLineBreakPrefix = String.Empty;

            // set the max line length
            this.MaxLineLength = maxLineLength;

            // set indication to enforece the max line length
            this.EnforceMaxLineLength = true;

            // Gets or sets the number of chars written to the current line.
            this.CurrentLineLength = 0;

            // Gets or sets the value to prepend to each line (including soft line breaks).
            this.LinePrefix = String.Empty;

            // store the extra chars to encode in addition to control chars
            this.ExtraCharactersToEncode = extraCharactersToEncode;
        }

        /// <summary>
        /// Gets or sets the encoding in which the output is written.
        /// </summary>
        public Encoding CharacterSet { get; protected set; }

        /// <summary>
        /// Gets or sets the characters to be encoded in addition to the default set of control characters.
        /// </summary>
        public virtual char[] ExtraCharactersToEncode { get; set; }
        /// <summary>
        /// Gets or sets the maximum length of a line.
        /// </summary>
        public virtual int MaxLineLength { get; set; }
        /// <summary>
        /// Gets or sets indication max line length should be respected in writes.
        /// </summary>
        public virtual bool EnforceMaxLineLength { get; set; }
        /// <summary>
        /// Gets/sets the current line length assigned to the character length of the final of the encoded
        /// bytes written to the underlying stream.
        /// </summary>
        public virtual int CurrentLineLength { get; set; }
        /// <summary>
        /// Gets or sets the value prepended to each displayed line.
        /// </summary>
        public virtual string LinePrefix
        {
            get
            {
                // LinePrefixChars is never null after construction: the setter maps null to an
                // empty array, and the constructor assigns an empty prefix.
                return new string(LinePrefixChars);
            }
            set
            {
                // create the soft line break chars to include line prefix
                if (value != null)
                {
                    LinePrefixChars = value.ToCharArray();
                }
                else
                {
                    LinePrefixChars = new char[0];
                }
            }
        }
        /// <summary>
        /// Gets the value appended to indicate a soft line break (to support compatibility with MS system for folding long lines).
        /// </summary>
        public virtual string SoftLineBreak
        {
            get
            {
                // For a prefix P the soft line break is P followed by NewLine, so an empty prefix
                // gives just the new line.
                return this.SoftLineBreakPrefix + this.NewLine;
            }
        }
        /// <summary>
        /// Gets or sets the value prepended to the new line of a soft line break (to support compatibility with MS system for folding long lines).
        /// </summary>
        public virtual string SoftLineBreakPrefix
        {
            get
            {
                return this.softLineBreakPrefix;
            }
            set
            {
                this.softLineBreakPrefix = value;
                // SoftLineBreakChars is cached. Only this setter and the NewLine setter assign it,
                // and both rebuild it from SoftLineBreak, so the cache matches the current prefix
                // and NewLine.
                this.SoftLineBreakChars = this.SoftLineBreak.ToCharArray();
            }
        }
        /// <summary>
        /// Sets whether to write buffered '=' chars assoicated with base64 content that has not hit the full encoding cycle (every 3 bytes == 4 chars) before soft line breaks.
        /// </summary>
        public virtual bool WriteFinalBlockOnSoftLineBreak { get; set; }
        /// <summary>
        /// When setting the <see cref="NewLine"/> the soft line break chars are updated.
        /// </summary>
        public override string NewLine
        {
            set
            {
                base.NewLine = value;
                // The constructor sets NewLine before softLineBreakPrefix. Concatenating the
                // still-null prefix yields NewLine alone, and setting the prefix afterwards
                // rebuilds the chars.
                this.SoftLineBreakChars = this.SoftLineBreak.ToCharArray();
            }
        }
        
        /// <summary>
        /// Gets the char sequence appended to the begining of ech soft line break.
        /// </summary>
        protected virtual char[] LinePrefixChars { get; private set; }
        /// <summary>
        /// Gets the char sequence appended wherever when a soft line break occurs.
        /// </summary>
        protected virtual char[] SoftLineBreakChars { get; private set; }

        /// <summary>
        /// Default, calls internal Flush() of writer without writing soft line break prefix.
        /// </summary>
        /// <param name="writeSoftLineBreakPrefix">Flag which specifies if soft line break prefix is written.</param>
        public virtual void FlushFinalBlock(bool writeSoftLineBreakPrefix = false)
        {
            // The final block goes first, so the padded last group is in the write buffer before
            // Flush pushes it to the inner writer.
            WriteFinalBlock();
            Flush(writeSoftLineBreakPrefix);
        }

        /// <summary>
        /// Flushes internal buffer to the next writer.
        /// </summary>
        public abstract void Flush(bool writeSoftLineBreakPrefix);
        /// <summary>
        /// Writes the final block of data where multiple encoding cycles are involved such as base64.
        /// </summary>
        public abstract void WriteFinalBlock();

        /// <summary>
        /// This field stays null only until the constructor assigns an empty prefix.
        /// </summary>
        private string softLineBreakPrefix;
    }
}
