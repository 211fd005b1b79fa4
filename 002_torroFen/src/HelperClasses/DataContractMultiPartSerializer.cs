/*
 * Builds a multipart form-data body from a Dictionary<string, object>. WriteObject walks the
 * entries and hands each one to WriteEntry, which writes it as a part opened by "--" and the
 * boundary. Stream values are copied in as raw bytes, and other values are written as text. After
 * all parts, the closing boundary with its trailing "--" ends the body.
 */
using System.Collections.Generic;
using System.IO;

namespace HelperClasses
{
  public class DataContractMultiPartSerializer
  {
    private string boundary;
    public DataContractMultiPartSerializer(string boundary)
    {
      this.boundary = boundary;
    }

    /// <summary>
    /// Null values produce no part at all. For a Stream value, the key holds the field name and the
    /// file name joined by '|'; for example, "photo|a.jpg" gives name "photo" and filename "a.jpg".
    /// </summary>
    void WriteEntry(StreamWriter writer, string key, object value)
    {
      if (value != null)
      {
        writer.Write("--");
        writer.WriteLine(boundary);
        if (value is Stream)
        {
          string fileName = key.Split(new char[] { '|' })[1];
          key = key.Split(new char[] { '|' })[0];
          Stream valuestream = value as Stream;
          writer.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", key, fileName);
          writer.WriteLine("Content-Type: application/octet-stream");
          writer.WriteLine("Content-Length: " + valuestream.Length);
          writer.WriteLine();
          // Flushing here pushes the buffered headers into the stream before the raw bytes are
          // written to BaseStream, so the headers come first.
          writer.Flush();

          Stream originalStream = writer.BaseStream;
          byte[] buffer = new byte[4096];
          int bytesRead = valuestream.Read(buffer, 0, buffer.Length);
          while (bytesRead > 0)
          {
            originalStream.Write(buffer, 0, bytesRead);
            bytesRead = valuestream.Read(buffer, 0, buffer.Length);
          }
          originalStream.Flush();
          writer.WriteLine();
        }
        else
        {
          writer.WriteLine("Content-Disposition: form-data; name=\"{0}\"", key);
          writer.WriteLine();
          writer.WriteLine(value.ToString());
        }
      }
    }

    public void WriteObject(Stream stream, object data)
    {
      StreamWriter writer = new StreamWriter(stream);
      // Null or any other type of data yields a body holding only the closing boundary.
      if (data != null && data is Dictionary<string, object>)
      {
        foreach (KeyValuePair<string, object> entry in data as Dictionary<string, object>)
        { WriteEntry(writer, entry.Key, entry.Value); }
      }
      writer.Write("--"); writer.Write(boundary); writer.WriteLine("--");
      writer.Flush();
    }
  }
}
