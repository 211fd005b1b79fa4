/*
 * Writes a Dictionary<string, string> as key=value pairs, each followed by '&', with nothing
 * escaped: {a:1, b:2} gives "a=1&b=2&". Data of any other type writes nothing.
 */
using System.Collections.Generic;
using System.IO;

namespace HelperClasses
{
    public class DataContractQueryStringSerializer
    {
        public void WriteObject(Stream stream, object data)
        {
            StreamWriter sw = new StreamWriter(stream);
            if (data != null)
            {
                if (data is Dictionary<string, string>)
                {
                    foreach (KeyValuePair<string, string> kvPair in data as Dictionary<string, string>)
                    {
                        sw.Write("{0}={1}&", kvPair.Key, kvPair.Value);
                    }
                }

                sw.Flush();
            }
        }
    }
}
