using System.Text;

namespace Priveren.Messaging.Framework.TransferEncoding
{
    /// <summary>
    /// Provides common encoding utilities.
    /// </summary>
    public static class CharacterSet
    {
        /// <summary>
        /// Gets an encoding based on characterSetName.
        /// </summary>
        /// <param name="characterSetName">The encoding character set name.</param>
        /// <returns></returns>
        public static Encoding GetEncoding(string characterSetName)
        {
            // A null name throws NullReferenceException here. Unknown names return null rather
            // than throwing.
            characterSetName = characterSetName.Trim();

            // try to get well-defined character sets first
            try
            {
                // Any exception from this lookup falls through to the code page forms below.
                return Encoding.GetEncoding(characterSetName);
            }
            catch
            {
                // try windows code page numbers
                string windowsCodePageNumberRaw = null;
                // "cp-" is tested before "cp" because "cp" also matches it and would leave "-123",
                // which parses as a negative number.
                if (characterSetName.StartsWith("cp-", System.StringComparison.OrdinalIgnoreCase))
                {
                    windowsCodePageNumberRaw = characterSetName.Substring(3);
                }
                else if (characterSetName.StartsWith("cp", System.StringComparison.OrdinalIgnoreCase))
                {
                    windowsCodePageNumberRaw = characterSetName.Substring(2);
                }

                // if it is a windows code page number then get it
                if (windowsCodePageNumberRaw != null)
                {
                    int windowsCodePageNumber;
                    // try to convert the code page number it to numeric
                    if (int.TryParse(windowsCodePageNumberRaw, out windowsCodePageNumber))
                    {
                        // if the code page number is valid
                        try
                        {
                            // Returns null when the number is not a code page the runtime
                            // provides.
                            return Encoding.GetEncoding(windowsCodePageNumber);
                        }
                        catch
                        {
                            // can't do anything else to support retrieval of encoding really
                            return null;
                        }
                    }
                    else
                    {
                        // can't recognize the code page number
                        return null;
                    }
                }
                else // there are no other formats that we support here to get and encoding
                {
                    return null;
                }
            }
        }
    }
}
