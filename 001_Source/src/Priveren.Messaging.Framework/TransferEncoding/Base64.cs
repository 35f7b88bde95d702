namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Base64Writer passes DefaultMaxLineLength to its base as the line length limit.
    /// </summary>
    class Base64
    {
        /// <summary>
        /// The default max line length.
        /// </summary>
        public const int DefaultMaxLineLength = 70;
    }
}
