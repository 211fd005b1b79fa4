/*
 * Holds one remembered transaction text with its group ID, group name and account. info writes
 * only txt, grp and acc. The group name is rebuilt from the group list whenever
 * AutoCompleteTransacs loads the file.
 */
#define MEM

using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using torroFen.locals;

namespace torroFen
{
    //transaction and transaction list classes can be used by other apps
    public class entry
    {
        public string txt { get; set; } 
        public string grpname { get; set; } 
        public int grp { get; set; } 
        public int acc { get; set; }

        internal entry(string txt, string grpname, int grp, int acc)
        {
            this.txt = txt;
            this.grpname = grpname;
            this.grp = grp;
            this.acc = acc;
        }

        public XElement info
        {
            get
            {
                return new XElement("itm", new XAttribute("txt", txt), new XAttribute("grp", grp), 
                    new XAttribute("acc", acc));
            }
        }
    }

}
