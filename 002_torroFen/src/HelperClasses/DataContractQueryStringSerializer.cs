/*
 * Writes a Dictionary<string, string> to the stream as key=value pairs, each followed by '&', with
 * keys and values unencoded. Null data or any other type writes nothing.
 */
using System.Collections.Generic;
using System.IO;

namespace HelperClasses
{
  public class DataContractQueryStringSerializer
  {
    public void WriteObject(Stream stream, object data)
    {
      StreamWriter writer = new StreamWriter(stream);
      if (data != null)
      {
        if (data is Dictionary<string, string>)
        { 
          foreach (KeyValuePair<string, string> entry in data as Dictionary<string, string>)
          { writer.Write("{0}={1}&", entry.Key, entry.Value); }
        }
        writer.Flush();
      }
    }
  }
}
