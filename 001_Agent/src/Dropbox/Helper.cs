/*
 * Reads JSON text into an object of a given type with DataContractJsonSerializer, and starts
 * asynchronous HTTP GET and POST requests. Each request is passed as the async state to the
 * caller's callback.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;



namespace Dropbox
{
    public class Helper
    {
        public static T Deserialize<T>(string jsonString)
        {
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));

            // The string is encoded as UTF-16 bytes, an encoding the JSON reader detects on its
            // own.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(jsonString)))
                return (T)deserializer.ReadObject(ms);
        }

        public static void HttpWebRequestGet(AsyncCallback result, string url)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";

            // The callback can cast AsyncState back to this request and call EndGetResponse on it.
            request.BeginGetResponse(result, request);
        }

        public static void HttpWebRequestPost(AsyncCallback result, string url)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";

            // POST only opens the request stream, so the callback must write the body and then ask
            // for the response itself.
            request.BeginGetRequestStream(result, request);
        }
    }
}
