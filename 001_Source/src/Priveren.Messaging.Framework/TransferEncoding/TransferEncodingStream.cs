using System.IO;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Abstract base class for transfer encoding stream wrappers.
    /// </summary>
    public abstract class TransferEncodingStream : Stream
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="innerStream"></param>
        public TransferEncodingStream(Stream innerStream)
        {
            // There is no null check; a null inner stream fails on first use of any member below.
            this.InnerStream = innerStream;
        }
               
        /// <summary>
        /// Gets indication of stream readability.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                // Every capability is the inner stream's, so a subclass that cannot read, seek or
                // write has to override these.
                return this.InnerStream.CanRead;
            }
        }
        /// <summary>
        /// Gets indication of stream's seek capabilities.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return this.InnerStream.CanSeek;
            }
        }
        /// <summary>
        /// Gets indication of stream writeability.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return this.InnerStream.CanWrite;
            }
        }
        /// <summary>
        /// Flushes the stream.
        /// </summary>
        public override void Flush()
        {
            // Only the inner stream is flushed; anything a subclass buffers itself is not written
            // by this method.
            this.InnerStream.Flush();
        }
        /// <summary>
        /// Gets the stream length.
        /// </summary>
        public override long Length
        {
            get
            {
                // Length, Position and Seek act on the inner stream directly. They count its
                // bytes, which may differ from the bytes passed through this stream's Read or
                // Write.
                return this.InnerStream.Length;
            }
        }
        /// <summary>
        /// Gets/sets the position within current stream.
        /// </summary>
        public override long Position
        {
            get
            {
                return this.InnerStream.Position;
            }
            set
            {
                this.InnerStream.Position = value;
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
            return this.InnerStream.Seek(offset, origin);
        }
        /// <summary>
        /// Sets the length of the stream.
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value)
        {
            this.InnerStream.SetLength(value);
        }

        /// <summary>
        /// Gets the stream being wrapped.
        /// </summary>
        public Stream InnerStream { get; protected set; }
    }
}
