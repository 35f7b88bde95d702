using System;
using System.IO;
using System.Text;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// A TextWriter timplementation that wraps base64 encoding of a stream and ensures a max line
    /// length.
    /// </summary>
    public class Base64Writer : TransferEncodingWriter
    {
        /// <summary>
        /// Creates a new instance that uses the 1024 char buffer for reading/writing data and UTF-8 as the character set.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public Base64Writer(Stream stream) : this(stream, Encoding.UTF8)
        {
        }
        /// <summary>
        /// Creates a new instance that uses the 1024 char buffer for reading/writing data.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="characterSet">The character set.</param>
        public Base64Writer(Stream stream, Encoding characterSet) : this(stream, characterSet, 1024)
        {
        }
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="characterSet">The character set.</param>
        /// <param name="bufferSize">The size of the buffer.</param>
        public Base64Writer(Stream stream, Encoding characterSet, int bufferSize) : this(new StreamWriter(stream, Encoding.ASCII, bufferSize), characterSet, bufferSize, true)
        {
        }
        /// <summary>
        /// Creates a new instance that uses the 1024 char buffer for reading/writing data and UTF-8 as the character set.
        /// </summary>
        /// <param name="innerWriter">The inner writer.</param>
        public Base64Writer(TextWriter innerWriter) : this(innerWriter, Encoding.UTF8)
        {
        }
        /// <summary>
        /// Creates a new instance that uses the 1024 char buffer for reading/writing data.
        /// </summary>
        /// <param name="innerWriter">The inner writer.</param>
        /// <param name="characterSet">The character set.</param>
        public Base64Writer(TextWriter innerWriter, Encoding characterSet) : this(innerWriter, characterSet, 1024)
        {
        }
        /// <summary>
        /// Creates a new Base64Writer.
        /// </summary>
        /// <param name="innerWriter">The inner writer.</param>
        /// <param name="characterSet">The character set to be used in encoding.</param>
        /// <param name="bufferSize">The size of the operational buffer.</param>
        public Base64Writer(TextWriter innerWriter, Encoding characterSet, int bufferSize) : this(innerWriter, characterSet, bufferSize, false)
        {
        }
        /// <summary>
        /// Creates a new Base64Writer.
        /// </summary>
        /// <param name="innerWriter">The inner writer.</param>
        /// <param name="characterSet">The character set to be used in encoding.</param>
        /// <param name="bufferSize">The size of the operational buffer.</param>
        /// <param name="disposeInnerWriter">Indicates whether or not the instance should dispose of the inner writer onDispose.</param>
        private Base64Writer(TextWriter innerWriter, Encoding characterSet, int bufferSize, bool disposeInnerWriter) : base(characterSet, null, Base64.DefaultMaxLineLength)
        {
            // The flag records whether this instance created the inner writer. Only the Stream
            // constructors pass true, and they wrap the stream in an ASCII StreamWriter because
            // base64 output is ASCII.
            this.DisposeInnerWriter = disposeInnerWriter;
            this.InnerWriter = innerWriter;

            this.CharacterSetEncoder = characterSet.GetEncoder();
            // Base64 chars needed for the most bytes one char can encode to, at 4 chars per 3
            // bytes. For example, a maximum of 6 bytes gives ceil(6 / 3 * 4) = 8. A line must have
            // this much room before another char is encoded.
            this.SingleCharMaxEncodedByteCount = (int)Math.Ceiling(characterSet.GetMaxByteCount(1) / (double)3 * 4);

            // Input is taken one char at a time. Write(char) stores at UnencodedBufferCount, so
            // the count has to be 0 on entry; EncodeAndWriteBuffer resets it to 0.
            this.UnencodedBuffer = new char[1];
            this.UnencodedBufferCount = 0;
            this.UnencodedBufferCurrentIndex = 0;

            // Sized for the bytes of one char, but at least 3 so one full 3-byte base64 group
            // fits.
            int bufferSizeRawBytes = characterSet.GetMaxByteCount(this.UnencodedBuffer.Length);
            // 3 is the minimum for us to have as min-chunk size for base64
            if (bufferSizeRawBytes < 3)
            {
                bufferSizeRawBytes = 3;
            }

            this.RawBytesBuffer = new byte[bufferSizeRawBytes];
            this.RawBytesBufferCount = 0;

            // For example, 6 raw bytes give ceil(6 / 3 * 4) = 8 chars.
            int bufferSizeEncodedBytes = (int)Math.Ceiling(RawBytesBuffer.Length / ((double)3) * 4);

            this.EncodedBuffer = new char[bufferSizeEncodedBytes];
            this.EncodedBufferCount = 0;

            // Encoded output gathers here and goes to the inner writer in one Write per call.
            this.WriteBuffer = new char[bufferSize];
            this.WriteBufferCount = 0;
        }

        /// <summary>
        /// Gets the count of chars (in base64) used to represent 'a char' encoded with the desired character set.
        /// </summary>
        private int SingleCharMaxEncodedByteCount { get; set; }

        /// <summary>
        /// Gets the encoding of the inner writer.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                // This is the encoding of the base64 text itself. CharacterSet is the one applied
                // to chars before base64.
                return this.InnerWriter.Encoding;
            }
        }

        /// <summary>
        /// Writes the next character.
        /// </summary>
        /// <param name="character"></param>
        public override void Write(char character)
        {
            // store the character to be written
            this.UnencodedBuffer[this.UnencodedBufferCount++] = character;
            // encode and write the buffer
            this.EncodeAndWriteBuffer();
            // flush the write buffer
            this.FlushWriteBuffer();
        }
        /// <summary>
        /// Writes a char array.
        /// </summary>
        /// <param name="characters"></param>
        public override void Write(char[] characters)
        {
            // just return if the chars array is null
            if (characters == null)
            {
                // A null array is ignored here, while the three-argument overload throws for it.
                return;
            }

            Write(characters, 0, characters.Length);
        }
        /// <summary>
        /// Writes a char sequence.
        /// </summary>
        /// <param name="characters"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        public override void Write(char[] characters, int index, int count)
        {
            if (characters == null)
            {
                throw new ArgumentNullException("characters");
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", "Index must be non-negative.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "Count must be non-negative.");
            }

            // Written as a subtraction so that a large index plus count cannot overflow int.
            if (characters.Length - index < count)
            {
                throw new ArgumentException("Index and count do not refer to locations within the bounds of the array.");
            }

            // final index
            int endIndex = index + count - 1;

            // number selected
            int selected = 0;
            // current starting point
            int currentIndex = index;

            // A count of 0 puts endIndex below index, so nothing is copied.
            while (currentIndex <= endIndex)
            {
                // flush the buffer if it has any characters waiting
                if (this.UnencodedBufferCount > 0)
                {
                    // Encodes the char held from the previous pass so its slot is free for the
                    // next one.
                    EncodeAndWriteBuffer();
                }

                // get minimum number of chars to select
                selected = Math.Min(characters.Length - currentIndex, this.UnencodedBuffer.Length - this.UnencodedBufferCount);

                // copy from source array 
                System.Buffer.BlockCopy(characters, currentIndex * sizeof(char), this.UnencodedBuffer, this.UnencodedBufferCount * sizeof(char), selected * sizeof(char));

                // BlockCopy works in bytes, hence the sizeof(char) factors above; the counts here
                // are in chars.
                this.UnencodedBufferCount += selected;
                // update to next spot 
                currentIndex += selected;
            }

            // encode and write the buffer
            if (this.UnencodedBufferCount > 0)
            {
                // The last char copied is still held in the buffer and is encoded here.
                EncodeAndWriteBuffer();
            }
            // flush the write buffer
            FlushWriteBuffer();
        }
        /// <summary>
        /// Writes a string sequence.
        /// </summary>
        /// <param name="s"></param>
        public override void Write(string s)
        {
            // Null is ignored, as in Write(char[]).
            if (s == null)
            {
                return;
            }

            int selected = 0;
            int currentIndex = 0;

            while (currentIndex < s.Length)
            {
                // flush the buffer if it has any characters waiting
                if (this.UnencodedBufferCount > 0)
                {
                    EncodeAndWriteBuffer();
                }

                // get minimum number of chars to select
                selected = Math.Min(s.Length - currentIndex, this.UnencodedBuffer.Length - this.UnencodedBufferCount);

                // copy from source array 
                s.CopyTo(currentIndex, this.UnencodedBuffer, (int)this.UnencodedBufferCount, selected);

                // string.CopyTo takes char counts, unlike the byte offsets Buffer.BlockCopy needs.
                this.UnencodedBufferCount += selected;
                // update to next spot 
                currentIndex += selected;
            }

            // encode and write the buffer
            if (this.UnencodedBufferCount > 0)
            {
                EncodeAndWriteBuffer();
            }
            // flush the write buffer
            FlushWriteBuffer();
        }

        /// <summary>
        /// Flushes internal buffer and inner TextWriter instance.
        /// </summary>
        public override void Flush(bool writeSoftLineBreakPrefix)
        {
            if (writeSoftLineBreakPrefix)
            {
                // Writes only the prefix, without NewLine, straight into the write buffer. It is
                // not base64 encoded and it adds to CurrentLineLength.
                BufferedWriteEncoded(this.SoftLineBreakPrefix.ToCharArray(), 0, this.SoftLineBreakPrefix.Length, false);
            }
            // flush the write buffer
            FlushWriteBuffer();
            // flush inner writer
            InnerWriter.Flush();
        }

        /// <summary>
        /// Calls default WriteFinalBlock() with enforceMaxLInLength.
        /// </summary>
        public override void WriteFinalBlock()
        {
            // The public final block enforces the line length; the soft line break path calls the
            // private overload with false.
            WriteFinalBlock(true);
        }

        private void WriteFinalBlock(bool enforceMaxLineLength)
        {
            int bytesUsed = 0;
            int charsUsed = 0;
            bool writingCompleted = false;

            // Converting zero chars with flush set makes the encoder emit any state it still
            // holds, such as an unpaired high surrogate, before the last bytes are encoded.
            // Repeats until Convert reports completion.
            do
            {
                // no decoding taking place here (rather there is no reverse of encoding taking place)
                // go ahead and flush any hanging base64 chars and flush the write buffer
                CharacterSetEncoder.Convert(UnencodedBuffer, 0, 0, RawBytesBuffer, (int)RawBytesBufferCount, RawBytesBuffer.Length - (int)RawBytesBufferCount, true, out charsUsed, out bytesUsed, out writingCompleted);
                // increment the raw bytes count
                RawBytesBufferCount += bytesUsed;

                // In final mode every buffered byte is encoded with '=' padding, so
                // rawBytesRemaining comes back 0 and the raw buffer is emptied.
                int rawBytesRemaining;
                // encode the raw bytes to base64 and write them instance of TextWriter
                EncodeAndWrite(RawBytesBuffer, 0, RawBytesBufferCount, true, enforceMaxLineLength, out rawBytesRemaining);

                if (rawBytesRemaining > 0)
                {
                    // shift the bytes to the start of the buffer, no need to clear data as it will be overwritten as currentBufferCount will be manually set
                    Buffer.BlockCopy(RawBytesBuffer, bytesUsed - (int)rawBytesRemaining, RawBytesBuffer, 0, (int)rawBytesRemaining);
                    RawBytesBufferCount = rawBytesRemaining;
                }
                else
                {
                    RawBytesBufferCount = 0;
                }
            } while (writingCompleted == false);
        }

        /// <summary>
        /// Gets inner <see cref='TextWriter'/> instance.
        /// </summary>
        protected TextWriter InnerWriter { get; set; }
        /// <summary>
        /// Gets the character set encoder (appropriate for character set enoding)
        /// </summary>
        protected Encoder CharacterSetEncoder { get; private set; }

        /// <summary>
        /// Encodes and writes the buffer.
        /// </summary>
        protected void EncodeAndWriteBuffer()
        {
            // loop encodes and writes while there are unencoded chars or enough raw bytes to encode
            while ((UnencodedBufferCurrentIndex < UnencodedBufferCount) ||
                this.RawBytesBufferCount > 3)
            {
                // The loop ends once all chars are converted. EncodeAndWrite leaves at most 2
                // bytes (count % 3), which wait for the next char or WriteFinalBlock.
                int bytesUsed = 0;
                int charsUsed = 0;
                bool writingCompleted = false;

                // if max line length is enforced assure there is plenty of room for the smallest base64 chunk
                if (this.EnforceMaxLineLength &&
                    this.CurrentLineSpaceRemaining < this.SingleCharMaxEncodedByteCount)
                {
                    // Breaking before conversion keeps the next char's base64 on the current line,
                    // given SingleCharMaxEncodedByteCount chars of room.
                    WriteSoftLineBreak();
                }

                if (UnencodedBufferCurrentIndex < UnencodedBufferCount)
                {
                    // flush is false, so the encoder keeps a high surrogate until its low
                    // surrogate arrives in a later write.
                    CharacterSetEncoder.Convert(UnencodedBuffer, UnencodedBufferCurrentIndex, UnencodedBufferCount - UnencodedBufferCurrentIndex, RawBytesBuffer, (int)RawBytesBufferCount, RawBytesBuffer.Length - ((int)RawBytesBufferCount), false, out charsUsed, out bytesUsed, out writingCompleted);
                    RawBytesBufferCount += bytesUsed;
                    UnencodedBufferCurrentIndex += charsUsed;
                }
                int rawBytesRemaining;
                // Non-final mode encodes only whole 3-byte groups, so no '=' padding appears
                // mid-stream.
                EncodeAndWrite(RawBytesBuffer, 0, RawBytesBufferCount, false, true, out rawBytesRemaining);

                // Leftover bytes sit at the end of the encoded range. For example, a count of 5
                // with 2 remaining copies bytes 3 and 4 to the start.
                if (rawBytesRemaining > 0)
                {
                    // shift the bytes to the start of the buffer, no need to clear data as it will be overwritten as currentBufferCount will be manually set
                    Buffer.BlockCopy(RawBytesBuffer, (int)RawBytesBufferCount - rawBytesRemaining, RawBytesBuffer, 0, (int)rawBytesRemaining);
                    RawBytesBufferCount = rawBytesRemaining;
                }
                else
                {
                    RawBytesBufferCount = 0;
                }
            }

            // Resetting both counters lets the next write reuse slot 0; Write(char) depends on
            // this.
            UnencodedBufferCount = 0;
            UnencodedBufferCurrentIndex = 0;
        }

        /// <summary>
        /// Encodes the passed in raw bytes to base64 character data and writes the resulting data with the TextWriter instance.
        /// </summary>
        /// <param name="rawBytes">Raw bytes to be encoded.</param>
        /// <param name="offset">The position in the buffer.</param>
        /// <param name="count">The count of bytes to encode and write.</param>
        /// <param name="writeFinalBlock">Indicates whether to write the final block (all).</param>
        /// <param name="enforceMaxLineLength">Indicates whether to respect the max line length when using soft line breaks.</param>
        /// <param name="bytesRemaining">Returns the count of bytes that were not encoded/written with the TextWriter.</param>
        private void EncodeAndWrite(byte[] rawBytes, int offset, int count, bool writeFinalBlock, bool enforceMaxLineLength, out int bytesRemaining)
        {
            // get the count of bytes to encode and write (can't do more than three at a time, wait for a full buffer)
            // use count as default, try to adjust down to be encoded with modulus 3
            int bytesToEncode = writeFinalBlock ? count : count - (count % 3);

            // For example, with 5 raw bytes, non-final mode encodes 3 into 4 chars and returns 2
            // remaining. Final mode encodes all 5 into 8 chars with one '='.
            // Convert.ToBase64CharArray inserts no line breaks here.
            this.EncodedBufferCount = System.Convert.ToBase64CharArray(rawBytes, 0, bytesToEncode, EncodedBuffer, 0);
            BufferedWriteEncoded(EncodedBuffer, 0, EncodedBufferCount, enforceMaxLineLength);

            // set the return value
            if (bytesToEncode < count)
            {
                bytesRemaining = count - bytesToEncode;
            }
            else
            {
                // no bytes remain to return
                bytesRemaining = 0;
            }

            // reset the encoded buffer coutn
            this.EncodedBufferCount = 0;
        }

        ///  stores the characters to encode
        private char[] UnencodedBuffer { get; set; }
        ///  indicates how many characters are in the group encode buffer
        private int UnencodedBufferCount { get; set; }
        ///  indicates the index of the first group encoded char to encode in the buffer
        private int UnencodedBufferCurrentIndex { get; set; }
        ///  stores raw bytes of encoded characters
        private byte[] RawBytesBuffer { get; set; }
        ///  stores count of encoded raw bytes
        private int RawBytesBufferCount { get; set; }
        ///  stores encoded base64 chars
        private char[] EncodedBuffer { get; set; }
        ///  stores the count of encoded base64 chars
        private int EncodedBufferCount { get; set; }
        ///  stores the characters to send to the underlying TextWriter
        private char[] WriteBuffer { get; set; }
        ///  stores the count of characters in the write buffer
        private int WriteBufferCount { get; set; }
        ///  indicates to dispose of the inner TextWriter when dispose is called
        private bool DisposeInnerWriter { get; set; }
        
        /// <summary>
        /// Writes the contents of the write buffer to the TextWriter.
        /// </summary>
        private void FlushWriteBuffer()
        {
            // Called at the end of every Write, so the write buffer only batches chars within one
            // call.
            InnerWriter.Write(WriteBuffer, 0, WriteBufferCount);
            WriteBufferCount = 0;
        }
        /// <summary>
        /// Wraps the inner writers Write() method facilitating output buffering.
        /// </summary>
        /// <param name="encodedChars"></param>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        private void BufferedWriteEncoded(char[] encodedChars, int startIndex, int count, bool enforceMaxLineLength)
        {
            int selected;
            int writeCountLeft = count;
            int currentStartIndex = startIndex;
            // Copies in chunks that fit the write buffer, flushing the buffer whenever it is full.
            while (writeCountLeft > 0)
            {
                // flush the buffer if it is full
                if (WriteBuffer.Length == WriteBufferCount)
                {
                    FlushWriteBuffer();
                }
                selected = Math.Min(count - currentStartIndex, WriteBuffer.Length - WriteBufferCount);

                int sourceOffset = currentStartIndex * sizeof(char);
                int destOffset = WriteBufferCount * sizeof(char);
                int byteCount = selected * sizeof(char);

                Buffer.BlockCopy(encodedChars, sourceOffset, WriteBuffer, destOffset, byteCount);

                WriteBufferCount += selected;
                // Every char written counts toward the line, including break and prefix chars;
                // WriteSoftLineBreak sets the length afterwards.
                this.CurrentLineLength += selected;
                writeCountLeft -= selected;
                currentStartIndex += selected;
            }

        }

        /// <summary>
        /// Gets the count of characters that can be written without enconutering the max (MaxLineLength).
        /// </summary>
        private int CurrentLineSpaceRemaining
        {
            // Room left before a soft line break is needed. The break itself is reserved, plus one
            // padded group when WriteFinalBlockOnSoftLineBreak is set. For example, with max 70,
            // length 60 and a CRLF break: 70 - 60 - 2 = 8; reserving 8 more for the final group
            // leaves 0.
            get
            {
                // subtract the soft line break chars, or 2 for a CRLF when there are none
                if (this.SoftLineBreakChars != null &&
                    this.SoftLineBreakChars.Length > 0)
                {
                    if (this.WriteFinalBlockOnSoftLineBreak)
                    {
                        return (this.MaxLineLength - this.CurrentLineLength) - this.SingleCharMaxEncodedByteCount - this.SoftLineBreakChars.Length;
                    }
                    else
                    {
                        return (this.MaxLineLength - this.CurrentLineLength) - this.SoftLineBreakChars.Length;
                    }
                }
                else
                {
                    if (this.WriteFinalBlockOnSoftLineBreak)
                    {
                        return (this.MaxLineLength - this.CurrentLineLength) - this.SingleCharMaxEncodedByteCount - 2;
                    }
                    else
                    {
                        return (this.MaxLineLength - this.CurrentLineLength) - 2;
                    }
                }
            }
        }
        /// <summary>
        /// Writes an encoded SoftLineBreak to the TextWriter.
        /// </summary>
        private void WriteSoftLineBreak()
        {
            if (WriteFinalBlockOnSoftLineBreak)
            {
                // Pads and writes the pending bytes before the break, so no 3-byte group is split
                // across lines.
                this.WriteFinalBlock(false);
            }

            // write the SoftLineBreak
            this.BufferedWriteEncoded(this.SoftLineBreakChars, 0, this.SoftLineBreakChars.Length, false);

            // write the LinePrefix if there is one
            if (this.LinePrefixChars != null &&
                this.LinePrefixChars.Length > 0)
            {
                this.BufferedWriteEncoded(this.LinePrefixChars, 0, this.LinePrefixChars.Length, false);
                // The new line starts at the prefix length, since the prefix counts toward
                // MaxLineLength.
                this.CurrentLineLength = this.LinePrefixChars.Length;
            }
            else
            {
                // BufferedWriteEncoded added the break chars to CurrentLineLength; resetting it
                // starts the count for the new line.
                this.CurrentLineLength = 0;
            }
        }
    }
}
