using System;
using Priveren.Messaging.Rtf;
using System.Text;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Represents a note attached to parent workgroup share object. 
    /// </summary>
    public class WgsNote : WgsObject
    {
        private string text;
        private string format;
        private string encoding;
        private string charset;
        private string ownerTable;
        private int?   ownerId;
        private short? bodyType;

        /// <summary>
        /// Text contents of the note
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Mime-type of the note content 
        /// </summary>
        /// <example>
        /// "text/rtf"
        /// </example>
        public string Format
        {
            get { return format; }
            set { format = value; }
        }

        /// <summary>
        /// Encoding of the data (e.g. "base64", "uuencoding").
        /// </summary>
        public string Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        /// <summary>
        /// Character set of the note content.
        /// </summary>
        public string CharacterSet
        {
            get { return charset; }
            set { charset = value; }
        }

        /// <summary>
        /// Table on which this note depends.
        /// </summary>
        public string OwnerTable
        {
            get { return ownerTable; }
            set { ownerTable = value; }
        }

        /// <summary>
        /// Foreign id of the given note.
        /// </summary>
        public int? OwnerId
        {
            get { return ownerId; }
            set { ownerId = value; }
        }

        /// <summary>
        /// Type of the body (follows from MAPI properties, but those are inaccessible).
        /// </summary>
        public short? BodyType
        {
            get { return bodyType; }
            set { bodyType = value; }
        }

        /// <summary>
        /// Initializes a new Note object.
        /// </summary>
        public WgsNote()
        {
        }

        /// <summary>
        /// Initializes a new WgsNote object with the inital text provided.
        /// </summary>        
        public WgsNote(string frameworkNote)
        {
            if (frameworkNote == null)
            {
                // Null is rejected. An empty string is accepted and stored as empty base64.
                throw new ArgumentNullException();
            }

            UTF8Encoding utf8Conversion = new UTF8Encoding();

            // These settings are what ToString relies on to decode Text back into the original
            // string.
            Encoding = "base64";
            CharacterSet = "utf-8";
            BodyType = 0;

            try
            {
                // Called only to see whether the text parses as RTF. The result is discarded, and
                // any exception means the note is treated as HTML.
                RtfToTxt.Convert(frameworkNote);
                Format = "text/rtf";
                Text = (Convert.ToBase64String(utf8Conversion.GetBytes(frameworkNote)));
            }
            catch
            {
                Format = "text/html";
                // Both branches store the same UTF-8 base64 bytes. Only Format differs.
                Text = (Convert.ToBase64String(utf8Conversion.GetBytes(frameworkNote)));
            }
        }

        /// <summary>
        /// Shim function to return a UTF8-encoded string (assuming we're using base64 encoding).  If we're not or something
        /// incredibly goofy happened with the string, an empty string is returned.  It's up to the calling function to decide if it's UTF8-Base64.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Any failure, such as invalid base64 or a null or unknown CharacterSet, is swallowed
            // and yields this empty string.
            string target = String.Empty;
            if (String.IsNullOrEmpty(Text))
            {
                return target;
            }
            try
            {
                byte[] targetBytes = Convert.FromBase64String(Text);
                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(CharacterSet);
                target = encoding.GetString(targetBytes);
            }
            catch
            {
            }
            return target;
        }
    }
}
