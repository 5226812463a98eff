using System.Runtime.Serialization;

namespace pdfMachineMerge
{
    /// <summary>
    /// One dynamic attachment of a profile: a template merged per email (or per row) into a PDF.
    /// </summary>
    [DataContract]
    public class PdfAttach
    {
        [DataMember] public string templateFile;
        [DataMember] public string pdfAttachmentName;
        [DataMember] public SecuritySettings ss = new SecuritySettings();
        [DataMember] public WatermarkSettings wm = new WatermarkSettings();
        [DataMember] public HtmlParms htmlParms = new HtmlParms();
        [DataMember] public string enableState = "enabled";
        /// <summary>
        /// Old profiles only; checkConfigFile turns it into enableState "disabled".
        /// </summary>
        [DataMember] public bool disabled;
    }

    /// <summary>
    /// Page settings for HTML and text templates printed to PDF.
    /// </summary>
    [DataContract]
    public class HtmlParms
    {
        [DataMember] public string pageSize = "A4";
        [DataMember] public string orientation = "Portrait";
        [DataMember] public Margins margins = new Margins();
        [DataMember] public Stationery stationeryFirst = new Stationery();
        [DataMember] public Stationery stationeryLast = new Stationery();
        [DataMember] public Stationery stationeryOdd = new Stationery();
        [DataMember] public Stationery stationeryEven = new Stationery();
        [DataMember] public Stationery stationeryAll = new Stationery();
    }

    /// <summary>
    /// An HTML page laid under the printed pages it is chosen for.
    /// </summary>
    [DataContract]
    public class Stationery
    {
        [DataMember] public string filename = "";
        [DataMember] public Margins margins = new Margins();
    }

    [DataContract]
    public class SMS
    {
        [DataMember] public bool enabled;
        [DataMember] public string phoneField;
        [DataMember] public string defaultCountryCode;
    }
}
