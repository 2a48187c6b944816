// Stands in for the product registration web service that VelteTec.ProductRegistration calls with
// GET <server>/app/registration/register.asmx/RegisterProduct?fn=&ln=&e=&sn=...: it records each
// serial number (sn) in a file, one a line, and answers with the one-word XML reply that
// ProductRegistration reads: success for a new serial, registered for one already recorded,
// nosuccess for a request without a serial.
// Start: mono RegistrationServer.exe PORT [FILE] (listens on http://127.0.0.1:PORT/; FILE defaults to
// registrations.txt in the current folder).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace RegistrationServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: RegistrationServer PORT [FILE]");
                return 1;
            }
            string file = Path.GetFullPath(args.Length > 1 ? args[1] : "registrations.txt");

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Registration server on http://127.0.0.1:{0}/ recording to {1}", port, file);

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string serial = ctx.Request.QueryString["sn"];
                string result = Register(file, serial);
                Console.WriteLine("{0} sn={1}: {2}", ctx.Request.Url.AbsolutePath, serial, result);

                byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">" + result + "</string>");
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        private static string Register(string file, string serial)
        {
            if (string.IsNullOrWhiteSpace(serial))
            {
                return "nosuccess";
            }
            serial = serial.Trim();
            if (File.Exists(file) && File.ReadAllLines(file).Contains(serial))
            {
                return "registered";
            }
            File.AppendAllText(file, serial + Environment.NewLine);
            return "success";
        }
    }
}
