/*
 * Keeps a list of remembered transaction texts, each paired with a group and an account, loaded
 * from an XML file in isolated storage and written back after every change. The constructor reads
 * the file, or creates one with an empty "mem" root, and joins each stored "itm" element with the
 * app's group list to fill in group names. Callers enumerate the entries for suggestions and call
 * setSetting to record a text. setSetting updates or appends an entry and then queues Save, which
 * rewrites the whole file from the list.
 */
#define MEM

using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Linq;
using torroFen.locals;

namespace torroFen
{
    public class AutoCompleteTransacs : IEnumerable<entry>
    {
        /// <summary>
        /// File name inside the application's isolated storage. Save replaces this file each time.
        /// </summary>
        const string xmlfile = "memory.dat";
        List<entry> data;
        /// <summary>
        /// Used only while the constructor builds the list. Save builds a fresh element from the
        /// list instead.
        /// </summary>
        XDocument doc;
        
        public AutoCompleteTransacs()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            IsolatedStorageFileStream isoStream = null;
            if (isoStore.FileExists(xmlfile))
            {
                using (isoStream = new IsolatedStorageFileStream(xmlfile, FileMode.Open, isoStore))
                    doc = XDocument.Load(isoStream);
            }
            else
            {
                // A missing file is created with just the empty root, so later loads always find a
                // "mem" element.
                doc = new XDocument(new XElement("mem"));
                isoStream = new IsolatedStorageFileStream(xmlfile, FileMode.OpenOrCreate,
                    IsolatedStorageFile.GetUserStoreForApplication());
                doc.Save(isoStream);
                isoStream.Close();
            }
            // A left join on the grp attribute. An item whose group ID matches no group still
            // appears, named "Transfer" with ID 0. For example, grp="5" with no group 5 becomes
            // ("…", "Transfer", 0, acc).
            var q =
                from c in doc.Element("mem").Descendants("itm")
                join t in Global.mybud.groupMaster.groups on (int)c.Attribute("grp") equals t.ID into temps
                from t in temps.DefaultIfEmpty()
                select new entry((string)c.Attribute("txt"), t == null ? "Transfer" : t.name, t == null ? 0 : t.ID,
                    (int)c.Attribute("acc"))
                    ;

            // Running the query once here means the join is not repeated on every enumeration.
            data = new List<entry>(q);
        }

        public IEnumerator<entry> GetEnumerator()
        {
            return data.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        //the main setting function called to save or replace a txt.   (name=txt)
        public void setSetting(string name, int grp, int acc)
        {
            // If the group lookup throws, the entry is stored with an empty group name.
            string grpname = "";
            try
            {
                grpname = Global.mybud.groupMaster.getGroupByID(grp).name;
            }
            catch { }
            // Matching is by exact, case-sensitive text. The first match is changed in place, so
            // texts stay unique.
            foreach (entry s in data)
            {
                if (s.txt == name)
                {
                    s.grp = grp;
                    s.grpname = grpname;
                    s.acc = acc;
                    Save();
                    return;
                }
            }
            // The lock keeps a save still writing the list from meeting the new entry.
            lock (data)
                data.Add(new entry(name, grpname, grp, acc));
            Save();
        }

        //save the file with xml
        private void Save()
        {
            // Writes on a pool thread, one save at a time and under the list's lock, and failures
            // are ignored. FileMode.Create replaces the whole file every time.
            System.Threading.ThreadPool.QueueUserWorkItem((a) =>
            {
                lock (data)
                try
                {
                    XElement xel = new XElement("mem", data.Select(p => p.info));
                    using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(xmlfile, FileMode.Create,
                        IsolatedStorageFile.GetUserStoreForApplication()))
                        xel.Save(isoStream);
                }
                catch
                {
                }
            });
        }

    }

}
