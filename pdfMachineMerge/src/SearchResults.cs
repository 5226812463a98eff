/*
 * A serializable page of search results that records the total hit count, the offset and page
 * size, and the matching strings and numeric ids as parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace pdfMachineMerge
{
    [DataContract]
    public class SearchResults
    {
        [DataMember]
        public long totalHits;
        [DataMember]
        public long start;
        [DataMember]
        public long pageSize;

        [DataMember]
        public List<string> results = new List<string>();
        [DataMember]
        public List<Int64> ids = new List<Int64>();
    }
}
