/*
 * A serializable record of one email in a merge run, holding the row values, the mail parameters
 * and any error text, time-stamped at creation in milliseconds since the JavaScript epoch.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using log4net;


using DotLiquid;
using DotLiquid.Exceptions;
using mailer;
using log4net.Core;
using System.Runtime.Serialization;

namespace pdfMachineMerge
{
    [DataContractAttribute]
    public class EmailSent
    {
        [DataMemberAttribute]
        public long id;

        [DataMemberAttribute]
        public long mergeRunId;

        [DataMemberAttribute]
        public List<object> row;

        [DataMemberAttribute]
        public mailer.EmailParms emailParms;

        [DataMemberAttribute]
        public string errMsg;

        [DataMemberAttribute]
        public long ticks = TimeUtil.getMilliSecsSinceJavscriptEpoch();

        public EmailSent()
        {
        }
    }
}
