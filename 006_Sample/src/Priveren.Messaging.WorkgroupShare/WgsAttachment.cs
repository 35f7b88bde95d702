using System;
using System.Text;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Unlike most Wgs types, every numeric field here is non-nullable, so a value never set reads
    /// as 0 rather than null.
    /// </summary>
    public class WgsAttachment : WgsObject
    {
        /// <summary>
        /// Base64 text is longer than its content: 300 bytes become 400 characters, so Size and
        /// Data.Length are not the same number.
        /// </summary>
        private string data;
        private int size;
        private string path;
        private short type;
        private string encoding;
        private string ownerTable;
        /// <summary>
        /// OwnerTable and OwnerId together point at the owning record. A default ownerId of 0
        /// cannot be told apart from a real 0.
        /// </summary>
        private int ownerId;
        private int position;
        /// <summary>
        /// A short, so the largest AttachId it can hold is 32767.
        /// </summary>
        private short attachId;
        private int flags;
        private string mimeType;
        private string contentId;

        public WgsAttachment()
        {
        }

        /// <summary>
        /// Data represented as a Base64 string.
        /// </summary>
        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        /// <summary>
        /// Data content size (in bytes).
        /// </summary>
        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        /// <summary>
        /// File name of the given attachment.
        /// </summary>
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        /// <summary>
        /// Attachment type.
        /// </summary>
        public short Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Data encoding (Base64).
        /// </summary>
        public string Encoding
        {
            get
            {
                return encoding;
            }
            set
            {
                encoding = value;
            }
        }

        /// <summary>
        /// What type of object does this belong to? "Messages", "Appointments", etc.
        /// </summary>
        public string OwnerTable
        {
            get
            {
                return ownerTable;
            }
            set
            {
                ownerTable = value;
            }
        }

        /// <summary>
        /// Which Msg, Appointment, etc does this belong to? This and Owner constitute a pseudo-foreign key.  Set on retrieval.
        /// </summary>
        public int OwnerId
        {
            get
            {
                return ownerId;
            }
            set
            {
                ownerId = value;
            }
        }

        /// <summary>
        /// Attachment Position in relation to notes.
        /// </summary>
        public int Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Seems to be a generating counter PK for disambiguation.
        /// </summary>
        public short AttachId
        {
            get
            {
                return attachId;
            }
            set
            {
                attachId = value;
            }
        }

        /// <summary>
        /// Unknown.
        /// </summary>
        public int Flags
        {
            get
            {
                return flags;
            }
            set
            {
                flags = value;
            }
        }

        /// <summary>
        /// Mime type.  Look for regular mime types.
        /// </summary>
        public string MimeType
        {
            get
            {
                return mimeType;
            }
            set
            {
                mimeType = value;
            }
        }

        /// <summary>
        /// Content ID for the image, if this is an embedded image.
        /// </summary>
        public string ContentId
        {
            get
            {
                return contentId;
            }
            set
            {
                contentId = value;
            }
        }
    }
}
