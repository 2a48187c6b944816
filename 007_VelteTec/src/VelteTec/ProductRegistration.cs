/*
 * Registers a product by sending the user's name, email, opt-in flag and optional partner ID,
 * together with system values from SystemSettings, as query parameters. The request is sent to the
 * registration server URL. The reply text is lowercased and searched for marker words, and the
 * first marker found picks the RegisterResult.
 */
using System;
using System.Net;
using System.Management;
using System.IO;
using WDSoftwareServicesLib;

namespace VelteTec
{
    public class ProductRegistration
    {
        private RegisterResult RegisterProductResult { get; set; }
        public ProductRegistration()
        {
        }

        public RegisterResult Register(string firstname, string lastname, string email, string partnerid, bool optin)
        {
                      
            string registerUrl = GetRegServerUrl();
            // User-entered values are percent-escaped, and a null becomes an empty parameter, so a
            // null first name sends "fn=".
            registerUrl = registerUrl + "?fn=" + Uri.EscapeDataString(firstname ?? "");
            registerUrl = registerUrl + "&ln=" + Uri.EscapeDataString(lastname ?? "");
            registerUrl = registerUrl + "&e=" + Uri.EscapeDataString(email ?? "");
            registerUrl = registerUrl + "&sn=" + SystemSettings.GetSerialNumber();
            registerUrl = registerUrl + "&lang=" + SystemSettings.GetLang();
            registerUrl = registerUrl + "&cc=" + SystemSettings.GetCc2();
            registerUrl = registerUrl + "&optin=" + (optin ? "1" : "0");
            registerUrl = registerUrl + "&os=" + SystemSettings.GetOs();
            registerUrl = registerUrl + "&mac=" + SystemSettings.GetMacAddress();
            // The partner parameter is left out entirely when partnerid is null or empty.
            if (!string.IsNullOrEmpty(partnerid))
                registerUrl = registerUrl + "&partner=" + Uri.EscapeDataString(partnerid);


            // The full URL, including name and email, goes only to the Debug log; the Info log
            // gets just the base URL.
            Log.Debug("Sending http request: {0}", registerUrl);
            Log.Info("Sending http request to : {0}", GetRegServerUrl());
            // GetHttpResponse returns "" on any failure, so ToLower never sees null and a failed
            // request ends up as None. Lowercasing makes the matching case-insensitive: a reply of
            // "<string>Success</string>" becomes "<string>success</string>" and matches
            // ">success<".
            string htmlResult = GetHttpResponse(registerUrl).ToLower();
            Log.Info("Http response: {0}", htmlResult);

            
            if (htmlResult.Contains(">nosuccess<"))
            {
                RegisterProductResult = RegisterResult.NoSuccess;
                Log.Info("Http response: {0}", "NoSuccess");
            } 
            else if (htmlResult.Contains(">success<"))
            {
                RegisterProductResult = RegisterResult.Success;
                Log.Info("Http response: {0}", "Success");
            }
            else if (htmlResult.Contains(">registered<"))

            {
                RegisterProductResult = RegisterResult.Registered;
                Log.Info("Http response: {0}", "Registered");
            }
            else
            {
                // None covers both a failed request and a reply that has none of the three
                // markers.
                RegisterProductResult = RegisterResult.None;
                Log.Info("Http response: {0}", "None");
            }
           
            return RegisterProductResult;
        }

        /// <summary>
        /// An empty setting selects the built-in default host. Otherwise the fixed service path is
        /// appended to the configured host. If the setting were null, it would not equal
        /// string.Empty, and the concatenation would give just the path.
        /// </summary>
        private string GetRegServerUrl()
        {

            string hostUrl = SystemSettings.GetRegistrationServerUrl();

            if (hostUrl == string.Empty)
            {
                return "https://registration.example/app/registration/register.asmx/RegisterProduct";
            }
            else
            {
                return hostUrl + "/app/registration/register.asmx/RegisterProduct";
            }
        }



        /// <summary>
        /// Sends a GET and reads the whole body. GetResponse throws WebException for error status
        /// codes and network failures, and WebException is a SystemException, so these are logged
        /// and the method returns "".
        /// </summary>
        private string GetHttpResponse(string url)
        {
            string htmlResult = "";
            try
            {
                var fileRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                using (var fileResponse = (HttpWebResponse)fileRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(fileResponse.GetResponseStream()))
                    {
                        htmlResult = sr.ReadToEnd();
                    }
                }
            }
            catch (SystemException ex)
            {
                htmlResult = "";
                Log.Except(ex.Message);
            }

            return htmlResult;
        }
    }
}
