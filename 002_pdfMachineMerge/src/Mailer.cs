using System;
namespace mailer
{
    public class Mailer
    {
        public static bool isHTML(string body) { throw new NotImplementedException(); }
        public static void saveAsMimeFile(EmailParms parms, string fileName) { throw new NotImplementedException(); }
        public static void sendEmail(EmailParms parms, bool draft) { throw new NotImplementedException(); }
        public static void checkUploadAttachments(EmailParms parms) { throw new NotImplementedException(); }
        public static void forceReconnect(EmailSendMethod m) { throw new NotImplementedException(); }
        public static void closeConnection(EmailSendMethod m) { throw new NotImplementedException(); }
        public static long getExeDate() { throw new NotImplementedException(); }
        public static bool isValidLicense(long exeDate) { throw new NotImplementedException(); }
        public static string doRegister(string key, long exeDate) { throw new NotImplementedException(); }
        public static void analLogLast() { throw new NotImplementedException(); }
    }
}
