using PelvaRen;

namespace VelteTec
{
    /// <summary>
    /// The alert e-mail settings of the dashboard's e-mail dialog. The settings and the sending are
    /// PelvaRen's AlertEmailSettings (registry key "AlertEmailSettings"); the test sends here pass
    /// the dialog's unsaved values by putting them in place for the one send and restoring the
    /// stored ones after it.
    /// </summary>
    public class AlertEmailInfo : AlertEmailSettings
    {
        private static object sendLock = new object();

        public AlertEmailInfo() { }

        /// <summary>
        /// Sends through the built-in server.
        /// </summary>
        public bool SendEmail(string fromAddress, string toAddress, string subject, string body)
        {
            lock (sendLock)
            {
                string oldFrom = FromAddress, oldTo = ToAddress;
                bool oldUseWDSMTPServer = UseWDSMTPServer;
                try
                {
                    FromAddress = fromAddress;
                    ToAddress = toAddress;
                    UseWDSMTPServer = true;
                    return SendEmail(subject, body);
                }
                finally
                {
                    FromAddress = oldFrom;
                    ToAddress = oldTo;
                    UseWDSMTPServer = oldUseWDSMTPServer;
                }
            }
        }

        /// <summary>
        /// Sends through the given server.
        /// </summary>
        public bool SendEmail(string fromAddress, string toAddress, string subject, string body, ushort smtpServerPort,
                              string smtpServerName, bool requiresSSL, bool requiresAuth, string userName, string password)
        {
            lock (sendLock)
            {
                string oldFrom = FromAddress, oldTo = ToAddress, oldServer = SmtpServerName, oldUser = SmtpUserName, oldPassword = SmtpUserPassword;
                ushort oldPort = SmtpServerPort;
                bool oldUseWDSMTPServer = UseWDSMTPServer, oldSSL = SmtpServerRequiresSSL, oldAuth = SmtpServerRequiresAuth;
                try
                {
                    FromAddress = fromAddress;
                    ToAddress = toAddress;
                    UseWDSMTPServer = false;
                    SmtpServerPort = smtpServerPort;
                    SmtpServerName = smtpServerName;
                    SmtpServerRequiresSSL = requiresSSL;
                    SmtpServerRequiresAuth = requiresAuth;
                    SmtpUserName = userName;
                    SmtpUserPassword = password;
                    return SendEmail(subject, body);
                }
                finally
                {
                    FromAddress = oldFrom;
                    ToAddress = oldTo;
                    UseWDSMTPServer = oldUseWDSMTPServer;
                    SmtpServerPort = oldPort;
                    SmtpServerName = oldServer;
                    SmtpServerRequiresSSL = oldSSL;
                    SmtpServerRequiresAuth = oldAuth;
                    SmtpUserName = oldUser;
                    SmtpUserPassword = oldPassword;
                }
            }
        }
    }
}
