/*
 * Named byte values for ASCII punctuation and the space, so code that scans raw header bytes can
 * compare bytes directly instead of converting them to char.
 */
namespace Priveren.Messaging.Framework
{
    /// <summary>
    /// ASCII character values for parsing raw header bytes.
    /// </summary>
    public static class AsciiChars
    {
        public const byte Space = 32;       // ' '
        public const byte Quote = 34;       // '"'
        public const byte Comma = 44;       // ','
        public const byte Colon = 58;       // ':'
        public const byte Semicolon = 59;   // ';'
        public const byte Lt = 60;          // '<'
        /// <summary>
        /// The new modifier is required because this constant hides the Equals methods inherited
        /// from object.
        /// </summary>
        public new const byte Equals = 61;  // '='
        public const byte Gt = 62;          // '>'
        public const byte At = 64;          // '@'
        public const byte Bslash = 92;      // '\'
        public const byte UnderScore = 95;  // '_'
    }
}
