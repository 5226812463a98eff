/*
 * Holds four serializable page margin values, all set to zero at construction until a caller
 * assigns them.
 */
using System.Runtime.Serialization;

namespace pdfMachineMerge
{
    [DataContract]
    public class Margins
    {
        [DataMember] public float left;
        [DataMember] public float right;
        [DataMember] public float top;
        [DataMember] public float bottom;


        public Margins()
        {
            this.left = this.right = this.top = this.bottom = 0;
        }
    }
}
