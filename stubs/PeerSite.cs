// Stand-in for the other site's /API/SitePortApi.aspx, whose code is not part of this library:
// an HttpListener on a loopback port that keeps each request's URL and body and answers every
// request with the text it was started with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EvreTix.SiteServer.Stubs
{
    public class PeerSite : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string reply;

        /// <summary>
        /// The URL (path and query) and body of each request, in the order they came.
        /// </summary>
        public List<KeyValuePair<string, string>> Requests { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// host:port of the stand-in, as ZL_SitePas.SiteIP holds it.
        /// </summary>
        public string SiteIP { get; }

        public PeerSite(string reply)
        {
            this.reply = reply;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            SiteIP = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://" + SiteIP + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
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
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (Requests)
                {
                    Requests.Add(new KeyValuePair<string, string>(context.Request.Url.PathAndQuery, body));
                }
                byte[] answer = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
