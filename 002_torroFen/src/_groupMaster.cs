/*
 * Loads budget groups from an XML document into a list, then lets callers look one up by ID or
 * reorder the list. The constructor walks every descendant element under year/groups and builds
 * one group from each element's attributes. Lookup scans the list and returns the first match or
 * null, and sort reorders the shared list in place by each group's order value.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace torroFen
{
    public class _groupMaster
    {
        public class _group
        {
            public string name;
            public string description;
            public int ID;
            public double budget;
            public bool Fixed;
            public bool yearly;
            public bool outc;
            public int order;
            public int icon;
            /// <summary>
            /// Neither constructor sets these four totals, so they start at 0.
            /// </summary>
            public double spent;
            public double notspent;
            public double totalBudget;
            public double trend;
            public _group(string _name, string _descrip, int _id, double _budget, bool _fixed, bool _year, bool _outc, int _order, int _icon)
            {
                this.ID = _id;
                this.name = _name;
                this.description = _descrip;
                this.budget = _budget;
                this.Fixed = _fixed;
                this.yearly = _year;
                this.outc = _outc;
                this.order = _order;
                this.icon = _icon;
            }
            /// <summary>
            /// Every attribute is required: a missing one throws on .Value or on the cast, and
            /// malformed text throws a format error.
            /// </summary>
            public _group(XElement X)
            {
                this.ID = Convert.ToInt32(X.Attribute("ID").Value);
                this.name =X.Attribute("nam").Value;
                this.description = X.Attribute("dsc").Value;
                this.budget = (double)X.Attribute("bdg");
                this.Fixed = (bool)X.Attribute("fix");
                this.yearly = (bool)X.Attribute("yrl");
                this.outc = (bool)X.Attribute("out");
                this.order = (int)X.Attribute("ord");
                this.icon = (int)X.Attribute("icn");
            }
        }

        public List<_group> groups;
        public _groupMaster(ref XDocument xmldoc)
        {
            this.groups = new List<_group>();
            // Descendants also yields deeper nested elements, so any child inside a group element
            // would be parsed as a group too.
            foreach (XElement X in xmldoc.Element("year").Element("groups").Descendants())
            {
                groups.Add(new _group(X));
            }
        }
        /// <summary>
        /// With duplicate IDs, the group earliest in the list wins.
        /// </summary>
        public _group getGroupByID(int ID)
        {

            foreach (_group g in this.groups)
            {
                if (g.ID == ID)
                {
                    return g;
                }
            }
            return null;
        }
        public void sort()
        {
            // List.Sort is unstable, so groups with equal order values may end up in any relative
            // order.
            this.groups.Sort(
                (_group t1, _group t2) => { return t1.order.CompareTo(t2.order); }
                );
        }
    }
}
