using System;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Decodes quoted-printable bytes into a string of the given encoding; with qEncoding the RFC
    /// 2047 Q rule that '_' stands for a space also applies.
    /// </summary>
    public class QPByteParser
    {
        public static string Decode(byte[] buffer, int startOffset, int bufferLength, System.Text.Encoding encoding, bool qEncoding = false)
        {
			// Each input byte yields at most one output byte, so bufferLength bytes always hold
			// the result.
			byte[] target = new byte[bufferLength];

			
            int			i;					// generic counter
            int			byteresult;			// the value of the current qp digit
            int			decodedByte = 0;	// used to convert qp code to ascii
            int			state = 0;			// keeps track of what part of the qp code we are on
												// 1 = on the first character
												// 2 = on the second character

			int targetIndex = 0;

			for (i = 0; i < bufferLength; i++)
			{
				byte ch = buffer[startOffset + i];
                if (state == 0)
                {
                    // this character is not part of a qp sequence
                    // so deal with it normally

                    if (ch == AsciiChars.Equals)
                    {
                        // we are starting a quoted printable code
                        // set the state to 1 and proceed to the next
                        // character
                        state = 1;
                    }
                    else if (ch == AsciiChars.UnderScore && qEncoding == true)
                    {
                        // we are parsing a q encoded string and have come 
                        // accross an _ character.  We must convert this
                        // to a space
                        target[targetIndex] = AsciiChars.Space;
                        targetIndex++;
                    }
                    else
                    {
                        // we have no work to do.  Just add the character to the 
                        // end of the target stream and go on.
                        target[targetIndex] = ch;
                        targetIndex++;
                    }
                }
                else
                {
                    // this character is a qp digit.  We need to figure out
                    // what it is decimal value is, shift it into the right
                    // four bits and store it in  "decodedByte".  If this 
                    // is the first digit, we go back and get the second
                    // digit.  If it is the second digit we append it to 
                    // the chracter we are converting and write the result
                    // to the target

                    // first convert the numeral to an actual decimal interpretation
                    if (ch >= 48 && ch <= 57)   // then it is a numeral
                    { 
						byteresult = ch - 48;              //conver it to decimal
                    }
                    else if (ch >= 65 && ch <= 70)    // it is a captial letter
                    { 
						// 'A' (65) minus 55 gives 10; only upper-case hex digits are accepted, so
						// a lower-case one falls to the else branch below.
						byteresult = ch - 55;
                    }
					else	// it is not a valid hex digit
                    {
                        // After '=', CR LF is a soft line break and both bytes are skipped; any
                        // other non-hex byte is dropped along with the pending '=' and any first
                        // digit already read.
                        if (state == 1 && ch == 13 && i + 1 < bufferLength && buffer[startOffset + i + 1] == 10)
                        {
                            i++;	// soft line break: skip the LF that follows the CR
                        }
                        state = 0;						// just to be safe...seems like an error
                                                        // in the message if we encounter this in 
                                                        // valid html
                        continue;
                    }

                    // now do something depending on the state we are in
                    if (state == 1)
                    { 
                        decodedByte = byteresult << 4;  // shift it
                        state = 2;                      // advance the state
                    }
                    else
                    {
                        decodedByte |= byteresult;      // wrap it up nicely
                        // For "=3D": '3' gives 3 << 4 = 48, 'D' gives 13, and 48 | 13 = 61.
                        target[targetIndex] = (byte)decodedByte;
                        targetIndex++;
                        state = 0;								// reset the state machine
                    }
                }
				
			}

			// An '=' or single digit still pending at the end of the input is dropped.
			return encoding.GetString(target, 0, targetIndex);
        }
    }
}
