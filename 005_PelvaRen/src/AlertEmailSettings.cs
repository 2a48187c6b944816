/*
 * Keeps alert email settings in a store reached through WDSoftwareServicesLib.Registry, under the
 * value names of one key, and sends alerts with them. The class has no instance fields, so each
 * property get or set goes straight to that store and any two instances see the same values.
 * SendEmail reads the settings once at its start. It then picks either the built-in server
 * defaults or the stored server values, checks the addresses and sends one message over SMTP. Any
 * failure gives false rather than an exception.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Net;


namespace PelvaRen
{
    public class AlertEmailSettings
    {
        /// <summary>
        /// Key name shared by every getter and setter below; the third argument of each Get call is
        /// the value passed as its fallback.
        /// </summary>
        static string ALERT_EMAIL_SETTINGS_KEY = "AlertEmailSettings";
        static bool defaultEnableEmailNotification = false;
        static bool defaultUseWDSMTPServer = true;
        static string defaultFromAddress = "alerts@mailer.example";
        static string defaultToAddress = "";
        // SMTP Server and Account Information
        static string defaultSmtpServerName = "smtp.mailer.example";   // SMTP server hostname/IP
        /// <summary>
        /// The default* server fields feed SendEmail only while UseWDSMTPServer is true, and
        /// nothing here overwrites them.
        /// </summary>
        static ushort defaultSmtpServerPort = 58705;
        static string defaultSmtpUserName = "SMTP_USER_PLACEHOLDER";        // Account name for login to SMTP Server
        static string defaultSmtpUserPassword = "SMTP_PASSWORD_PLACEHOLDER";    // Account password for login to SMTP Server
        static bool defaultSmtpServerRequiresSSL = true;   // SMTP Server requires SSL secure connections
        static bool defaultSmtpServerRequiresAuth = true;   // SMTP Server requires Auth for validation

        public bool EnableEmailNotification
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetBool(ALERT_EMAIL_SETTINGS_KEY, "EnableEmailNotification", defaultEnableEmailNotification);
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetBool(ALERT_EMAIL_SETTINGS_KEY, "EnableEmailNotification", value);
            }
        }
        /// <summary>
        /// When true, SendEmail ignores the six stored server settings, SmtpServerName through
        /// SmtpServerRequiresAuth, and uses the built-in default* fields instead.
        /// </summary>
        public bool UseWDSMTPServer
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetBool(ALERT_EMAIL_SETTINGS_KEY, "UseWDSMTPServer", defaultUseWDSMTPServer);
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetBool(ALERT_EMAIL_SETTINGS_KEY, "UseWDSMTPServer", value);
            }
        }
        public string FromAddress
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetString(ALERT_EMAIL_SETTINGS_KEY, "FromAddress", defaultFromAddress);
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetString(ALERT_EMAIL_SETTINGS_KEY, "FromAddress", value);
            }
        }
        public string ToAddress
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetString(ALERT_EMAIL_SETTINGS_KEY, "ToAddress", defaultToAddress);
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetString(ALERT_EMAIL_SETTINGS_KEY, "ToAddress", value);
            }
        }
        /// <summary>
        /// Its fallback is an empty string, not defaultSmtpServerName; with UseWDSMTPServer false,
        /// SmtpClient rejects an empty Host and SendEmail returns false.
        /// </summary>
        public string SmtpServerName
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetString(ALERT_EMAIL_SETTINGS_KEY, "SmtpServerName", "");
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetString(ALERT_EMAIL_SETTINGS_KEY, "SmtpServerName", value);
            }
        }
        public ushort SmtpServerPort
        {
            get
            {
                // The int is narrowed in an unchecked context, so a stored 70000 comes back as
                // 4464; the fallback 0 makes SmtpClient.Port throw, which SendEmail turns into
                // false.
                return (ushort)WDSoftwareServicesLib.Registry.GetInt(ALERT_EMAIL_SETTINGS_KEY, "SmtpServerPort", 0);
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetInt(ALERT_EMAIL_SETTINGS_KEY, "SmtpServerPort", (int)value);
            }
        }
        public string SmtpUserName
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetString(ALERT_EMAIL_SETTINGS_KEY, "SmtpUserName", "");
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetString(ALERT_EMAIL_SETTINGS_KEY, "SmtpUserName", value);
            }
        }
        public string SmtpUserPassword
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetString(ALERT_EMAIL_SETTINGS_KEY, "SmtpUserPassword", "");
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetString(ALERT_EMAIL_SETTINGS_KEY, "SmtpUserPassword", value);
            }
        }
        public bool SmtpServerRequiresSSL
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetBool(ALERT_EMAIL_SETTINGS_KEY, "SmtpServerRequiresSSL", true);
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetBool(ALERT_EMAIL_SETTINGS_KEY, "SmtpServerRequiresSSL", value);
            }
        }
        public bool SmtpServerRequiresAuth
        {
            get
            {
                return WDSoftwareServicesLib.Registry.GetBool(ALERT_EMAIL_SETTINGS_KEY, "SmtpServerRequiresAuth", true);
            }
            set
            {
                WDSoftwareServicesLib.Registry.SetBool(ALERT_EMAIL_SETTINGS_KEY, "SmtpServerRequiresAuth", value);
            }
        }

        /// <summary>
        /// Instances hold no state, so creating one costs nothing and reads nothing.
        /// </summary>
        public AlertEmailSettings() { }
        ~AlertEmailSettings() { }

        /// <summary>
        /// Returns true only after SmtpClient.Send finishes without throwing; any exception is
        /// logged by its message alone and gives false.
        /// </summary>
        public bool SendEmail(string subject, string body)
        {
            bool bSuccess = false;
            try
            {
                // Reading each setting once keeps one send consistent even if the store changes
                // partway through.
                bool useWDSMTPServer = UseWDSMTPServer;
                string fromAddress = FromAddress;
                string toAddress = ToAddress;
                // Each of these six values follows the same switch, so server, port, login, SSL
                // and auth all come from one source. From and To addresses always come from the
                // stored settings.
                string smtpServerName = (useWDSMTPServer == true) ? defaultSmtpServerName : SmtpServerName;
                ushort smtpServerPort = (useWDSMTPServer == true) ? defaultSmtpServerPort : SmtpServerPort;
                string smtpUserName = (useWDSMTPServer == true) ? defaultSmtpUserName : SmtpUserName;
                string smtpUserPassword = (useWDSMTPServer == true) ? defaultSmtpUserPassword : SmtpUserPassword;
                bool smtpSSlSetting = (useWDSMTPServer == true) ? defaultSmtpServerRequiresSSL : SmtpServerRequiresSSL;
                bool smtpAuthSetting = (useWDSMTPServer == true) ? defaultSmtpServerRequiresAuth : SmtpServerRequiresAuth;

                // A null or empty address returns false before any message or client is built; a
                // malformed but non-empty address makes the MailMessage constructor throw into the
                // catch.
                if (string.IsNullOrEmpty(fromAddress))
                {
                    WDSoftwareServicesLib.Log.Warning("Cannot send alert email because FromAddress is empty");
                    return false;
                }
                if (string.IsNullOrEmpty(toAddress))
                {
                    WDSoftwareServicesLib.Log.Warning("Cannot send alert email because ToAddress is empty");
                    return false;
                }
                using (System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage(fromAddress, toAddress))
                {
                    System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                    client.Port = smtpServerPort;
                    client.Host = smtpServerName;
                    client.EnableSsl = smtpSSlSetting;
                    client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    if (smtpAuthSetting == true)
                    {
                        // UseDefaultCredentials must be set before Credentials, because setting it
                        // to false clears Credentials.
                        client.UseDefaultCredentials = false;
                        client.Credentials = new System.Net.NetworkCredential(smtpUserName, smtpUserPassword);
                    }
                    else
                    {
                        // Without auth, the client presents the process's default network
                        // credentials instead of the stored name and password.
                        client.UseDefaultCredentials = true;
                    }

                    mail.Subject = subject;
                    mail.Body = body;
                    // Sends synchronously, so the caller blocks until the server answers or the
                    // send throws.
                    client.Send(mail);
                    bSuccess = true;
                }
            }
            catch (Exception e)
            {
                bSuccess = false;
                // Only the message text is logged, so the exception type and stack trace are lost.
                WDSoftwareServicesLib.Log.Except(e.Message);
            }

            return bSuccess;
        }
    }
}
