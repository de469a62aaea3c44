/*
 * Declares the tblBR media row, the Images row that holds image and thumbnail bytes, and small
 * shapes pairing an IDBR with an image or thumbnail as Base64 text or raw bytes. ImageIdInfo pairs
 * an id with a Database.MediaIdType.
 */
using System;

namespace FamiliesSync
{
    [SQLite.Table("tblBR")]
    public class ImageInfo
    {
        /// <summary>
        /// The engine assigns IDBR on insert, so it is zero until the row has been stored.
        /// </summary>
        [SQLite.AutoIncrement]
        [SQLite.PrimaryKey]
        public int IDBR { get; set; } // BLOB ID (auto)
        public int IDIR { get; set; } // Person/User/Marriage/Event ID
        public int IDType { get; set; } // Data Type (General/Person/User/Marriage/Event)
        public byte PicType { get; set; } //	Image/CD/Desktop Movie/PowerPoint/Document Type
        public int PicOrder { get; set; } //	Picture Order in the Gallery
        public string PicName { get; set; } //	Picture Path
        public string PicNameURL { get; set; } //	Picture URL (HTML mode)
        public int IDBPPic { get; set; } //	Picture BLOB ID
        public string PicCaption { get; set; } //	Picture Caption
        public string PicDate { get; set; } //	Picture Date
        public string PicDesc { get; set; }  //	Picture Description
        public string PicSoundName { get; set; } //	Sound Path
        public string PicSoundNameURL { get; set; } //	Sound URL (HTML mode)
        public int IDBPSound { get; set; } //	Sound BLOB ID
        public int PicPref { get; set; } // Image is the Preferred Image
        public int ImageId { get; set; }
        public string _FORM { get; set; }
        public string _SCBK { get; set; }
        public string _ASID { get; set; }
        public string _AREA { get; set; }
        public string _KEYS { get; set; }
        public string _EXCL { get; set; }
        public string _CAPT { get; set; }
        public ImageInfo()
        {
        }
    }

    /// <summary>
    /// These four classes carry no Table attribute; each pairs an IDBR with one payload, image or
    /// thumbnail, held either as Base64 text or as a byte array.
    /// </summary>
    public class ImageBase64
    {
        public int IDBR { get; set; }
        public string Image { get; set; }
        public ImageBase64() {}
    }

    public class ThumbnailBase64
    {
        public int IDBR { get; set; }
        public string Thumbnail { get; set; }
        public ThumbnailBase64() { }
    }


    public class ImageBlob
    {
        public int IDBR { get; set; }
        public byte[] Image { get; set; }
        public ImageBlob() { }
    }

    public class ThumbnailBlob
    {
        public int IDBR { get; set; }
        public byte[] Thumbnail { get; set; }
        public ThumbnailBlob() { }
    }

    /// <summary>
    /// The image bytes and the thumbnail bytes for one ImageId live together in a single row.
    /// </summary>
    [SQLite.Table("Images")]
    public class ImageRecord
    {
        /// <summary>
        /// ImageId is a primary key without AutoIncrement, so the caller must supply a unique value
        /// before inserting.
        /// </summary>
        [SQLite.PrimaryKey]
        public int ImageId { get; set; }
        public byte[] Image { get; set; }
        public byte[] Thumbnail { get; set; }
        public int SubsetOf { get; set; }

        public ImageRecord() { }
    }

    /// <summary>
    /// Uses public fields rather than properties and has no parameterless constructor, so an
    /// instance is built only through the two-argument constructor.
    /// </summary>
    public class ImageIdInfo
    {
        public int ID;
        public Database.MediaIdType IDType;

        public ImageIdInfo(int id, Database.MediaIdType type)
        {
            ID = id;
            IDType = type;
        }

    }
}
