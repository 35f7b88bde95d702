using System.Text;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Decodes base64 text bytes and returns them as a string in the given encoding. Characters
    /// outside the base64 alphabet, including '=' and line breaks, are skipped.
    /// </summary>
    public class Base64ByteParser
    {
        /// <summary>
        /// Decodes a base64 encoded text buffer while reducing the base64 encoded text data to 
        /// byte sized values yielding bytes with [offset][encodedChar] saved in their corresponding 
        /// bit locations.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="startOffset"></param>
        /// <param name="bufferLength"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string Decode(byte[] buffer, int startOffset, int bufferLength, Encoding encoding)
        {
            // Decoded output is never longer than the input, since every 4 input chars yield 3
            // bytes.
            byte[] byteBuffer = new byte[bufferLength];

            // p is the position (1 to 4) of the next char within its 4-char, 24-bit group.
            int p = 1;
            int byteIndex = 0;
            // loop through the passed-in text buffer
            for (int i = 0; i < bufferLength; i++)
            {
                // get the current encoded byte
                byte c = buffer[startOffset + i];
                // offset by the base64 encoding scheme
                int tmp;
                // Maps A-Z to 0-25, a-z to 26-51 (97 - 71 = 26) and 0-9 to 52-61 (48 + 4 = 52).
                if (c >= 65 && c <= 90)
                    tmp = c - 65; // ABCDEFGHIJKLMNOPQRSTUVWXYZ
                else if (c >= 97 && c <= 122)
                    tmp = c - 71; // abcdefghijklmnopqrstuvwxyz
                else if (c >= 48 && c <= 57)
                    tmp = c + 4; // 0123456789
                else if (c == '+')
                    tmp = 62;
                else if (c == '/')
                    tmp = 63;
                else
                    continue;

                // p is our input buffer pointer
                // as we read in the bits we need to alter the output buffer
                // so we do the actual decoding here

                if (p == 1)
                {
                    // the 6 bits fill the upper part of the current output byte
                    int tmpShift = tmp << 2;
                    byteBuffer[byteIndex] = (byte)tmpShift;

                    p = 2;
                }
                else if (p == 2)
                {
                    // the upper 2 bits complete the current output byte
                    int tmpShift = tmp >> 4;
                    byteBuffer[byteIndex] |= (byte)tmpShift;
                    // Only bytes before byteIndex are returned. For two chars followed by "==",
                    // byteIndex ends at 1, so the 4 leftover bits in byteBuffer[1] are dropped.
                    byteIndex++;

                    // The byte cast keeps only the low 4 bits of tmp in the upper nibble, e.g. 63
                    // << 4 = 1008 becomes 240.
                    tmpShift = tmp << 4;
                    // next 4 are in place
                    byteBuffer[byteIndex] = (byte)tmpShift;
                    p = 3;
                }
                else if (p == 3)
                {
                    // the upper 4 bits complete the current output byte
                    int tmpShift = tmp >> 2;
                    byteBuffer[byteIndex] |= (byte)tmpShift;
                    byteIndex++;

                    // Same truncation: only the low 2 bits of tmp survive, as the top 2 bits of
                    // the byte.
                    tmpShift = tmp << 6;
                    // final 2 are 
                    // in place
                    byteBuffer[byteIndex] = (byte)tmpShift;
                    p = 4;
                }
                else if (p == 4)
                {
                    // write out the rest and start over
                    byteBuffer[byteIndex] |= (byte)tmp;
                    byteIndex++;
                    p = 1;
                }
            }

            // return the decoded byte buffer to a string
            return encoding.GetString(byteBuffer, 0, byteIndex);
        }
    }
}
