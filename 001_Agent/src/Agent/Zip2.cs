/*
 * Wraps IsolatedFastZip to zip isolated-storage files whose names match a regular expression
 * filter, and to extract an archive into the storage root.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Salient.SharpZipLib.Zip;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
namespace Agent
{
    public class Zip2
    {
        public Zip2()
        {
        }

        public void Zip(string filename, string filter)
        {
            IsolatedFastZip izip = new IsolatedFastZip();
            izip.CreateZip(filename, "", false, filter);
        }

        public void unZip(string name)
        {
            IsolatedFastZip izip = new IsolatedFastZip();
            // Empty strings select the storage root as target and apply no file filter.
            izip.ExtractZip(name, "", "");
        }
    }
}
