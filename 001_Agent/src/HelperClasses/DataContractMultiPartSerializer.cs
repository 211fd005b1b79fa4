/*
 * Writes a multipart/form-data body into a stream, one part per dictionary entry, each part opened
 * by a delimiter built from the boundary given to the constructor. WriteObject walks a
 * Dictionary<string, object> and hands each pair to WriteEntry. A Stream value becomes a file part
 * whose bytes are copied raw, and any other value becomes a text field taken from ToString. The
 * closing delimiter is always written, so null or non-dictionary data yields a body holding only
 * that line.
 */
using System;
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
        /// A null value writes nothing, not even a delimiter. For a Stream value the key must have
        /// the form "name|filename"; a key without '|' makes Split return one element, and index 1
        /// then throws.
        /// </summary>
        private void WriteEntry(StreamWriter writer, string key, object value)
        {

            if (value != null)
            {
                writer.Write("--");
                writer.WriteLine(boundary);
                if (value is Stream)
                {
                    string fileName = key.Split('|')[1];
                    key = key.Split('|')[0];
                    Stream stream = value as Stream;

                    writer.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", key, fileName);
                    writer.WriteLine("Content-Type: application/octet-stream");
                    // Length needs a seekable stream, and the copy below starts at the stream's
                    // current position, not at its beginning.
                    writer.WriteLine("Content-Length: " + stream.Length);
                    writer.WriteLine();
                    // The flush moves the header text into the base stream, so it comes before the
                    // raw bytes that are written to that stream directly.
                    writer.Flush();
                    Stream baseStream = writer.BaseStream;

                    // Copies in 4096-byte chunks until Read returns 0.
                    byte[] bytes = new Byte[4096];
                    int n = stream.Read(bytes, 0, bytes.Length);
                    while (n > 0)
                    {
                        baseStream.Write(bytes, 0, n);
                        n = stream.Read(bytes, 0, bytes.Length);
                    }
                    baseStream.Flush();

                    // This line break ends the file part before the next delimiter.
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
            // The writer is flushed but never disposed, so the caller's stream stays open after
            // the body is written.
            StreamWriter sw = new StreamWriter(stream);
            if (data != null)
            {
                if (data is Dictionary<string, object>)
                {
                    foreach (KeyValuePair<string, object> kvPair in data as Dictionary<string, object>)
                    {
                        WriteEntry(sw, kvPair.Key, kvPair.Value);
                    }
                }
            }

            // With boundary "B" and {"a": 1}, the output is "--B", the disposition line, a blank
            // line, "1", and then "--B--".
            sw.Write("--");
            sw.Write(boundary);
            sw.WriteLine("--");
            sw.Flush();
        }
    }
}
