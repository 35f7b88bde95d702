using System;
using System.Text;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Decodes header text transferred as RFC 2047 encoded words.
    /// </summary>
    public static class TextTransferEncoding
    {
        /// <summary>
        /// Decodes the encoded words (=?charset?B?text?= and =?charset?Q?text?=) in a header text buffer.
        /// Text outside encoded words is read as ASCII, white space between two encoded words is dropped
        /// and a word with an unknown charset or encoding is left as it is.
        /// </summary>
        /// <param name="buffer">The header text buffer.</param>
        /// <param name="offset">The offset of the text in the buffer.</param>
        /// <param name="count">The length of the text.</param>
        /// <param name="encoding">The charset of the last encoded word, ASCII if there is none.</param>
        /// <returns>The decoded text.</returns>
        public static string DecodeEncodedWord(byte[] buffer, int offset, int count, out Encoding encoding)
        {
            encoding = Encoding.ASCII;

            StringBuilder result = new StringBuilder(count);
            int end = offset + count;
            int textStart = offset;     // start of the text not decoded yet
            bool afterWord = false;     // whether that text follows an encoded word

            // The scan stops one byte early because a word start needs both '=' and '?'.
            for (int i = offset; i < end - 1; i++)
            {
                if (buffer[i] != '=' || buffer[i + 1] != '?')
                    continue;

                // =?charset?X?encoded text?=
                int charsetEnd = Array.IndexOf(buffer, (byte)'?', i + 2, end - i - 2);
                // The charset must be followed by one encoding letter and a second '?', or the
                // '=?' stays plain text.
                if (charsetEnd == -1 || charsetEnd + 2 >= end || buffer[charsetEnd + 2] != '?')
                    continue;

                int wordEnd = charsetEnd + 3;
                // The word ends at the first "?=" after the encoding marker; without one the '=?'
                // stays plain text.
                while (wordEnd < end - 1 && (buffer[wordEnd] != '?' || buffer[wordEnd + 1] != '='))
                    wordEnd++;
                if (wordEnd >= end - 1)
                    continue;

                Encoding charset = CharacterSet.GetEncoding(Encoding.ASCII.GetString(buffer, i + 2, charsetEnd - i - 2));
                // OR-ing with 0x20 lower-cases an ASCII letter, so 'B' and 'b' both match.
                int type = buffer[charsetEnd + 1] | 0x20;   // lower case
                if (charset == null || (type != 'b' && type != 'q'))
                    continue;

                // keep the text before the word unless it is white space between two words
                if (!afterWord || !IsWhiteSpace(buffer, textStart, i))
                    result.Append(Encoding.ASCII.GetString(buffer, textStart, i - textStart));

                if (type == 'b')
                    result.Append(Base64ByteParser.Decode(buffer, charsetEnd + 3, wordEnd - charsetEnd - 3, charset));
                else
                    result.Append(QPByteParser.Decode(buffer, charsetEnd + 3, wordEnd - charsetEnd - 3, charset, true));

                encoding = charset;
                afterWord = true;
                // Setting i to the '=' of "?=" lets the loop increment continue right after the
                // word.
                textStart = wordEnd + 2;
                i = wordEnd + 1;
            }

            // Appends the text after the last decoded word, or the whole input when no word was
            // decoded.
            result.Append(Encoding.ASCII.GetString(buffer, textStart, end - textStart));
            return result.ToString();
        }

        /// <summary>
        /// Determines whether a range of the buffer holds only white space.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start of the range.</param>
        /// <param name="end">The end of the range (exclusive).</param>
        /// <returns>True if there is nothing but white space in the range.</returns>
        private static bool IsWhiteSpace(byte[] buffer, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                if (buffer[i] != AsciiChars.Space && buffer[i] != '\t' && buffer[i] != '\r' && buffer[i] != '\n')
                    return false;
            }

            return true;
        }
    }
}
