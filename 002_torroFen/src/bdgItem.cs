/*
 * Mutable data record holding an integer ID, several text lines, three integer counts, a thumbnail
 * image and grouping text, with no behaviour of its own.
 */
using System;
using System.Windows.Media;

namespace torroFen {
    public class bdgItem {
        /// <summary>
        /// A plain public field, unlike every other member here, which are auto-properties.
        /// </summary>
        public int ID;
        public string line1 {get;set;}
        public string line1b {get;set;}
        public int spent { get; set; }
        public int notspent { get; set; }
        public int fre { get; set; }
        public string line2a {get;set;}
        public string line2b {get;set;}
        public String line2txt {get;set;}
        public ImageSource thumb { get; set; }
        public string groupName { get; set; }
        public string line2 { get; set; }
        public string colorFre { get; set; }
        public string word { get; set; }
        public string of {get;set;}
    }
}
