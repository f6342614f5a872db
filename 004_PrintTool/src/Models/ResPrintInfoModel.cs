/*
 * Response describing one stored print job: ids, status, size and page counts, authors, PIN, print
 * code and timestamps. Timestamps are kept as the raw JSON strings and converted on each access.
 */
using System;
using System.Runtime.Serialization;

namespace PrintTool.Models
{
	[DataContract]
    public class ResPrintInfoModel : ResBaseModel
    {
        [DataMember(Name = "id", Order = 0)]
        private string _id;
        public string Id { get { return (_id != null) ? _id : ""; } set { _id = value; } }

        [DataMember(Name = "status", Order = 1)]
        private int _status;
        public int Status { get { return _status; } set { _status = value; } }

        [DataMember(Name = "title", Order = 2)]
        private string _title;
        public string Title { get { return (_title != null) ? _title : ""; } set { _title = value; } }

        [DataMember(Name = "createdAt", Order = 3)]
        private string _createdAt;
        /// <summary>
        /// Each read parses with DateTime.Parse under the current culture, so a malformed string
        /// throws FormatException here rather than during deserialization; a missing value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime CreatedAt
        {
            get { return (_createdAt != null) ? DateTime.Parse(_createdAt) : new DateTime(); }
            // The setter stores the value formatted by the current culture, and that text is what
            // gets serialized.
            set { _createdAt = value.ToString(); }
        }

        [DataMember(Name = "updatedAt", Order = 4)]
        private string _updatedAt;
        public DateTime UpdatedAt
        {
            // Same parsing and default rules as CreatedAt.
            get { return (_updatedAt != null) ? DateTime.Parse(_updatedAt) : new DateTime(); }
            set { _updatedAt = value.ToString(); }
        }

        [DataMember(Name = "expiresAt", Order = 5)]
        private string _expiresAt;
        public DateTime ExpiresAt
        {
            get { return (_expiresAt != null) ? DateTime.Parse(_expiresAt) : new DateTime(); }
            set { _expiresAt = value.ToString(); }
        }

        [DataMember(Name = "size", Order = 6)]
        private int _size;
        /// <summary>
        /// Size and Pages are plain integers and read as 0 when the JSON leaves them out.
        /// </summary>
        public int Size { get { return _size; } set { _size = value; } }

        [DataMember(Name = "pages", Order = 7)]
        private int _pages;
        public int Pages { get { return _pages; } set { _pages = value; } }

        [DataMember(Name = "createdBy", Order = 8)]
        private string _createdBy;
        public string CreatedBy { get { return (_createdBy != null) ? _createdBy : ""; } set { _createdBy = value; } }

        [DataMember(Name = "updatedBy", Order = 9)]
        private string _updatedBy;
        public string UpdatedBy { get { return (_updatedBy != null) ? _updatedBy : ""; } set { _updatedBy = value; } }

        [DataMember(Name = "pin", Order = 10)]
        private string _pin;
        public string Pin { get { return (_pin != null) ? _pin : ""; } set { _pin = value; } }

        [DataMember(Name = "prCode", Order = 11)]
        private string _prCode;
        public string PrCode { get { return (_prCode != null) ? _prCode : ""; } set { _prCode = value; } }

        [DataMember(Name = "canGetPrintFile", Order = 12)]
        private bool _canGetPrintFile;
        public bool CanGetPrintFile { get { return _canGetPrintFile; } set { _canGetPrintFile = value; } }
    }
}
