// Stand-in for the LiveId device registration service (a sign-in service, not rebuilt): plain
// HTTP on 127.0.0.1 that registers each device name once. It answers
// <DeviceAddResponse Success="true"/>, or Success="false" with <Error Code="n"/>:
// 13 (DeviceAlreadyExists) for a name it already holds, 6 (BlankPassword) for an empty password,
// or the code a test sets in RefuseWith.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace AutoMate.Stubs
{
    public class LiveIdDeviceService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> devices = new HashSet<string>();

        public LiveIdDeviceService()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = new Uri("http://127.0.0.1:" + port + "/ppsecure/DeviceAddCredential.srf");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri Uri { get; }

        /// <summary>When set, every registration is refused with this error code.</summary>
        public int? RefuseWith { get; set; }

        public int Registrations { get; private set; }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                var authentication = XElement.Parse(body).Element("Authentication");
                var name = (string)authentication.Element("Membername");
                var code = RefuseWith ?? (string.IsNullOrEmpty((string)authentication.Element("Password")) ? 6
                    : devices.Contains(name) ? 13 : 0);
                var answer = new XElement("DeviceAddResponse", new XAttribute("Success", code == 0 ? "true" : "false"));
                if (code == 0)
                {
                    devices.Add(name);
                    Registrations++;
                }
                else
                {
                    answer.Add(new XElement("Error", new XAttribute("Code", code)));
                }
                using (var writer = new StreamWriter(context.Response.OutputStream))
                    writer.Write(answer.ToString());
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
