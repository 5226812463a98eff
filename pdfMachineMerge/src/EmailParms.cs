/*
 * Holds one email's addresses, text and attachments together with the account settings it is sent
 * with, as a data contract so a profile or a send account can be stored. The toAddress and
 * attachedFiles properties are views over the lists: reading toAddress joins the list with commas,
 * and writing it replaces the list with a single entry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace mailer
{
    /// <summary>
    /// In Mailer.sendEmail, OUTLOOK and MAPI hand the MIME message to Outlook, MICROSOFT_OAUTH
    /// refreshes a token and then uses SMTP, and SMTP and GMAIL both go straight to the SMTP
    /// connection.
    /// </summary>
    public enum EmailSendMethod
    {
        /// <summary>
        /// The explicit 0 makes SMTP the value of a field that was never set.
        /// </summary>
        EMAIL_SEND_METHOD_SMTP = 0,
        EMAIL_SEND_METHOD_MAPI,
        EMAIL_SEND_METHOD_OUTLOOK,
        EMAIL_SEND_METHOD_GMAIL,
        EMAIL_SEND_METHOD_MICROSOFT_OAUTH
    }

    /// <summary>
    /// One email's fields and the settings it is sent with; profiles and send accounts store one.
    /// </summary>
    [DataContract]
    public class EmailParms
    {
        [DataMember] public string subject = "";
        [DataMember] public string body = "";
        [DataMember] public List<string> toAddressList = new List<string>();
        [DataMember] public List<string> ccAddressList = new List<string>();
        [DataMember] public List<string> bccAddressList = new List<string>();
        [DataMember] public List<string> attachmentFilesList = new List<string>();
        /// <summary>
        /// Display names are matched to attachmentFilesList from its end (Mailer.nameIndex), so
        /// this list may be shorter than the file list.
        /// </summary>
        [DataMember] public List<string> attachmentFileNamesList = new List<string>();
        [DataMember] public string replyToAddress = "";
        [DataMember] public string saveFileName;

        [DataMember] public EmailSendMethod sendMethod = EmailSendMethod.EMAIL_SEND_METHOD_SMTP;
        /// <summary>
        /// "host" or "host:port"; without a port, Mailer.connect passes 0.
        /// </summary>
        [DataMember] public string smtpHostPort = "";
        [DataMember] public string smtpUser = "";
        [DataMember] public string smtpPassword = "";
        /// <summary>
        /// "ssl", "tls", a SecureSocketOptions name, or empty for Auto.
        /// </summary>
        [DataMember] public string smtpSecurity = "";
        [DataMember] public string smtpFromAddress = "";
        /// <summary>
        /// These three fields build the List-Unsubscribe header; it is left out when all of them
        /// are blank.
        /// </summary>
        [DataMember] public string smtpUnsubscribeAddress = "";
        [DataMember] public string smtpUnsubscribeSubject = "";
        [DataMember] public string smtpUnsubscribeLink = "";
        [DataMember] public int maxPerConnection;
        /// <summary>
        /// These become the From address for Outlook or MAPI only when smtpFromAddress is blank.
        /// </summary>
        [DataMember] public string outlookDisplayName = "";
        [DataMember] public string outlookSMTPAddress = "";
        [DataMember] public string accessToken = "";
        [DataMember] public string refreshToken = "";
        /// <summary>
        /// Milliseconds since 1970; Mailer refreshes the token when less than a minute remains.
        /// </summary>
        [DataMember] public long tokenExpires;
        [DataMember] public int embededImageDPI;
        [DataMember] public bool attachPDF = true;

        [DataMember] public string jobId;
        [DataMember] public string fileId;
        /// <summary>
        /// The Drive folder that oversized Gmail attachments are uploaded to.
        /// </summary>
        [DataMember] public string googleDriveFolderId;
        [DataMember] public string googleUploaderPath;

        /// <summary>
        /// The profile's "To" field: the one entry of toAddressList.
        /// </summary>
        public string toAddress { get { return string.Join(",", toAddressList); } set { toAddressList = new List<string> { value }; } }

        /// <summary>
        /// The profile's static attachments: the same list as attachmentFilesList.
        /// </summary>
        public List<string> attachedFiles { get { return attachmentFilesList; } set { attachmentFilesList = value; } }
    }
}
