/*
 * Loads one year of budget data from XML files in isolated storage and turns it into in-memory
 * month, transaction and group objects, then answers budget questions over them. Global.setMain
 * builds a torrofen for the given year, stores it in Global.mybud and fills each group's running
 * totals from the current month. The torrofen constructor reads recurring transactions from
 * master.xml and the groups from the year file. It then splits every month element into outgoing,
 * incoming and transfer _month lists. _month.getGroupBudget and getBudget read the groups through
 * Global.mybud, so they need that field to be assigned first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Linq;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;

namespace Agent
{
    public static class Global
    {
        /// <summary>
        /// Shared instance that _month.getBudget and getGroupBudget look up groups through; it is
        /// null until setMain runs.
        /// </summary>
        public static torrofen mybud;
        /// <summary>
        /// Builds the data for the given year around today's month, so the neighbouring-year month
        /// chosen in the constructor depends on the current date. The group totals are filled in
        /// only after mybud is assigned, because getGroupBudget reads Global.mybud.
        /// </summary>
        public static void setMain(int year)
        {
            int month = DateTime.Today.Month;
            mybud=new torrofen(month,year,true);
            mybud.calcMontlyBudgets();
        }
        /// <summary>
        /// Look-ahead window in days for upcoming payments; getPendings caps it at 15.
        /// </summary>
        public static int daysUpcom = 5;
        /// <summary>
        /// Standard .NET currency format string with zero decimal places.
        /// </summary>
        public static string shortCurr = "c0";
    }
    /// <summary>
    /// Holds one year of data as three parallel month lists built from the same month elements:
    /// outgoing groups, incoming groups, and transfers (group ID 0). It also holds the recurring
    /// transactions and the year's groups.
    /// </summary>
    public class torrofen
    {
        public string CULTURE;
        public _groupMaster groupMaster;
        /// <summary>
        /// One entry per month element, holding only transactions of groups whose outc flag is
        /// true.
        /// </summary>
        private List<_month> months;
        /// <summary>
        /// Same months as months, holding transactions of groups whose outc flag is false.
        /// </summary>
        private List<_month> monthsIn;
        /// <summary>
        /// Same months again, holding only transactions stored under group ID 0.
        /// </summary>
        private List<_month> transfers;
        public List<_recurrent> recurrents;
        /// <summary>
        /// Set to 0 when the previous year's last month is appended as month 0.
        /// </summary>
        public int startMonth = 1;
        /// <summary>
        /// Set to 13 when the next year's first month is appended as month 13.
        /// </summary>
        public int endMonth = 12;

        /// <summary>
        /// With loadAll false, only the year file is read: recurrents stay empty and no
        /// neighbouring month is added.
        /// </summary>
        public torrofen(int month,int year,bool loadAll)
		{            
            String filename = "torrofen" + year.ToString() + ".xml";

            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            IsolatedStorageFile myISF = IsolatedStorageFile.GetUserStoreForApplication();
            months = new List<_month>();
            monthsIn = new List<_month>();
            transfers = new List<_month>();
            recurrents = new List<_recurrent>();
            

            
            XDocument xmldoc;
            IsolatedStorageFileStream fs;

            XElement master;
            XElement month0 = null;

            if (loadAll)
            {
                // The packaged master.xml resource is used only while isolated storage has no copy
                // of its own.
                if (!myISF.FileExists("master.xml"))
                {
                    using (Stream rs = Application.GetResourceStream(new Uri("master.xml", UriKind.Relative)).Stream)
                        xmldoc = XDocument.Load(rs);
                }
                else
                {
                    using (fs = new IsolatedStorageFileStream("master.xml", FileMode.OpenOrCreate, myISF))
                        xmldoc = XDocument.Load(fs);
                }

                master = xmldoc.Element("master");
                // Each tra element under a recur element becomes a _recurrent. Optional attributes
                // that are absent fall back to null currency, 0 amount, 0 account,
                // DateTime.MinValue, 0 goal and -1 reminder. Recurrents are always created
                // uncommitted and unreconciled, with recID 0.
                foreach (XElement el in master.Descendants("recur").Descendants("tra"))
                {
                    recurrents.Add(new _recurrent((int)el.Attribute("ID"),
                                                  el.Attribute("nam").Value,
                                                  el.Attribute("dsc").Value,
                                                  (double)el.Attribute("amt"),
                                                  (DateTime)el.Attribute("dat"),
                                                  false,
                                                  0,
                                                  (DateTime)el.Attribute("end"),
                                                  el.Attribute("cur") == null ? null : el.Attribute("cur").Value,
                                                  el.Attribute("cam") == null ? 0d : (double)el.Attribute("cam"),
                                                  (int)el.Attribute("acc"),
                                                  (int)el.Attribute("grp"),
                                                  (int)el.Attribute("ptn"),
                                                  (int)el.Attribute("par"),
                                                  (bool)el.Attribute("wdy"),
                                                  el.Attribute("acf")==null?0:(int)el.Attribute("acf"),
                                                  el.Attribute("cdt")==null?DateTime.MinValue:(DateTime)el.Attribute("cdt"),
                                                  false,
                                                  el.Attribute("gol")==null?0:(int)el.Attribute("gol"),
                                                  el.Attribute("rem")==null?-1:(int)el.Attribute("rem")
                                                  ));
                }

                //load last month of previous year or first month of next year for report.
                if (month < 6)
                {
                    // In the first five months the previous year's last month is added; from June
                    // on, the next year's first month. This happens only if that year's file
                    // exists.
                    String filename0 = "torrofen" + (year - 1).ToString() + ".xml";
                    if (myISF.FileExists(filename0))
                    {
                        using (fs = new IsolatedStorageFileStream(filename0, FileMode.OpenOrCreate, myISF))
                            xmldoc = XDocument.Load(fs);

                        // Renumbering it to 0 keeps it apart from months 1 to 12, which
                        // getAnualSpent counts.
                        month0 = xmldoc.Element("year").Element("months").Descendants("mth").Last();
                        month0.Attribute("num").Value = "0";
                        startMonth = 0;
                    }
                }
                else
                {
                    String filename0 = "torrofen" + (year + 1).ToString() + ".xml";
                    if (myISF.FileExists(filename0))
                    {
                        using (fs = new IsolatedStorageFileStream(filename0, FileMode.OpenOrCreate, myISF))
                            xmldoc = XDocument.Load(fs);

                        // A copy is taken here, and renumbering it to 13 keeps it out of the 1 to
                        // 12 range used by getAnualSpent.
                        month0 = new XElement(xmldoc.Element("year").Element("months").Descendants("mth").First());
                        month0.Attribute("num").Value = "13";
                        endMonth = 13;
                    }
                }
            }

            // A year that has no saved file starts from the packaged torrofen.xml template.
            if (!myISF.FileExists(filename))
            {
                using (Stream rs = Application.GetResourceStream(new Uri("torrofen.xml", UriKind.Relative)).Stream)
                    xmldoc = XDocument.Load(rs);
            }
            else
            {
                using (fs = new IsolatedStorageFileStream(filename, FileMode.OpenOrCreate, myISF))
                    xmldoc = XDocument.Load(fs);
            }

            // Groups must be loaded before the months, because each month's transactions are
            // routed by looking up their group.
            groupMaster = new _groupMaster(ref xmldoc);


            XElement X = xmldoc.Element("year");
            if (year == 0)
            {
                year = Convert.ToInt32(((XElement)X.FirstNode).FirstAttribute.Value);
            }

            // The neighbouring month goes after the last node of the months element, so it is read
            // last in the loop below.
            if (month0 != null)
            {
                X.Element("months").LastNode.AddAfterSelf(month0);
            }

            // Each mth element is read into three _month objects. Group 0 transactions go to the
            // transfer month. Other transactions go to the outgoing or incoming month depending on
            // the group's outc flag. Group IDs with no matching group are skipped.
            foreach (XElement el in X.Element("months").Descendants("mth"))
            {
                _month newmonth = new _month(el, false);
                _month newmonthIn = new _month(el, true);
                _month newTransfer = new _month(el, true);

                _groupMaster._group grp=null;
                foreach (XElement tr_group in el.Descendants("grp"))
                {
                    int grpid = (int)tr_group.Attribute("ID");
                    // grp is only reassigned for positive IDs, and it becomes null when the ID is
                    // not among the loaded groups.
                    if (grpid > 0)
                       grp = groupMaster.getGroupByID(grpid);
                    if ((grpid == 0) || (grp!=null))
                    {
                        foreach (XElement tr in tr_group.Descendants("tra"))
                        {
                            if (grpid>0)
                            {
                                (grp.outc ? newmonth : newmonthIn).loadTransac(tr, grpid);
                            }
                            else
                            {
                                newTransfer.loadTransac(tr, 0);
                            }
                        }
                        //load group budget
                        if (grpid > 0 && !grp.yearly)
                        {
                            (grp.outc ? newmonth : newmonthIn).addGroupBudget(grpid, tr_group.Attribute("bdg") != null ? tr_group.Attribute("bdg").Value : groupMaster.getGroupByID(grpid).budget.ToString());
                        }
                    }

                }
                months.Add(newmonth);
                monthsIn.Add(newmonthIn);
                transfers.Add(newTransfer);
            }


        }

        /// <summary>
        /// Sums the outgoing transactions of one group over months 1 to 12 only, leaving out any
        /// neighbouring-year month 0 or 13. It returns the committed total and writes the
        /// uncommitted total to notspent. Example: committed 40 and 60 plus uncommitted 25 returns
        /// 100, with notspent 25.
        /// </summary>
        public double getAnualSpent(int group,ref double notspent)                               //return committed amount, with notspent referenced.
        {
            double spent = 0;
            double outstandin=0;
            foreach (_month el in months)
            {
                if (el.monthID > 0 && el.monthID < 13)
                {
                    foreach (_transac t in el.transac)
                    {
                        if (t.groupID == group)
                        {
                            if (t.commited)
                                spent += t.amount;
                            else
                                outstandin += t.amount;
                        }
                    }
                }
            }
            notspent = outstandin;
            return spent;
        }

        /// <summary>
        /// Looks up today's month in both lists by monthID. A group whose list has no such month
        /// keeps its default budget as totalBudget, and its spent and notspent values are left
        /// untouched. Otherwise getGroupBudget sets all three.
        /// </summary>
        public void calcMontlyBudgets()
        {
            _month current = months.FirstOrDefault(o => o.monthID == DateTime.Today.Month);
            _month currentIn = monthsIn.FirstOrDefault(o => o.monthID == DateTime.Today.Month);
           
            foreach (_groupMaster._group g in groupMaster.groups)
            {
                g.totalBudget=(g.outc ? current : currentIn)==null?g.budget:(g.outc ? current : currentIn).getGroupBudget(g.ID, ref g.spent, ref g.notspent);
            }
        }
        /// <summary>
        /// Collects the pending transactions of every month in all three lists, then sorts them by
        /// date, earliest first.
        /// </summary>
        public List<_transac> getUpcomingPayments(DateTime focal)
        {
            List<_transac> outList = new List<_transac>();
            foreach(_month m in months)
            {
                outList.AddRange(m.getPendings(focal));
            }
            foreach (_month m in monthsIn)
            {
                outList.AddRange(m.getPendings(focal));
            }
            foreach (_month m in transfers)
            {
                outList.AddRange(m.getPendings(focal));
            }
            outList.Sort((t1,t2)=>t1.Date.CompareTo(t2.Date));
            return outList;
        }
        /// <summary>
        /// Splits what is left of a group's budget evenly over the days left in the month. Example:
        /// totalBudget 300, spent 100, notspent 50 on June 20 gives 150 / (30 - 20) = 15. It
        /// returns 0 for transfers, for unknown groups and on the last day of the month.
        /// </summary>
        public double safeToday(DateTime day,int group,out string name)
        {
            name = "";
            if (group == 0)   //transfer between accounts
            {
                return 0;
            }
            _groupMaster._group grp=groupMaster.getGroupByID(group);
            if (grp!=null)
            {
                double remaining = grp.totalBudget - grp.spent-grp.notspent;
                // Today is not counted as a day left, so on the last day this is 0 and the
                // division is skipped.
                int daysIn = DateTime.DaysInMonth(day.Year, day.Month) - day.Day; 
                name = grp.name;
                if (daysIn != 0)
                {
                    return remaining / daysIn;
                }
                else
                    return 0;
            }
            return 0;
        }
    }
    /// <summary>
    /// One month of transactions and per-group budgets for one direction: outgoing, incoming, or
    /// transfers.
    /// </summary>
    public class _month
    {
        public int monthID;
        public bool isIncome;
        public bool healthy;
        /// <summary>
        /// Read from the optional saved attribute, and 0 when it is absent.
        /// </summary>
        public double saved;          //in savings target accounts, absolute amount to save in this month .
        public List<_transac> transac;
        public List<_budgets> budgets;

        public class _budgets
        {
            public int groupid;
            public double budget;

            public _budgets(int _group, double _budget)
            {
                groupid = _group;
                budget = _budget;
            }
        }

        public _month(int month,bool _isIncome)
        {
            monthID = month;
            isIncome = _isIncome;
            transac = new List<_transac>();
            budgets = new List<_budgets>();
        }
        /// <summary>
        /// The month number comes from the num attribute, so a neighbouring-year month gets monthID
        /// 0 or 13.
        /// </summary>
        public _month(XElement el,bool isIncome)
        {
            monthID = Convert.ToInt32(el.Attribute("num").Value);
            if (el.Attribute("saved") != null)
            {
                saved = Convert.ToDouble(el.Attribute("saved").Value);
            }
            this.isIncome = isIncome;
            transac = new List<_transac>();
            budgets = new List<_budgets>();
        }

        /// <summary>
        /// The budget string is parsed with the current culture. It depends on the en-US setting
        /// made in the torrofen constructor.
        /// </summary>
        public void addGroupBudget(int group, string budget)
        {
            budgets.Add(new _budgets(group, Convert.ToDouble(budget)));
        }
        /// <summary>
        /// Adds up the budgets of the groups matching this month's direction: groups with outc true
        /// for a month whose isIncome is false, and the reverse. The spent and outstanding values
        /// that getGroupBudget writes are overwritten on each call and then dropped.
        /// </summary>
        public double getBudget()
        {
            double budgetItem = 0d;
            double spentItem = 0d;
            double outstandingItem = 0d;
  
            foreach (var g in Global.mybud.groupMaster.groups)
            {
                if (g.outc != isIncome)
                    budgetItem+=getGroupBudget(g.ID, ref spentItem, ref outstandingItem);
            }
            return budgetItem;
        }
        /// <summary>
        /// Adds a budget entry only when the group has none yet. It returns true if it added one
        /// and false if an entry already existed, which is then left as it is.
        /// </summary>
        public bool ensureHasBudget(int group, double budget)
        {
            if (budgets.Where(x => x.groupid == group).Count()==0)
            {
                budgets.Add(new _budgets(group, budget));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Fills spent and notSpent from this month's transactions of the group, then picks the
        /// budget. The first explicit entry for the group is used if there is one. Otherwise a
        /// yearly group gets spent + notSpent, and any other group gets its default budget.
        /// Example: a yearly group with 80 committed and 20 pending returns 100.
        /// </summary>
        public double getGroupBudget(int group,ref double spent, ref double notSpent)
        {
            spent = getGroupBalance(ref notSpent,group);

            foreach (var d in budgets)
            {
                if (d.groupid == group)
                    return d.budget;
            }
            // A group ID that is not among the loaded groups gives null here, and the next line
            // would then throw.
            var grp=Global.mybud.groupMaster.getGroupByID(group);
            if (grp.yearly)
                return spent + notSpent;
            return grp.budget;
        }

        /// <summary>
        /// The group ID is passed in rather than read from the element, because it comes from the
        /// enclosing grp element. Optional attributes default the same way as for recurrents, with
        /// reconciled defaulting to false.
        /// </summary>
        public void loadTransac(XElement X,int group)
        {
            transac.Add(new _transac((int)X.Attribute("ID"),
                                     X.Attribute("nam").Value,
                                     X.Attribute("dsc").Value, 
                                     (double)X.Attribute("amt"), 
                                     (DateTime)X.Attribute("dat"),
                                     (bool)X.Attribute("com"),
                                     (int)X.Attribute("rec"),
                                     X.Attribute("cur")==null?null:X.Attribute("cur").Value,
                                     X.Attribute("cam")==null?0d:(double) X.Attribute("cam"),
                                     (int) X.Attribute("acc"),
                                     group,
                                     X.Attribute("acf") == null ? 0 : (int)X.Attribute("acf"),
                                     X.Attribute("cdt") == null ? DateTime.MinValue : (DateTime)X.Attribute("cdt"),
                                     X.Attribute("rcn") == null ? false : (bool)X.Attribute("rcn"),
                                     X.Attribute("gol") == null ? 0 : (int)X.Attribute("gol"),
                                     X.Attribute("rem") == null ? -1 : (int)X.Attribute("rem")
                                     ));
        }
        /// <summary>
        /// Returns the sum of committed amounts and writes the sum of the others to notCommited,
        /// which starts again from zero on every call.
        /// </summary>
        public double getMonthBalance(ref double notCommited)
        {
            double commited = 0d;
            notCommited = 0d;
            foreach (_transac t in transac)
            {
                if (t.commited)
                    commited +=t.amount;
                else
                    notCommited += t.amount;
            }
            return commited;
        }
        private double getGroupBalance(ref double notCommited,int group)
        {
            double commited = 0d;
            notCommited = 0d;
            foreach (_transac t in transac)
            {
                if (t.groupID==group)
                {
                    if (t.commited)
                        commited +=t.amount;
                    else
                        notCommited += t.amount;
                }
            }
            return commited;
        }
        /// <summary>
        /// Orders transactions newest first, the reverse of the order getUpcomingPayments uses.
        /// </summary>
        public void sort()
        {
            transac.Sort((t1, t2) => t2.Date.CompareTo(t1.Date));
        }

        /// <summary>
        /// A transaction is pending when it is uncommitted and either dated before focal plus
        /// min(15, daysUpcom) days or has a reminder set (remind other than -1). With daysUpcom 5
        /// and focal June 1, dates before June 6 qualify. Reminded ones qualify whatever their
        /// date.
        /// </summary>
        internal List<_transac> getPendings(DateTime focal)
        {
            return transac.Where(x => !x.commited && (x.Date < focal.AddDays(Math.Min(15,Global.daysUpcom)) || x.remind != -1)).ToList();
        }
    }
    
    public class _transac
    {
        public string name;
        public string descrip;
        public double amount;
        public DateTime Date;
        /// <summary>
        /// effectiveDate returns this instead of Date once the transaction is committed.
        /// </summary>
        public DateTime comDate;      //actual comit date, diferent from register date only if commited after
        public bool commited;
        private string _curr;
        private double _currAmt;
        public double currAmt
        { get { return _currAmt; } }
        public int ID;
        public int recID;
        public int acc;
        public int accFrom;
        public int groupID;
        public bool recons;
        public int goalID;
        public int remind;


        public _transac(int _ID, string _name, string _descrip, double _amount, DateTime time, bool _commited, int _recID,string _curr,double _currAmt,int _acc,int _group, int _accFrom, DateTime _comDate, bool _recons, int _goalID, int _remind)
        {
            ID=_ID;
            name = _name;
            descrip = _descrip;
            amount = _amount;
            Date = time;
            commited = _commited;
            recID = _recID;
            // An empty currency string is stored as null, so both mean no currency.
            this._curr = _curr == "" ? null : _curr;
            this._currAmt = _currAmt;
            acc = _acc;
            accFrom = _accFrom;
            groupID = _group;
            comDate = _comDate;
            recons = _recons;
            goalID = _goalID;
            remind=_remind;
        }
        public DateTime effectiveDate
        {
            get
            {
                return commited ? comDate:Date;
            }
        }

    }
    /// <summary>
    /// A recurring transaction template. The type, param and workDays values are stored here but
    /// not interpreted in this class.
    /// </summary>
    public class _recurrent : _transac
    {
        public DateTime end;
        public int type;
        public bool workDays;
        public int param;

        public _recurrent(int _ID,
                          string _name,
                          string _descrip,
                          double _amount,
                          DateTime time,
                          bool _commited,
                          int _recID,
                          DateTime _end,
                          string _curr,
                          double _currAmt,
                          int _acc,
                          int _group,
                          int _type,
                          int _param,
                          bool _wdays,
                          int _accFrom,
                          DateTime _comDate,
                          bool _recons,
                          int _goalID,
                          int _remind):base(_ID,_name,_descrip,_amount,time,_commited,_recID,_curr,_currAmt,_acc,_group,_accFrom,_comDate,_recons,_goalID,_remind)
        {
            end=_end;
            type=_type;
            param=_param;
            workDays=_wdays;
        }
    }
    
    /// <summary>
    /// Holds the year's groups, read from the groups element of the year file.
    /// </summary>
    public class _groupMaster
    {
        public List<_group> groups;
        /// <summary>
        /// spent, notspent and totalBudget start at zero and are filled by
        /// torrofen.calcMontlyBudgets. safeToday reads them afterwards.
        /// </summary>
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
            public double spent;
            public double notspent;
            public double totalBudget;
            public double trend;

            public _group(string _name, string _descrip, int _id, double _budget, bool _fixed, bool _year, bool _outc, int _order, int _icon)
            {
                ID = _id;
                name = _name;
                description = _descrip;
                budget = _budget;
                Fixed = _fixed;
                yearly = _year;
                outc = _outc;
                order = _order;
                icon = _icon;
            }
            /// <summary>
            /// Every attribute is required here. A missing one makes .Value throw on null, and the
            /// values are parsed with the current thread culture.
            /// </summary>
            public _group(XElement X)
            {
                ID = Convert.ToInt32(X.Attribute("ID").Value);
                name = X.Attribute("nam").Value;
                description = X.Attribute("dsc").Value;
                budget = Convert.ToDouble(X.Attribute("bdg").Value);
                Fixed = Convert.ToBoolean(X.Attribute("fix").Value);
                yearly = Convert.ToBoolean(X.Attribute("yrl").Value);
                outc = Convert.ToBoolean(X.Attribute("out").Value);
                order = Convert.ToInt32(X.Attribute("ord").Value);
                icon = Convert.ToInt32(X.Attribute("icn").Value);
            }
        }
        public _groupMaster(ref XDocument xmldoc)
        {

            XElement X = xmldoc.Element("year").Element("groups");
            groups = new List<_group>();
            // Descendants() returns elements at every depth, so any nested element under groups is
            // also read as a group and must carry the same attributes.
            foreach (XElement el in X.Descendants())
            {
                groups.Add(new _group(el));

            }
        }
        /// <summary>
        /// Returns the first group with the ID, or null if there is none. Callers check for null
        /// before using it.
        /// </summary>
        public _group getGroupByID(int ID)
        {
            foreach (_group g in groups)
            {
                if (g.ID == ID)
                    return g;
            }
            return null;
        }
        /// <summary>
        /// Sorts by the order field, lowest first.
        /// </summary>
        public void sort()
        {
            groups.Sort((t1, t2) => t1.order.CompareTo(t2.order));
        }
    }
    
}
