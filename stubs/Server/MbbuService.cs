// Stands in for the mbbu e-mail backup relay (http://torrofen.example/mbbu/mbbu.asmx, namespace
// http://torrofen.example/): sendMail and exportData keep the attachment under a new token in
// backups/ and write the mail (to, subject, body naming the token, attachment name) as a text
// file into outbox/; getrestore(token) returns the kept bytes; getPrice gives a fixed price.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace torroFen.Server
{
    internal class MbbuService
    {
        private static readonly XNamespace ns = "http://torrofen.example/";
        private string backups;
        private string outbox;

        public MbbuService(string dataDir)
        {
            backups = Path.Combine(dataDir, "backups");
            outbox = Path.Combine(dataDir, "outbox");
        }

        public Task Soap(HttpContext c)
        {
            XElement op = SoapEnvelope.Read(c);
            switch (op.Name.LocalName)
            {
                case "sendMail":
                case "exportData":
                    Send(op);
                    return SoapEnvelope.Write(c, new XElement(ns + (op.Name.LocalName + "Response"),
                        new XElement(ns + (op.Name.LocalName + "Result"), true)));
                case "getrestore":
                    string file = Path.Combine(backups, Path.GetFileName(SoapEnvelope.Value(op, "token") ?? "").ToUpperInvariant());
                    XElement answer = new XElement(ns + "getrestoreResponse");
                    if (File.Exists(file))
                        answer.Add(new XElement(ns + "getrestoreResult", Convert.ToBase64String(File.ReadAllBytes(file))));
                    return SoapEnvelope.Write(c, answer);
                case "getPrice":
                    return SoapEnvelope.Write(c, new XElement(ns + "getPriceResponse",
                        new XElement(ns + "getPriceResult", "2.99"), new XElement(ns + "PP", false)));
            }
            return SoapEnvelope.Fault(c, "Unknown operation " + op.Name.LocalName);
        }

        private void Send(XElement op)
        {
            byte[] data = Convert.FromBase64String(SoapEnvelope.Value(op, "data") ?? "");
            string token = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            string msg = SoapEnvelope.Value(op, "msg");
            Directory.CreateDirectory(backups);
            Directory.CreateDirectory(outbox);
            File.WriteAllBytes(Path.Combine(backups, token), data);
            File.WriteAllText(Path.Combine(outbox, token + ".txt"),
                "To: " + SoapEnvelope.Value(op, "to") + "\n" +
                "Subject: " + SoapEnvelope.Value(op, "subj") + "\n" +
                "Date: " + SoapEnvelope.Value(op, "date") + "\n" +
                "Attachment: " + SoapEnvelope.Value(op, "filename") + " (" + data.Length + " bytes)\n" +
                "\n" +
                (msg == null ? "" : msg + "\n\n") +
                "To restore this backup, enter the token " + token + " in torroFen's settings.\n" +
                "Token: " + token + "\n");
        }
    }
}
