using System;
using System.IO;
using System.Security.Cryptography;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Encodes/Decodes to/from an underlying stream.
    /// </summary>
    public class Base64Stream : TransferEncodingStream
    {
        /// <summary>
        /// Creates a new instance that wraps the passed-in stream.
        /// </summary>
        /// <param name="innerStream"></param>
        public Base64Stream(Stream innerStream)
            : base(innerStream)
        {
            // Line-length enforcement is on by default; setting MaxLineLength below also computes
            // MaxBytesPerLine.
            this.EnforceMaxLineLength = true;
            this.CurrentLineLength = 0;

            // use the default max line length
            this.MaxLineLength = Base64.DefaultMaxLineLength;

            HangingBytesWritten = 0;

            CreateBase64CryptoStreams();
        }

        /// <summary>
        /// Prepares crypto streams for reading and writing.
        /// </summary>
        private void CreateBase64CryptoStreams()
        {
            // setup read stream if it is supported
            if (this.InnerStream.CanRead)
            {
                // IgnoreWhiteSpaces lets line breaks in the encoded input, such as the CRLFs Write
                // inserts, be skipped when reading.
                ReadBase64Stream = new CryptoStream(InnerStream, new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces), CryptoStreamMode.Read);
            }

            // setup encode of outgoing stream if it is supported
            if (this.InnerStream.CanWrite)
            {
                // The encoder holds the bytes of an incomplete 3-byte group until more bytes
                // arrive or FlushFinalBlock is called.
                WriteBase64Stream = new CryptoStream(InnerStream, new ToBase64Transform(), CryptoStreamMode.Write);
            }
        }

        /// <summary>
        /// Flushes stream and then flushes inner stream.
        /// </summary>
        public override void Flush()
        {
            if (WriteBase64Stream == null)
            {
                throw new IOException("Cannot write to stream.");
            }

            WriteBase64Stream.Flush();
            base.Flush();
        }

        /// <summary>
        /// Gets/sets the position within current stream.
        /// </summary>
        public override long Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
                // New crypto streams are made after every position change so encoder and decoder
                // state from the old position does not carry over.
                CreateBase64CryptoStreams();
            }
        }

        /// <summary>
        /// Sets the position from which to start reading data.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            long result = base.Seek(offset, origin);

            CreateBase64CryptoStreams();
            return result;
        }

        /// <summary>
        /// Flushes final block.
        /// </summary>
        public virtual void FlushFinalBlock()
        {
            if (WriteBase64Stream == null)
            {
                throw new IOException("Cannot write to stream.");
            }

            // flush the final block of encoded chars
            WriteBase64Stream.FlushFinalBlock();
            // CryptoStream accepts one final block only; further writes fail until Seek or
            // Position recreates the streams.
            Flush();
        }

        /// <summary>
        /// Writes a sequence of bytes to the current stream and advances the current position, while encoding with 'soft' line breaks at the max line length.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (WriteBase64Stream == null)
            {
                throw new IOException("Cannot write to stream.");
            }

            // if the max line length is not to be enforeced, just write the encoded bytes to the encoder
            if (this.EnforceMaxLineLength == false)
            {
                // Without enforcement no CRLFs are added and the line counters are left as they
                // are.
                WriteBase64Stream.Write(buffer, offset, count);
                return;
            }

            #region parameter validation

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "Offset must be non-negative.");
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "Count must be non-negative.");
            }

            if (buffer.Length - offset < count)
            {
                throw new ArgumentException("Offset and count do not refer to locations within the bounds of the array.");
            }

            #endregion


            // write the first bytes, taking into account current line length and writing soft line breaks
            int writeOffset = offset;
            // The do-while runs once even for a count of 0, which writes no data but can still
            // write a CRLF when the line is full; when MaxBytesPerLine is 0 or below, each call
            // writes a CRLF first and then all the bytes in one piece.
            do
            {
                // determine the remaining line allowance (before soft line break is required)
                int lineBytesRemaining = this.MaxBytesPerLine - this.CurrentLineByteCount;

                // insert a soft line break once the line allowance is used up, regardless of the size of the write;
                // partial blocks stay buffered in the encoder, so no '=' padding is appended here
                if (lineBytesRemaining < 1)
                {
                    // write CRLF
                    WriteSoftLineBreak();

                    // after WriteSoftLineBreak, calculate the max allowable amount before line break is required
                    lineBytesRemaining = this.MaxBytesPerLine;
                }
                
                // determine the minimum value of the block to write
                int writeSize = lineBytesRemaining < 1 ? count : Math.Min(lineBytesRemaining, count);

                // write the bytes
                WriteBase64Stream.Write(buffer, writeOffset, writeSize);

                // increment line length
                this.CurrentLineByteCount += writeSize;

                // increment the write offset
                writeOffset += writeSize;
                // decrement count
                count -= writeSize;

                // prepare for last loop
                lineBytesRemaining = this.MaxBytesPerLine - this.CurrentLineByteCount;
            } while (count > 0);

         
            // calculate the current line length
            this.CurrentLineLength = (int)Math.Floor((this.CurrentLineByteCount * 4) / (double)3);
        }

        /// <summary>
        /// Gets or sets indication max line length should be respected in writes.
        /// </summary>
        public bool EnforceMaxLineLength { get; set; }
        /// <summary>
        /// Gets/sets the current line length assigned to the character length of the final of the encoded
        /// bytes written to the underlying stream.
        /// </summary>
        public int CurrentLineLength { get; set; }
        /// <summary>
        /// Gets or sets the maximum length of a line.
        /// </summary>
        public virtual int MaxLineLength
        {
            get { return maxLineLength; }
            // MaxBytesPerLine is the line length less the CRLF, in whole 4-char groups times 3
            // bytes, floored; 76 gives floor(74 / 4 * 3) = floor(55.5) = 55, and values of 3 or
            // less give 0 or below.
            set
            {
                // compensate for crlf at end of line
                // 3 bytes is the max number encoded "together" 
                // and equals 4 encoded chars
                MaxBytesPerLine = (int)Math.Floor((double)(value - Crlf.Length) / 4 * 3);
                maxLineLength = value;
            }
        }
        private int maxLineLength;

        /// <summary>
        /// Gets the max line length (in bytes) that is used as the threshold for inserting CRLF.
        /// </summary>
        private int MaxBytesPerLine { get; set; }
        /// <summary>
        /// Gets the current line length (in bytes).
        /// </summary>
        private int CurrentLineByteCount { get; set; }
        /// <summary>
        /// Crlf appended to the end of each line.
        /// </summary>
        protected static readonly byte[] Crlf = new byte[] { (byte)'\r', (byte)'\n' };

        /// <summary>
        /// Gets stream used to read base64 content.
        /// </summary>
        protected CryptoStream ReadBase64Stream { get; set; }
        /// <summary>
        /// Gets the stream used to write base64 content.
        /// </summary>
        protected CryptoStream WriteBase64Stream { get; set; }
        /// <summary>
        /// Indicates how many bytes are currently hanging around in the encoder stream.
        /// </summary>
        private int HangingBytesWritten { get; set; }

        /// <summary>
        /// Reads a sequence of bytes from the current stream and advances the current position within the stream by the number of bytes read.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (ReadBase64Stream == null)
            {
                throw new IOException("Cannot read from stream.");
            }

            // Returns decoded bytes and may return fewer than count.
            return ReadBase64Stream.Read(buffer, offset, count);
        }
        /// <summary>
        /// Adds CRLF to stream.
        /// </summary>
        private void WriteSoftLineBreak()
        {
            // The CRLF goes straight to InnerStream and is not base64 encoded; bytes the encoder
            // still holds from an incomplete group come out on the following line.
            if (WriteBase64Stream == null)
            {
                throw new IOException("Cannot write to stream.");
            }

            // write soft line break
            this.InnerStream.Write(Crlf, 0, Crlf.Length);
            // reset line lengths/count
            this.CurrentLineLength = 0;
            this.CurrentLineByteCount = 0;
        }
    }
}
