// Stands in for the outside services torroFen talks to: the publisher's SOAP service ws
// (budgetapp.example), the mbbu e-mail backup relay (torrofen.example) and the Dropbox API v0
// (api.dropbox.com, api-content.dropbox.com). One Kestrel server on 127.0.0.1; the clients reach
// it through an HTTP proxy setting, so each request is routed by its Host header and path.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace torroFen.Server
{
    public class StandInServer : IDisposable
    {
        private WebApplication app;
        private WsService ws;
        private MbbuService mbbu;
        private DropboxService dropbox;

        public string DataDir { get; private set; }

        /// <param name="accounts">Dropbox accounts, each "email:password".</param>
        public StandInServer(string dataDir, params string[] accounts)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            ws = new WsService(DataDir);
            mbbu = new MbbuService(DataDir);
            dropbox = new DropboxService(DataDir, accounts);
        }

        /// <summary>Starts listening on 127.0.0.1:port (0 takes a free port) and returns the port.</summary>
        public int Start(int port = 0)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, port);
                k.AllowSynchronousIO = true;
                k.Limits.MaxRequestBodySize = null;
            });
            app = builder.Build();
            app.Run(Route);
            app.StartAsync().GetAwaiter().GetResult();
            return new Uri(app.Urls.First()).Port;
        }

        private Task Route(HttpContext c)
        {
            string host = c.Request.Host.Host.ToLowerInvariant();
            string path = c.Request.Path.Value ?? "";
            if (host == "budgetapp.example" && path == "/ws/app.asmx")
                return ws.Soap(c);
            if (host == "budgetapp.example" && path.StartsWith("/ads/"))
                return ws.Ad(c, path.Substring("/ads/".Length));
            if (host == "torrofen.example" && path == "/mbbu/mbbu.asmx")
                return mbbu.Soap(c);
            if (host == "api.dropbox.com" || host == "api-content.dropbox.com")
                return dropbox.Handle(c, path);
            c.Response.StatusCode = 404;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            if (app != null)
            {
                app.StopAsync().GetAwaiter().GetResult();
                app.DisposeAsync().AsTask().GetAwaiter().GetResult();
                app = null;
            }
        }
    }

    /// <summary>SOAP 1.1 document/literal wrapped, as ASMX services speak it.</summary>
    internal static class SoapEnvelope
    {
        private static readonly XNamespace env = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>The operation element in the request's SOAP body.</summary>
        public static XElement Read(HttpContext c)
        {
            return XDocument.Load(c.Request.Body).Root.Element(env + "Body").Elements().First();
        }

        /// <summary>A child's text by local name, or null when it is absent.</summary>
        public static string Value(XElement op, string name)
        {
            XElement e = op.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return e == null ? null : e.Value;
        }

        public static Task Write(HttpContext c, XElement answer)
        {
            XElement envelope = new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "s", env),
                new XElement(env + "Body", answer));
            c.Response.ContentType = "text/xml; charset=utf-8";
            return c.Response.WriteAsync(envelope.ToString(SaveOptions.DisableFormatting), new UTF8Encoding(false));
        }

        public static Task Fault(HttpContext c, string text)
        {
            c.Response.StatusCode = 500;
            return Write(c, new XElement(env + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", text)));
        }
    }
}
