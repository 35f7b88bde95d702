using System.Text;
using System.IO;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Abstract base class for transfer encoding <see cref="System.IO.TextReader"/>'s.
    /// </summary>
    public abstract class TransferEncodingReader : TextReader
    {
        /// <summary>
        /// Gets the character set.
        /// </summary>
        public Encoding CharacterSet { get; protected set; }
        /// <summary>
        /// Clears any buffered data.
        /// </summary>
        public virtual void DiscardBufferedData()
        {
        }
    }
}
