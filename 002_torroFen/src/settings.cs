/*
 * Keeps the application's name/value settings as an in-memory list, persisted to appsettings.xml
 * as "setting" elements with name and value attributes under a "settings" root. The constructor
 * loads the file. getSetting returns the value of the first matching name. setSetting updates or
 * appends a setting and saves, except that a new name is not saved while manualSave is true. Save
 * rewrites the whole file and clears manualSave.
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

namespace torroFen
{
    public class setting
    {
        public string name;
        public string value;
        internal setting(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
        /// <summary>
        /// If either attribute is missing, Attribute returns null and reading Value throws.
        /// </summary>
        public setting(XElement xElement)
        {
            name = xElement.Attribute("name").Value;
            value = xElement.Attribute("value").Value;
        }
        public XElement info
        {
            get
            {
                return new XElement("setting", new XAttribute("name", name), new XAttribute("value", value));
            }
        }
    }
    
    //the settings class holds application settings for better organization
    public class settings : List<setting>
    {
        const string xmlfile = "appsettings.xml";
        /// <summary>
        /// While true, newly added settings stay in memory until Save is called. A successful Save
        /// resets it.
        /// </summary>
        public bool manualSave=false;
        
        public settings()
        {
            // load
            Load();
        }


        /// <summary>
        /// Clear runs before AddRange, so any unsaved in-memory changes are discarded on reload.
        /// </summary>
        public void Load()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            XDocument doc = null;
            IsolatedStorageFileStream isoStream = null;
            if (isoStore.FileExists(xmlfile))
            {
                isoStream = new IsolatedStorageFileStream(xmlfile, FileMode.Open, isoStore);
                doc = XDocument.Load(isoStream);
                isoStream.Close();
            }
            else
            {
                doc = new XDocument(new XElement("settings"));
                isoStream = new IsolatedStorageFileStream(xmlfile, FileMode.OpenOrCreate,
                    IsolatedStorageFile.GetUserStoreForApplication());
                doc.Save(isoStream);
                isoStream.Close();
            }
            // Descendants also picks up "setting" elements nested below the root.
            var q = from s in doc.Descendants("setting")
                    select new setting(s);
            Clear();
            AddRange(q);
        }

        public void Save()
        {
            // Errors are swallowed. manualSave then stays as it was, so pending additions remain
            // unsaved.
            try
            {
                XElement xel = new XElement("settings",
                    from p in this
                    select p.info);
                // FileMode.Create truncates the file, so the saved list replaces everything
                // previously stored.
                IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(xmlfile, FileMode.Create,
                    IsolatedStorageFile.GetUserStoreForApplication());
                xel.Save(isoStream);
                isoStream.Close();
                manualSave = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null for an unknown name. The overload below returns a caller-chosen default
        /// instead.
        /// </summary>
        public string getSetting(string name)
        {
            lock (this)
            foreach(setting s in this)
            if(s.name==name)
            {
                return s.value;
            }
            return null;
        }
        /// <summary>
        /// For example, getSetting("poll", "") returns "" until "poll" has been set.
        /// </summary>
        public string getSetting(string name, string defval)
        {
            lock (this)
            foreach (setting s in this)
                if (s.name == name)
                {
                    return s.value;
                }
            return defval;
        }

        //the main setting function called to save or replace a value.
        public void setSetting(string name, string value)
        {
            // An existing name is updated and saved straight away, even when manualSave is true.
            // Names stay unique. The lock keeps the save thread's writes from meeting the UI thread's.
            lock (this)
            {
            foreach(setting s in this)
            if(s.name==name)
            {
                s.value = value;
                Save();
                return;
            }
            // Reached only when no setting has this name, which keeps names unique.
            Add(new setting(name, value));
            if (manualSave==false) Save();
            }
        }
    }
}
