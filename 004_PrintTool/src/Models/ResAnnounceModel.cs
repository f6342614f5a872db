/*
 * Holds the announcement list the server returns, read from JSON through DataContract members: a
 * total count and a list of items. Each item has a title, a description and a publication time
 * kept as raw text. The string getters give an empty string in place of null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrintTool.Models
{
	[DataContract]
    public class ResAnnounceModel : ResBaseModel
    {
        [DataMember(Name = "total", Order = 0)]
        private int _total;
        public int Total { get { return _total; } set { _total = value; } }

        [DataMember(Name = "items", Order = 1)]
        private List<Item> _items = new List<Item>();
        public List<Item> Items { get { return _items; } set { _items = value; } }

        [DataContract]
        public class Item
        {
            [DataMember(Name = "title", Order = 0)]
            private string _title;
            public string Title { get { return (_title != null) ? _title : ""; } set { _title = value; } }

            [DataMember(Name = "description", Order = 1)]
            private string _description;
            public string Description { get { return (_description != null) ? _description : ""; } set { _description = value; } }

            [DataMember(Name = "publishedAt", Order = 2)]
            private string _publishedAt;
            public DateTime PublishedAt
            {
                // A missing value reads as DateTime.MinValue. Otherwise the text is parsed with
                // the current culture, so malformed text throws FormatException each time the
                // property is read.
                get { return (_publishedAt != null) ? DateTime.Parse(_publishedAt) : new DateTime(); }
                set { _publishedAt = value.ToString(); }
            }
        }
    }
}
