using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Decodes base64-'encoded' text, plain text is read without the requirement that the source text is completely encoded.
    /// </summary>
    public class Base64Reader : TransferEncodingReader
    {
        /// <summary>
        /// The default buffer size.
        /// </summary>
        const int DefaultBufferSize = 1024;

        /// <summary>
        /// Creates a new instance that uses the default buffer size.
        /// </summary>
        /// <param name="text">The text data; read from current position.</param>
        /// <param name="characterSet">The character set used to decode the text.</param>
        public Base64Reader(string text, Encoding characterSet) : this(text, characterSet, DefaultBufferSize)
        {
        }
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="text">The text data; read from current position.</param>
        /// <param name="characterSet">The character set used to decode the text.</param>
        /// <param name="bufferSize">The size of the decode buffer.</param>
        public Base64Reader(string text, Encoding characterSet, int bufferSize) : this(new StringReader(text), characterSet, bufferSize, true)
        {
        }
        /// <summary>
        /// Creates a new instance that uses the default buffer size.
        /// </summary>
        /// <param name="stream">The stream data.</param>
        /// <param name="characterSet">The character set used to decode the stream; use ASCII unless otherwise specified at current position.</param>
        public Base64Reader(Stream stream, Encoding characterSet) : this(stream, characterSet, DefaultBufferSize)
        {
        }
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="stream">The stream data.</param>
        /// <param name="characterSet">The character set used to decode the stream; use ASCII unless otherwise specified at current position.</param>
        /// <param name="bufferSize">The size of the decode buffer.</param>
        public Base64Reader(Stream stream, Encoding characterSet, int bufferSize) : this(new StreamReader(stream, Encoding.ASCII, false), characterSet, bufferSize, true)
        {
        }
        /// <summary>
        /// Creates a new instance that uses the default buffer size.
        /// </summary>
        /// <param name="innerReader"></param>
        /// <param name="characterSet"></param>
        public Base64Reader(TextReader innerReader, Encoding characterSet) : this(innerReader, characterSet, DefaultBufferSize)
        {
        }
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="innerReader">Assumes innerReader is set at appropriate encoding position.</param>
        /// <param name="characterSet"></param>
        /// <param name="bufferSize"></param>
        public Base64Reader(TextReader innerReader, Encoding characterSet, int bufferSize) : this(innerReader, characterSet, bufferSize, false)
        {
        }
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="innerReader">Assumes innerReader is set at appropriate encoding position.</param>
        /// <param name="characterSet"></param>
        /// <param name="bufferSize"></param>
        /// <param name="disposeInnerReader">Indicates whether or not the inner reader is disposed with this instance.</param>
        private Base64Reader(TextReader innerReader, Encoding characterSet, int bufferSize, bool disposeInnerReader)
        {
            // buffer size must be 4 or larger in order to cover all we need in base64 decode
            if (bufferSize < 4)
            {
                // One base64 group is four chars, so smaller values are raised rather than
                // rejected.
                bufferSize = 4;
            }

            this.InnerReader = innerReader;

            // Gets the character set.
            this.CharacterSet = characterSet;

            // get the appropriate character set decoder
            this.CharacterSetDecoder = characterSet.GetDecoder();

            // set the base64 encoding decoder here
            this.Base64Decoder = new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces);

            // create read buffer
            this.ReadBuffer = new char[bufferSize];
            // create read count
            this.ReadBufferCount = 0;
            // create byte read buffer
            this.ReadBytesBuffer = new byte[bufferSize];
            // create byte count
            this.ReadBytesBufferCount = 0;
            // create buffers
            this.DecodedBase64Buffer = new byte[(int)Math.Ceiling((double)this.ReadBytesBuffer.Length * 4 / 3)];
            // create base64 buffer count 
            this.DecodedBase64BufferCount = 0;
            // Sized for the most chars the character set can yield from a full decoded-byte
            // buffer; a 1024-char buffer gives a decoded-byte buffer of ceil(1024 * 4 / 3) = 1366
            // bytes, more than the 768 bytes 1024 base64 chars can decode to.
            this.DecodedBuffer = new char[characterSet.GetMaxCharCount(this.DecodedBase64Buffer.Length)];
            // create decoding buffer count
            this.DecodedBufferCount = 0;
            // create decoding buffer index
            this.DecodedBufferCurrentIndex = 0;

            // Gets or sets the value the Dispose method of the inner reader.
            this.DisposeInnerReader = disposeInnerReader;
        }

        /// <summary>
        /// Reads the next char without advancing to the next char.
        /// </summary>
        /// <returns></returns>
        public override int Peek()
        {
            // Peek may still trigger a block read from the inner reader when the decoded buffer is
            // empty, but it leaves the index on the returned char.
            return GetNextChar(false);
        }

        /// <summary>
        /// Reads the next char and advances to the next char.
        /// </summary>
        /// <returns></returns>
        public override int Read()
        {
            return GetNextChar(true);
        }

        /// <summary>
        /// Clears any buffered data, resets the decoder and discards the buffered data of the inner reader.
        /// </summary>
        public override void DiscardBufferedData()
        {
            this.ReadBufferCount = 0;
            this.ReadBytesBufferCount = 0;
            this.DecodedBase64BufferCount = 0;
            this.DecodedBase64BufferCurrentIndex = 0;
            this.DecodedBufferCount = 0;
            this.DecodedBufferCurrentIndex = 0;

            // The decoder is reset and a new transform created so an incomplete multibyte sequence
            // or base64 group from before the discard is not joined with data read afterwards.
            this.CharacterSetDecoder.Reset();
            this.Base64Decoder = new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces);

            // TextReader has no DiscardBufferedData, so only a StreamReader inner reader has its
            // buffer dropped.
            StreamReader streamReader = this.InnerReader as StreamReader;
            if (streamReader != null)
            {
                streamReader.DiscardBufferedData();
            }
        }

        /// <summary>
        /// Release resources for this instance and clean up and/or reset other open resources.
        /// </summary>
        /// <param name="disposing">A boolean flag indicating if the resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // A caller-supplied TextReader is left open; a reader created by the string or stream
            // constructors is disposed, and the StreamReader over a stream then also closes that
            // stream.
            if (disposing && this.DisposeInnerReader)
            {
                this.InnerReader.Dispose();
            }
            
            this.Base64Decoder.Dispose();

            this.InnerReader = null;
            this.ReadBuffer = null;
            this.ReadBytesBuffer = null;
            this.DecodedBase64Buffer = null;
            this.DecodedBuffer = null;
            this.CharacterSet = null;
            this.CharacterSetDecoder = null;

            base.Dispose(disposing);
        }

        // indicates whether or not to dispose the inner reader
        private bool DisposeInnerReader { get; set; }
        // stores the characters decoded from the base64 content   
        private char[] DecodedBuffer { get; set; }
        // stores the encoded chars read from the inner reader      
        private char[] ReadBuffer { get; set; }
        // stores the count of valid characters in the decoded characters buffer
        private int DecodedBufferCount { get; set; }
        // stores the count of valid characters in the read buffer
        private int ReadBufferCount { get; set; }
        // stores the bytes decoded from the base64 content
        private byte[] DecodedBase64Buffer { get; set; }
        // stores the count of valid decoded base64 bytes/characters in the base64 content
        private int DecodedBase64BufferCount { get; set; }
        // stores the ASCII bytes of the chars read from the inner reader 
        private byte[] ReadBytesBuffer { get; set; }
        // stores the count of valid bytes in the read bytes buffer
        private int ReadBytesBufferCount { get; set; }
        // indicates the index of the decoded char to return from the decode buffer 
        private int DecodedBufferCurrentIndex { get; set; }
        // indicates the index of the decoded base64 bytes/characters in the base64 content 
        private int DecodedBase64BufferCurrentIndex { get; set; }

        /// <summary>
        /// Gets the inner <see cref="TextReader"/> instance.
        /// </summary>
        protected TextReader InnerReader { get; set; }
        /// <summary>
        /// Gets an instance of a base64 decoder.
        /// </summary>
        protected FromBase64Transform Base64Decoder { get; set; }
        /// <summary>
        /// Gets the character set decoder (appropriate for character set encoding).
        /// </summary>
        protected Decoder CharacterSetDecoder { get; private set; }
        /// <summary>
        /// Gets the next char's int value.
        /// </summary>
        /// <param name="consumeNextChar">Marks the position of the latest read char.</param>
        /// <returns></returns>
        private int GetNextChar(bool consumeNextChar = true)
        {
            // return the next char from the buffer if it contains chars currently
            if (this.DecodedBufferCount > 0 && this.DecodedBufferCurrentIndex < this.DecodedBufferCount)
            {
                if (consumeNextChar)
                {
                    return this.DecodedBuffer[this.DecodedBufferCurrentIndex++];
                }
                return this.DecodedBuffer[this.DecodedBufferCurrentIndex];
            }

            // if there are no chars in decode buffer reload with next buffered block
            this.DecodedBufferCount = 0;
            // The loop in BufferedRead runs only while DecodedBufferCount is 0, and Convert writes
            // at that count, so both start from the beginning of the buffer.
            this.DecodedBufferCurrentIndex = 0;

            // Returns -1 at the end of the data, following the TextReader convention.
            if (!BufferedRead())
            {
                // no more chars
                return -1;
            }

            // adjust offset for next char read
            this.DecodedBufferCurrentIndex = consumeNextChar ? 1 : 0;
            // get the next char
            return this.DecodedBuffer[0];
        }

        /// <summary>
        /// Performs block reads from the inner <see cref="TextReader"/>. The base64 and text encoding decodes are performed 
        /// on the read buffer o yield chars stored in the decoded buffer.
        /// </summary>
        /// <returns><c>true</c> if there are more chars to read; otherwise, <c>false</c>.</returns>
        private bool BufferedRead()
        {
            // decoded base64 buffer bytes read by text encoding decoder
            int textDecodeBase64BufferBytesRead = 0;
            // decoded buffer chars produced by text encoding decoder
            int textDecodeCharsProduced = 0;
            // unused
            bool decodingCompleted = false;

            // loop while the decoded buffer could not be filled by the data available
            while (this.DecodedBufferCount == 0)
            {
                // if the base64 decode buffer has been consumed, fill it with the next block
                if (this.DecodedBase64BufferCurrentIndex >= this.DecodedBase64BufferCount)
                {
                    // A result of 0 marks the end of the inner reader; the else branch then
                    // empties the byte counts so the final decoder flush sees no input.
                    this.ReadBufferCount = this.InnerReader.Read(this.ReadBuffer, 0, this.ReadBuffer.Length);

                    // ASCII maps each char to one byte, so ReadBytesBuffer, the same size as
                    // ReadBuffer, holds the converted chars; TransformBlock keeps a trailing
                    // incomplete four-char group for the next block, so a block can decode to
                    // fewer bytes than three quarters of its chars.
                    if (this.ReadBufferCount > 0)
                    {
                        // convert the read chars to ASCII bytes
                        this.ReadBytesBufferCount = Encoding.ASCII.GetBytes(this.ReadBuffer, 0, this.ReadBufferCount, this.ReadBytesBuffer, 0);
                        // perform base64 decode on the 'raw' bytes
                        this.DecodedBase64BufferCount = this.Base64Decoder.TransformBlock(this.ReadBytesBuffer, 0, this.ReadBytesBufferCount, this.DecodedBase64Buffer, 0);

                        // set position to 0
                        this.DecodedBase64BufferCurrentIndex = 0;
                    }
                    else
                    {
                        // With nothing left to read, the else branch below flushes the character
                        // set decoder.
                        this.ReadBytesBufferCount = 0;
                        this.DecodedBase64BufferCount = 0;
                    }
                }

                // if chars were read, decode the base64 bytes with the character set decoder
                if (this.ReadBufferCount > 0)
                {
                    // With flush false, a trailing partial multibyte sequence stays in the decoder
                    // for the next block; a block that yields no chars leaves DecodedBufferCount
                    // at 0, so the loop reads another block.
                    this.CharacterSetDecoder.Convert(this.DecodedBase64Buffer, 0, this.DecodedBase64BufferCount, this.DecodedBuffer, this.DecodedBufferCount, this.DecodedBuffer.Length - this.DecodedBufferCount, false, out textDecodeBase64BufferBytesRead, out textDecodeCharsProduced, out decodingCompleted);
                    // set count, updated during convert
                    DecodedBufferCount = textDecodeCharsProduced;
                    // update the position
                    DecodedBase64BufferCurrentIndex = textDecodeBase64BufferBytesRead;
                }
                else // finish draining the encoders
                {
                    // With flush true, any bytes the decoder still holds are emitted as its
                    // fallback decides; false is returned only when this flush yields no chars.
                    this.CharacterSetDecoder.Convert(this.DecodedBase64Buffer, 0, this.DecodedBase64BufferCount, this.DecodedBuffer, this.DecodedBufferCount, this.DecodedBuffer.Length - this.DecodedBufferCount, true, out textDecodeBase64BufferBytesRead, out textDecodeCharsProduced, out decodingCompleted);
                    // set count, updated during convert
                    DecodedBufferCount = textDecodeCharsProduced;
                    // no need to continue trying
                    return this.DecodedBufferCount > 0;
                }
            }
            return true;
        }
    }
}
