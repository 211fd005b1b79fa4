// Stands in for the publisher's SOAP service ws (http://budgetapp.example/ws/app.asmx, namespace
// http://tempuri.org/) and its ad images (http://budgetapp.example/ads/<name>): the licence server
// always refuses (cilsah, cilger false), aget names one blank placeholder ad (for a placeholder
// marketplace id) and offers PayPal (whose pages never say paid), getother lists no apps, survey
// votes are logged to survey.log in the data folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace torroFen.Server
{
    internal class WsService
    {
        public const string AdName = "blank.png";
        public const string AdApp = "00000000-0000-0000-0000-000000000002";
        public const string PayPalButton = "STANDIN";

        private static readonly XNamespace ns = "http://tempuri.org/";
        private static readonly byte[] blank = BlankPng(1, 1);
        private string dataDir;

        public WsService(string dataDir)
        {
            this.dataDir = dataDir;
        }

        public Task Soap(HttpContext c)
        {
            XElement op = SoapEnvelope.Read(c);
            switch (op.Name.LocalName)
            {
                case "cilsah":
                    return SoapEnvelope.Write(c, new XElement(ns + "cilsahResponse", new XElement(ns + "cilsahResult", false)));
                case "cilger":
                    return SoapEnvelope.Write(c, new XElement(ns + "cilgerResponse", new XElement(ns + "cilgerResult", false)));
                case "aget":
                    return SoapEnvelope.Write(c, new XElement(ns + "agetResponse",
                        new XElement(ns + "agetResult", AdName), new XElement(ns + "uri", AdApp), new XElement(ns + "PP", true),
                        new XElement(ns + "sale", ""), new XElement(ns + "ppID", PayPalButton)));
                case "adget":
                    return SoapEnvelope.Write(c, new XElement(ns + "adgetResponse",
                        new XElement(ns + "adgetResult", Convert.ToBase64String(blank)), new XElement(ns + "uri", AdApp), new XElement(ns + "PP", true),
                        new XElement(ns + "sale", ""), new XElement(ns + "ppID", PayPalButton)));
                case "getother":
                    return SoapEnvelope.Write(c, new XElement(ns + "getotherResponse", new XElement(ns + "getotherResult")));
                case "survey":
                    lock (this)
                        File.AppendAllText(Path.Combine(dataDir, "survey.log"),
                            DateTime.Now.ToString("s") + " app=" + SoapEnvelope.Value(op, "app") + " op=" + SoapEnvelope.Value(op, "op") + "\n");
                    return SoapEnvelope.Write(c, new XElement(ns + "surveyResponse"));
            }
            return SoapEnvelope.Fault(c, "Unknown operation " + op.Name.LocalName);
        }

        public Task Ad(HttpContext c, string name)
        {
            if (name != AdName)
            {
                c.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            c.Response.ContentType = "image/png";
            return c.Response.Body.WriteAsync(blank, 0, blank.Length);
        }

        // A white PNG of the given size: signature, IHDR, IDAT (zlib), IEND.
        private static byte[] BlankPng(int width, int height)
        {
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width * 3; x++)
                        z.WriteByte(255);
                }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;  // bits per channel
            header[9] = 2;  // RGB
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] b = new byte[12 + data.Length];
            BigEndian(b, 0, data.Length);
            for (int i = 0; i < 4; i++)
                b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            BigEndian(b, 8 + data.Length, (int)~crc);
            png.Write(b, 0, b.Length);
        }

        private static void BigEndian(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24);
            b[at + 1] = (byte)(value >> 16);
            b[at + 2] = (byte)(value >> 8);
            b[at + 3] = (byte)value;
        }
    }
}
