/*
 * Keeps one budget year in memory and writes it back to isolated storage. The constructor reads
 * torrofen<year>.xml, or the bundled torrofen.xml template when that year has no file, and on
 * request also reads master.xml, which holds recurrence rules, currency rates, accounts and ID
 * counters. Each stored month is split into three parallel _month lists: outgoing and incoming by
 * the owning group's outc flag, and transfers for group ID 0. A neighbouring year's boundary month
 * can be attached as month 0 or 13. Queries and edits work on these lists, while recurrence and
 * group methods also load, change and save every other year file through getYears. save runs
 * save_TR on a background thread guarded by saving, and master.xml is rewritten only while
 * saveMaster is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Threading;
using torroFen;

namespace torroFen
{
    /// <summary>
    /// One year's budget. GROUPID, RECID, ACCID and recurrents are filled only when the instance is
    /// built with loadAll; getYears copies only GROUPID and ACCID into the instances it creates.
    /// </summary>
    public class torrofen
    {
        /// <summary>
        /// Months of outgoing groups, one entry per stored mth element. This includes an attached
        /// boundary month 0 or 13, and AddExpense can append months on demand.
        /// </summary>
        public List<_month> months;
        /// <summary>
        /// Months of incoming groups, built from the same mth elements as months and in the same
        /// order.
        /// </summary>
        public List<_month> monthsIn;
        /// <summary>
        /// Months holding the group-0 transactions, which are transfers between accounts using acc
        /// and accFrom.
        /// </summary>
        public List<_month> transfers;
        /// <summary>
        /// Recurrence rules read from master.xml. The list stays empty when the instance was built
        /// without loadAll.
        /// </summary>
        public List<_recurrent> recurrents;
        /// <summary>
        /// Keyed by each rate's ID attribute, which is also used as the currency name;
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public Dictionary<string, _currency> currencies;
        public List<_account> accounts;
        public _groupMaster groupMaster;
        /// <summary>
        /// Last transaction counter of this year file. It is read from vars/trnum and written back
        /// by save_TR.
        /// </summary>
        private int TRANSID;
        /// <summary>
        /// Counters read from master.xml vars. They stay 0 unless loadAll was set or the fields
        /// were copied in by getYears.
        /// </summary>
        private int GROUPID;
        private int RECID;
        private int ACCID;
        private string pathFile;
        /// <summary>
        /// Month number that currentMonth looks for.
        /// </summary>
        public int MONTH;
        /// <summary>
        /// Set from the constructor argument only for a new file. Otherwise it is read from the
        /// file itself.
        /// </summary>
        public int YEAR;
        /// <summary>
        /// When true, the next save_TR also rewrites master.xml and then clears the flag.
        /// </summary>
        public bool saveMaster;
        /// <summary>
        /// True when the year file did not exist and was created from the template.
        /// </summary>
        private bool newYear;
        /// <summary>
        /// Month range that loops over this year use. The constructor widens it to 0 or 13 when it
        /// attaches a neighbouring year's month.
        /// </summary>
        public int startMonth = 1;
        public int endMonth = 12;
        public string CURR;
        /// <summary>
        /// Busy flag for the background save. save sets it and save_TR clears it at the end.
        /// </summary>
        public bool saving;

        /// <summary>
        /// month sets MONTH. loadAll also reads master.xml and one boundary month of the adjacent
        /// year file.
        /// </summary>
        public torrofen(int month, int year, bool loadAll)
        {
            MONTH = month;
            pathFile = "torrofen" + year.ToString() + ".xml";
            // The whole load runs under en-US, which matches the culture save_TR writes numbers
            // and dates in. The constructor's last line switches to App.CULTURE.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();

            months = new List<_month>();
            monthsIn = new List<_month>();
            transfers = new List<_month>();
            recurrents = new List<_recurrent>();
            currencies = new Dictionary<string, _currency>();
            accounts = new List<_account>();
            // Boundary month element of the adjacent year, appended to this year's months before
            // they are parsed.
            XElement lastMonth = null;

            if (loadAll)
            {
                XDocument rec;
                // When there is no stored master.xml, the bundled resource of the same name is
                // read instead.
                if (!isoStore.FileExists("master.xml"))
                {
                    Stream objstr = App.GetResourceStream(new Uri("master.xml", UriKind.Relative)).Stream;
                    rec = XDocument.Load(objstr);
                }
                else
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("master.xml", FileMode.OpenOrCreate, isoStore))
                        rec = XDocument.Load(stream);
                }
                XElement xmaster = rec.Element("master");

                // Required attributes are cast directly, so a missing one throws. The optional
                // ones default as follows: cur to null, cam to 0, acf to 0, gol to 0 and rem to
                // -1.
                foreach (XElement recur in xmaster.Descendants("recur").Descendants("tra"))
                {
                    this.recurrents.Add(new _recurrent((int)(recur.Attribute("ID")), recur.Attribute("nam").Value, recur.Attribute("dsc").Value, (double)(recur.Attribute("amt")), (DateTime)(recur.Attribute("dat")), false, 0, (DateTime)(recur.Attribute("end")),
                        (recur.Attribute("cur") != null) ? recur.Attribute("cur").Value : null, (recur.Attribute("cam") != null) ? (double)(recur.Attribute("cam")) : 0, (int)(recur.Attribute("acc")), (int)(recur.Attribute("grp")), (int)(recur.Attribute("ptn")),
                        (int)(recur.Attribute("par")), (bool)(recur.Attribute("wdy")), recur.Attribute("acf") != null ? (int)(recur.Attribute("acf")) : 0, DateTime.MinValue, false, (recur.Attribute("gol") != null)? (int)(recur.Attribute("gol")) : 0,
                        (recur.Attribute("rem") != null) ? (int)recur.Attribute("rem") : -1));

                }

                foreach (XElement curr in xmaster.Descendants("rates").Descendants("cur"))
                {
                    // The last argument is an empty string for every loaded rate.
                    currencies.Add(curr.Attribute("ID").Value, new _currency(curr.Attribute("ID").Value, (double)(curr.Attribute("rte")), (DateTime)(curr.Attribute("upd")),""));
                }

                foreach (XElement acc in xmaster.Descendants("funds").Descendants("acc"))
                {
                    // The optional attributes ctf and bst default to 0, pin to false and stm to an
                    // empty string. A stored cur of "" stays "" rather than null.
                    accounts.Add(new _account((int)acc.Attribute("ID"), (int)acc.Attribute("typ"), acc.Attribute("cur").Value, acc.Attribute("nam").Value, (double)(acc.Attribute("bal")),
                        (DateTime)(acc.Attribute("upd")), acc.Attribute("dsc").Value, (int)acc.Attribute("icn"),
                        (acc.Attribute("ctf") != null) ? (double)(acc.Attribute("ctf")) : 0d, (acc.Attribute("bst") != null) ? (double)(acc.Attribute("bst")) : 0d, (acc.Attribute("pin") != null) && (bool)(acc.Attribute("pin")),
                        (acc.Attribute("stm") == null) ? "" : acc.Attribute("stm").Value, 0));
                }

                XElement tvars = xmaster.Element("vars");
                // Master counters, later incremented when groups, recurrences and accounts are
                // created.
                GROUPID = Convert.ToInt32(tvars.Element("grnum").Value);
                RECID = Convert.ToInt32(tvars.Element("recnum").Value);
                ACCID = Convert.ToInt32(tvars.Element("accnum").Value);

                // In the first five months, the previous year's last month is attached as month 0.
                // From June on, the next year's first month is attached as month 13. For example,
                // loading for March with an existing previous-year file sets startMonth to 0;
                // loading for September with an existing next-year file sets endMonth to 13.
                if (MONTH < 6)
                {
                    string fileLastYear = "torrofen" + (year - 1).ToString() + ".xml";
                    if (isoStore.FileExists(fileLastYear))
                    {
                        // The stream is closed right after the document is parsed.
                        IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileLastYear, FileMode.OpenOrCreate, isoStore);
                        XDocument verlast = XDocument.Load(stream);
                        stream.Close();
                        // The month is renumbered to 0 so that getMonth finds it as the month
                        // before January.
                        lastMonth = verlast.Element("year").Element("months").Descendants("mth").Last();
                        lastMonth.Attribute("num").Value = "0";
                        startMonth = 0;
                    }
                }
                else
                {
                    string fileNextYear = "torrofen" + (year + 1).ToString() + ".xml";
                    if (isoStore.FileExists(fileNextYear))
                    {
                        IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileNextYear, FileMode.OpenOrCreate, isoStore);
                        XDocument verNext = XDocument.Load(stream);
                        stream.Close();
                        // A copy of the element is taken and renumbered 13, the number getMonth
                        // uses for January of the next year.
                        lastMonth = new XElement(verNext.Element("year").Element("months").Descendants("mth").First());
                        lastMonth.Attribute("num").Value = "13";
                        endMonth = 13;
                    }
                }
            }

            XDocument doc;
            // A year with no stored file starts from the bundled template. YEAR is taken from the
            // argument, and newYear triggers the carry-over of recurrences further down.
            if (!isoStore.FileExists(pathFile))
            {
                Stream objStr = (Application.GetResourceStream(new Uri("torrofen.xml", UriKind.Relative))).Stream;
                doc = XDocument.Load(objStr);
                YEAR = year;
                newYear = true;
            }
            else
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(pathFile, FileMode.OpenOrCreate, isoStore))
                    doc = XDocument.Load(stream);
            }

            // Groups are read from the year file itself, so each year has its own group list.
            groupMaster = new _groupMaster(ref doc);
            XElement yearNode = doc.Element("year");

            // For an existing file, YEAR comes from the first attribute of the first child of
            // year. This is the yrr attribute that save_TR writes on months, so the file content,
            // not the year argument, decides the year.
            if (YEAR == 0)
                YEAR = Convert.ToInt32(((XElement)yearNode.FirstNode).FirstAttribute.Value);

            // Appended as the last mth, so the loop below builds its three month objects like any
            // other month.
            if (lastMonth != null)
                yearNode.Element("months").LastNode.AddAfterSelf(lastMonth);


            // Every mth produces exactly one entry in each of the three lists, even when it has no
            // transactions of that kind.
            foreach (XElement monthNode in yearNode.Element("months").Descendants("mth"))
            {
                _month monthO = new _month(monthNode, false);
                _month monthI = new _month(monthNode, true);
                _month monthT = new _month(monthNode, true);
                _groupMaster._group currentGroup = null;
                foreach (XElement group in monthNode.Descendants("grp"))
                {
                    int grpID = (int)group.Attribute("ID");

                    // A positive group ID not found in groupMaster leaves currentGroup null, so
                    // that grp element and all its transactions are skipped.
                    if (grpID > 0) currentGroup = groupMaster.getGroupByID(grpID);

                    if (grpID == 0 || currentGroup != null)
                    {
                        foreach (XElement tran in group.Descendants("tra"))
                        {
                            // The group's outc flag decides whether the transaction goes to the
                            // outgoing or the incoming month.
                            if (grpID > 0)
                            {
                                if (currentGroup.outc)
                                    monthO.loadTransac(tran, grpID);
                                else
                                    monthI.loadTransac(tran, grpID);
                            }
                            else
                            {
                                // Group 0 transactions are loaded into the transfer month with
                                // group ID 0.
                                monthT.loadTransac(tran, 0);
                            }
                        }
                        // Only non-yearly groups get a monthly budget entry. The month's bdg
                        // attribute is used when present; otherwise the group's default budget is
                        // used as a string.
                        if (grpID > 0 && !currentGroup.yearly)
                            if (currentGroup.outc)
                                monthO.addGroupBudget(grpID, (group.Attribute("bdg") != null) ? group.Attribute("bdg").Value : groupMaster.getGroupByID(grpID).budget.ToString());
                            else
                                monthI.addGroupBudget(grpID, (group.Attribute("bdg") != null) ? group.Attribute("bdg").Value : groupMaster.getGroupByID(grpID).budget.ToString());
                    }
                }
                months.Add(monthO);
                monthsIn.Add(monthI);
                transfers.Add(monthT);
            }

            XElement vars = yearNode.Element("vars");
            // The transaction counter continues from the stored value, so new IDs follow those
            // already in the file.
            TRANSID = (int)vars.Element("trnum");

            // A newly created year copies its groups from the previous year file when one exists.
            // It then expands every stored recurrence into this year, passing the rule's own ID as
            // historicID so that no new rule is made and no other year is touched. Finally it
            // writes the file synchronously.
            if (newYear)
            {
                string fileLastYear = "torrofen" + (YEAR - 1).ToString() + ".xml";
                if (isoStore.FileExists(fileLastYear))
                {
                    IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileLastYear, FileMode.OpenOrCreate, isoStore);
                    doc = XDocument.Load(stream);
                    stream.Close();
                    groupMaster = new _groupMaster(ref doc);
                    foreach (_recurrent r in recurrents.Where(x => (x.Date.Year <= YEAR || x.end.Date.Year >= YEAR)).ToList())
                    {
                        // Rules with a currency pass their currency amount; others pass the plain
                        // amount.
                        addRecurrence(r.Date, r.end, r.type, r.param, r.groupID, r.name, r.descrip, (r.curr == null)? r.amount : r.currAmt, r.workDays, r.curr, r.acc, r.accFrom, r.ID, r.goalID, r.remind);
                    }
                    // addRecurrence sets saveMaster, so this call also rewrites master.xml.
                    save_TR();
                }
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(App.CULTURE);

        }

        /// <summary>
        /// Loads every other stored year file numbered `start` or later, without master data.
        /// Passing 0 means all years. The name is expected to end in a four-digit year before
        /// ".xml", e.g. "torrofen2013.xml" gives 2013.
        /// </summary>
        public List<torrofen> getYears(int start)
        {
            List<torrofen> bud = new List<torrofen>();
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (string file in isoStore.GetFileNames("*.xml"))
            {
                // Only files whose name starts with "torrofen2" are counted as year files.
                if (Path.GetFileName(file).StartsWith("torrofen2"))
                {

                    int index = file.IndexOf(".xml");
                    // Throws if the four characters before ".xml" are not a number.
                    index = Convert.ToInt32(file.Substring(index - 4, 4));
                    // With start equal to YEAR, only later years are returned, because this year
                    // itself is skipped.
                    if (index != YEAR && index >= start)
                    {
                        // Loaded without master data and without a boundary month, so startMonth
                        // and endMonth stay 1 and 12.
                        torrofen newbud = new torrofen(1, index, false);
                        newbud.GROUPID = GROUPID;
                        newbud.ACCID = ACCID;
                        bud.Add(newbud);
                    }
                }
            }

            isoStore.Dispose();
            return bud;
        }

        /// <summary>
        /// The current month is searched first, outgoing then incoming. After that, months
        /// startMonth to endMonth are searched in the order outgoing, incoming, transfers. The
        /// first match is returned, or null when there is none.
        /// </summary>
        public _transac getTransaction(int ID)
        {
            _transac trans = null;
            //go through every trans in array if match ID return
            trans = currentMonth(true).transac.FirstOrDefault(x => x.ID == ID);
            if (trans == null) trans = currentMonth(false).transac.FirstOrDefault(x => x.ID == ID);
            if (trans == null)
            {
                for (int m = startMonth; m <= endMonth; m++)
                {

                    trans = getMonth(m, true).transac.FirstOrDefault(x => x.ID == ID);
                    if (trans == null)
                        trans = getMonth(m, false).transac.FirstOrDefault(x => x.ID == ID);
                    if (trans == null)
                    {
                        // Transfer months are null-checked because a month number can be missing
                        // from that list.
                        var monthTrans = getMonth_transfers(m);
                        if (monthTrans != null)
                            trans = monthTrans.transac.FirstOrDefault(x => x.ID == ID);
                    }
                    if (trans != null) break;
                }
            }

            return trans;
        }

        /// <summary>
        /// Searches only the other year files. This year is excluded by getYears, and each call
        /// reloads every file from storage.
        /// </summary>
        public _transac getTransactionGlobal(int ID)
        {
            _transac trans = null;

            foreach (torrofen bud in getYears(0))
            {
                trans = bud.getTransaction(ID);
                if (trans != null) break;
            }

            return trans;
        }

        /// <summary>
        /// Outgoing and incoming records match on acc. Transfers match on either side, acc or
        /// accFrom.
        /// </summary>
        public List<_transac> getTransactions(int fromAccount)
        {
            List<_transac> outtr = new List<_transac>(); ;
            for (int m = startMonth; m <= endMonth; m++)
            {
                outtr.AddRange(getMonth(m, true).transac.Where(x => x.acc == fromAccount));
                outtr.AddRange(getMonth(m, false).transac.Where(x => x.acc == fromAccount));
                outtr.AddRange(getMonth_transfers(m).transac.Where(x => (x.acc == fromAccount || x.accFrom == fromAccount)));
            }
            return outtr;
        }

        public _transac AddExpense(int groupID, DateTime date, string name, string descrip, double amount, bool commited,
            string curr, int acc, int accFrom, DateTime comDate, bool outc, int goalID, int remind)
        {
            // The counter rises before the ID is built, so the first transaction of a fresh file
            // uses TRANSID 1.
            TRANSID++;
            //if groupmaster does not exist and not a transfer, create one
            if (accFrom == 0 && groupMaster.getGroupByID(groupID) == null)
                AddGroup(new _groupMaster._group("Unnamed", "Auto created as not present on this year", groupID, amount, true, false, outc, 10, 0));

            // A missing month is created on demand and appended to the matching list. It takes the
            // number getMonth looks for: the calendar month, or 13 for January next year and 0 for
            // December last year, which are not counted or saved as this year's.
            _month tMonth = (accFrom > 0) ? getMonth_transfers(date) : getMonth(date, outc);
            if (tMonth == null)
            {
                tMonth = new _month((date.Year == YEAR) ? date.Month : ((date.Month == 1) ? 13 : 0), false);
                if (accFrom > 0)
                    transfers.Add(tMonth);
                else
                    if (outc)
                        months.Add(tMonth);
                    else
                        monthsIn.Add(tMonth);
            }

            // Transfers are always stored under group 0, which is how the constructor and save_TR
            // tell them apart.
            if (accFrom != 0) groupID = 0;
            // The ID is the last digits of the year followed by the counter. For example, YEAR
            // 2014 and TRANSID 57 give "14" + "57", which is 1457.
            return tMonth.newTransac(int.Parse((YEAR - 2000).ToString() + TRANSID.ToString()), date, name, descrip, amount, commited, curr, acc, groupID, accFrom, comDate, goalID, remind);

        }

        public _transac EditExpense(int ID, DateTime date, string name, string descrip, double amount, bool commited, string curr, int acc,
            int group, int accFrom, DateTime dateCom, int goalID, int remind)
        {
            // If the date moves to another month or year, or the group moves the record to another
            // list (transfers, outgoing or incoming), the record is taken from its old month's list
            // (possibly in another year file, which is saved) and added to this instance's list
            // for the new date and group.
            _transac trans = getTransaction(ID);
            // The record is moved when it is not in this year, when its month or year changes, or
            // when its list for the new date and group does not already hold it.
            if (trans == null || date.Month != trans.Date.Month || date.Year != trans.Date.Year
                || !((group == 0) ? getMonth_transfers(date) : getMonth(date, groupMaster.getGroupByID(group).outc)).transac.Contains(trans))
            {
                torrofen bud = this;
                if (trans == null || date.Year != trans.Date.Year)
                {
                    // When the record belongs to another year, that year is loaded so the record
                    // can be removed from its file. The record found by the global search is the
                    // one added here.
                    trans = getTransactionGlobal(ID);
                    bud = new torrofen(1, trans.Date.Year, false);
                }
                //if moved toa different month get he transaction, move it to the other on and save it
                // It leaves the list of its old group, which may be another list than the new one's.
                _transac old = bud.getTransaction(ID);
                ((old.groupID == 0) ? bud.getMonth_transfers(old.Date) : bud.getMonth(old.Date, bud.groupMaster.getGroupByID(old.groupID).outc)).transac.Remove(old);
                if (group == 0)
                {
                    getMonth_transfers(date).transac.Add(trans);
                }
                else
                {
                    bool outc = groupMaster.getGroupByID(group).outc;
                    getMonth(date, outc).transac.Add(trans);
                }
                // Only the other year's instance is saved here. This instance's change has to be
                // saved by the caller.
                if (bud != this)
                    bud.save();
            }
            // All fields are overwritten after any move, so the move tests above use the old
            // values.
            trans.name = name;
            trans.descrip = descrip;
            trans.commited = commited;
            trans.Date = date;
            trans.comDate = dateCom;
            trans.acc = acc;
            trans.accFrom = accFrom;
            trans.groupID = group;
            trans.amount = amount;
            trans.remind = remind;
            double currValue;
            // A curr that parses as a number in the current culture is used as an exchange rate,
            // and trans.curr is left unchanged. For example, amount 10 with curr "1.95" stores
            // 19.5. Any other curr is stored as the currency code, and the amount is kept as
            // given.
            if (double.TryParse(curr, out currValue))
            {
                trans.amount = amount * currValue;
            }
            else trans.curr = curr;
            trans.goalID = goalID;

            return trans;
        }

        ///########### forecasting methods
        #region forecasts
        public List<_transac> getUpcomingPayments(DateTime focal)
        {
            // Pending records from all three lists and all loaded months, including the boundary
            // months, are combined and sorted by Date.
            List<_transac> outs = new List<_transac>();
            foreach (_month m in months)
            {
                outs.AddRange(m.getPendings(focal));
            }
            foreach (_month m in monthsIn)
            {
                outs.AddRange(m.getPendings(focal));
            }
            foreach (_month m in transfers)
            {
                outs.AddRange(m.getPendings(focal));
            }

            outs.Sort((t1, t2) => t1.Date.CompareTo(t2.Date));
            return outs;
        }

        /// <summary>
        /// Only committed outgoing records with comDate strictly between focal minus 8 days and
        /// focal plus 1 day count, searched from startMonth up to focal's month. With focal at
        /// midnight on the 10th, a record at 14:00 on the 10th gives a difference of -0.58 days,
        /// which rounds up to 0 and counts as today. A record at 14:00 on the 9th gives 0.42, which
        /// rounds up to 1 and counts as yesterday. Every record in the window is also added to
        /// last7.
        /// </summary>
        public double getLogTotals(DateTime focal, out double yesterday, out double last7)
        {
            List<_transac> outs = new List<_transac>();
            for (int m = focal.Month, i = startMonth; i <= m; i++)
            {
                outs.AddRange(getMonth(i, true).transac.Where(t => t.commited && t.comDate > focal.AddDays(-8) && t.comDate < focal.AddDays(1)));
            }

            double today = 0;
            yesterday = 0;
            last7 = 0;
            int dayDiff;
            foreach (_transac t in outs)
            {
                dayDiff = (int)Math.Ceiling((focal - t.comDate).TotalDays);
                if (dayDiff == 0) today += t.amount;
                if (dayDiff == 1) yesterday += t.amount;
                last7 += t.amount;
            }

            return today;

        }
        #endregion

        //########## general reporting methods
        /// <summary>
        /// Транзакциите в периода
        /// </summary>
        /// <param name="from">От кога</param>
        /// <param name="to">До кога</param>
        public List<_transac> getLog(DateTime from, DateTime to, bool outc)
        {
            // Moving to forward one day makes the upper bound exclusive while still covering all
            // of the to day. Records are matched by effectiveDate, including those in the boundary
            // months.
            to = to.AddDays(1);
            List<_transac> outs = new List<_transac>();

            for (int m = startMonth; m <= endMonth; m++)
                outs.AddRange(getMonth(m, outc).transac.Where(t => t.effectiveDate >= from && t.effectiveDate < to).ToList());

            outs.Sort((t1, t2) => t1.effectiveDate.CompareTo(t2.effectiveDate));
            return outs;
        }

        public List<_transac> getLogTransfer(DateTime from, DateTime to)
        {
            // The same window rule as getLog, applied to the transfer months.
            to = to.AddDays(1);
            List<_transac> outs = new List<_transac>();

            for (int m = startMonth; m <= endMonth; m++)
                outs.AddRange(getMonth_transfers(m).transac.Where(t => t.effectiveDate >= from && t.effectiveDate < to).ToList());

            outs.Sort((t1, t2) => t1.effectiveDate.CompareTo(t2.effectiveDate));
            return outs;
        }

        /// <param name="type">type of the recurrence: 0 - date of the month
        /// 1 - last day of month
        /// 2 - first day of week</param>
        /// <param name="param">type: 0 - day of the month
        /// 1 - nthing
        /// 2 - day od the week param: +0 - sunday; +1 - monday...</param>
        public _recurrent addRecurrence(DateTime start, DateTime end, int type, int param, int group,
            string name, string desc, double ammount, bool onlyWork, string _curr, int acc, int accFrom, int historicID,
            int goalID, int remind)
        {
            // Both dates are recomputed for each year inside the loop below.
            DateTime currentDate = (start.Year < YEAR) ? new DateTime(YEAR - 1, 12, start.Day) : start;
            DateTime endDate = (end.Year > YEAR) ? new DateTime(YEAR + 1, 1, 31) : end;
            _transac t;
            int recID = historicID;

            // A new rule ID is taken from RECID, which is incremented twice. With RECID 5, recID
            // becomes 6 and RECID ends at 7.
            if (recID == 0)
            {
                RECID++;
                recID = RECID++;
            }

            // A group missing from this year's groupMaster is treated as outgoing.
            bool outc = (groupMaster.getGroupByID(group) == null || groupMaster.getGroupByID(group).outc);
            List<torrofen> loop = new List<torrofen>();

            // A new rule is expanded into every stored year. A historic ID expands only into this
            // instance.
            if (historicID == 0) loop.AddRange(getYears(0));
            loop.Add(this);


            // A param above 99 carries a frequency in its hundreds. For example, 215 means
            // frequency 2 and day 15; 15 alone means frequency 1 and day 15.
            int frequency = (param > 99) ? param / 100 : 1;
            int day = (param > 99) ? param % 100 : param;
            foreach (torrofen mb in loop)
            {
                if (start.Year <= mb.YEAR || end.Year >= mb.YEAR)
                {

                    // Each year is scanned from December of the previous year, on start's day,
                    // when start is earlier. The scan ends on January 31 of the next year when end
                    // is later, so the boundary months also get instances.
                    currentDate = (start.Year < mb.YEAR) ? new DateTime(mb.YEAR - 1, 12, start.Day) : start;
                    endDate = (end.Year > mb.YEAR) ? new DateTime(mb.YEAR + 1, 1, 31) : end;
                    bool save = false;

                    // The scan goes day by day and checks each date against the rule. After a hit
                    // it skips ahead, and the loop step adds one more day.
                    for (; currentDate <= endDate; currentDate = currentDate.AddDays(1))
                    {
                        save = true;
                        switch (type)
                        {
                            case (int)repeatType.monthly:
                                // A month without the requested day, such as day 31 in a 30-day
                                // month, gets no instance for that month.
                                if (day != currentDate.Day) continue;
                                t = mb.AddExpense(group, getWorkingDay(currentDate), name, desc, ammount, false, _curr, acc, accFrom, DateTime.MinValue, outc, goalID, remind);
                                t.recID = recID;
                                // 27 times the frequency plus the loop's extra day is 28 times the
                                // frequency, which can never pass the same day of the target
                                // month. For example, a hit on Jan 15 with frequency 2 in a
                                // non-leap year resumes on Mar 11, so Mar 15 is found.
                                currentDate = currentDate.AddDays(27 * frequency);//shortest month fef
                                continue;
                            case (int)repeatType.last:
                                // Only the last calendar day of the month matches. The instance
                                // date can still move through getWorkingDay.
                                if (DateTime.DaysInMonth(currentDate.Year, currentDate.Month) != currentDate.Day) continue;
                                t = mb.AddExpense(group, getWorkingDay(currentDate), name, desc, ammount, false, _curr, acc, accFrom, DateTime.MinValue, outc, goalID, remind);
                                t.recID = recID;
                                currentDate = currentDate.AddDays(27 * frequency);//shortest month fef
                                continue;
                            case (int)repeatType.weekly:
                                if (day == (int)currentDate.DayOfWeek)
                                {
                                    t = mb.AddExpense(group, getWorkingDay(currentDate), name, desc, ammount, false, _curr, acc, accFrom, DateTime.MinValue, outc, goalID, remind);
                                    t.recID = recID;
                                    // 6 times the frequency plus the loop's day is 7 times the
                                    // frequency, so the next check lands on the same weekday.
                                    currentDate = currentDate.AddDays(6 * frequency);
                                }
                                continue;
                        }
                    }
                    // Other years are saved here. Changes to this instance are left for the
                    // caller's save.
                    if (save && mb.YEAR != YEAR) mb.save();
                }
            }

            saveMaster = true;

            if (historicID == 0)
            {
                // The rule is recorded only when it is new. Its currency amount is stored as 0.
                _recurrent r = new _recurrent(recID, name, desc, ammount, start, false, 0, end, _curr, 0, acc, group, type, param, onlyWork, accFrom,
                    DateTime.MinValue, false, goalID, remind);
                r.curr = _curr;
                recurrents.Add(r);
                return r;
            }

            return null;
        }

        private DateTime getWorkingDay(DateTime d)
        {
            // Steps back to the nearest day whose day-of-week number (0 for Sunday) does not
            // appear in Global.notWork. If that crosses into the previous month, it steps forward
            // from the original date instead. For example, with Saturday and Sunday in notWork, a
            // Saturday on the 1st first reaches Friday of the previous month, so the result is
            // Monday the 3rd.
            DateTime d1 = d;
            while (Global.notWork.IndexOf(((int)(d1.DayOfWeek)).ToString()) > -1)
                d1 = d1.AddDays(-1);
            if (d1.Month != d.Month)
            {
                d1 = d;
                while (Global.notWork.IndexOf(((int)(d1.DayOfWeek)).ToString()) > -1)
                    d1 = d1.AddDays(1);
            }

            return d1;
        }

        /// <summary>
        /// Returns null when the list has no month numbered MONTH.
        /// </summary>
        public _month currentMonth(bool outcome)
        {
            List<_month> data = (outcome) ? months : monthsIn;
            foreach (_month m in data)
                if (m.monthID == MONTH) return m;
            return null;
        }

        public _month getMonth(int month, bool outcome)
        {
            return _getMonth(month, (outcome) ? months : monthsIn);
        }

        /// <summary>
        /// January of another year maps to 13 and December of another year maps to 0, matching the
        /// boundary months. Other months of another year keep their own number and so resolve to
        /// this year's month.
        /// </summary>
        public _month getMonth(DateTime date, bool outcome)
        {
            int month = date.Month;
            if (month == 1 || month == 12)
            {
                if (date.Year != YEAR)
                {
                    month = (month == 1) ? 13 : 0;
                }
            }
            return _getMonth(month, (outcome) ? months : monthsIn);
        }

        /// <summary>
        /// Linear search by monthID. Returns null if no month has that number.
        /// </summary>
        private _month _getMonth(int month, List<_month> set)
        {
            foreach (_month m in set)
                if (m.monthID == month) return m;
            return null;
        }

        public _month getMonth_transfers(int month)
        {
            return _getMonth(month, transfers);
        }

        /// <summary>
        /// Uses the same year mapping as getMonth(DateTime), applied to the transfer list.
        /// </summary>
        public _month getMonth_transfers(DateTime date)
        {
            int month = date.Month;
            if (month == 1 || month == 12)
            {
                if (date.Year != YEAR)
                {
                    month = (month == 1) ? 13 : 0;
                }
            }
            return _getMonth(month, transfers);
        }
        ///<summary>
        ///Група приходи или разходи
        ///</summary>
        public void AddGroup(_groupMaster._group g)
        {
            // An ID of -1 marks a new group that takes the next GROUPID.
            if (g.ID == -1)
            {
                GROUPID++;
                g.ID = GROUPID;
                // Only a new ID changes master.xml (its group counter). A group given its ID, as
                // AddExpense gives it in a year loaded without master data, leaves master.xml alone.
                saveMaster = true;
            }
            // Groups at or after the new position move down by one. For example, orders 1, 2, 3
            // with a new group at 2 become 1, 3, 4.
            for (int x = 0; x < groupMaster.groups.Count; x++)
            {
                if (groupMaster.groups[x].order >= g.order)
                    groupMaster.groups[x].order++;
            }
            groupMaster.groups.Add(g);
            groupMaster.sort();

            // Yearly groups get no monthly budget entries in this year.
            if (!g.yearly)
            {
                if (g.outc)
                    foreach (_month m in months) m.ensureHasBudget(g.ID, g.budget);
                else
                    foreach (_month m in monthsIn) m.ensureHasBudget(g.ID, g.budget);
            }
            // Background save of this year. It sets saving, so the later-year saves below wait for
            // it.
            save();
            //### save for remaining years

            List<torrofen> loop = new List<torrofen>(getYears(YEAR));
            foreach (torrofen mb in loop)
            {
                mb.groupMaster.groups.Add(g);

                if (g.outc)
                    foreach (_month m in mb.months) m.ensureHasBudget(g.ID, g.budget);
                else
                    foreach (_month m in mb.monthsIn) m.ensureHasBudget(g.ID, g.budget);
                mb.save();
            }
        }

        /// <summary>
        /// Removes the group's records only from months 1 to 12 of this year's outgoing and
        /// incoming lists. Transfers, boundary months and other years are untouched.
        /// </summary>
        public void deleteGroup(int ID)
        {
            //mark to delete
            for (int m = 1; m <= 12; m++)
            {
                // The filtered records go into a new list that replaces the month's list.
                List<_transac> n = new List<_transac>();
                _month mt = getMonth(m, true);
                n.AddRange(mt.transac.Where(x => (x.groupID != ID)));
                mt.transac = n;

                n = new List<_transac>();
                mt = getMonth(m, false);
                n.AddRange(mt.transac.Where(x => (x.groupID != ID)));
                mt.transac = n;
            }

            groupMaster.groups.Remove(groupMaster.getGroupByID(ID));
            // Rules of the group are dropped from the rule list. Their already generated records
            // in this year were removed above.
            recurrents.RemoveAll(x => x.groupID == ID);
            saveMaster = true;
            // Written synchronously, and with master.xml because saveMaster is set.
            save_TR();

        }

        public void AddAccount(_account a)
        {
            // Any ID already on the account is replaced by the next ACCID.
            ACCID++;
            a.ID = ACCID;
            accounts.Add(a);
            saveMaster = true;
            save_TR();
        }

        public void AddCurrency(_currency a)
        {
            // Keyed by name, so adding an existing currency throws before anything is saved.
            currencies.Add(a.name, a);
            saveMaster = true;
            save_TR();
        }

        public void editGroup(int group, bool doFuture, string name, string desc, int budget, bool year, bool Fixed,
            int icon, int sort)
        {
            _groupMaster._group g = groupMaster.getGroupByID(group);
            // The current month of the group's own direction (outgoing or incoming) holds the
            // budget that is edited.
            _month m = currentMonth(g.outc);

            // A non-yearly group changes only this month's budget entry. A yearly group changes
            // its default budget. A budget of 0 is stored as NaN.
            if (!year)
            {
                m.ensureHasBudget(group, budget);
                var gr = m.budgets.Single(x => x.groupid == group);
                gr.budget = (budget == 0) ? double.NaN : budget;
            }
            else g.budget = budget;

            g.name = name;
            g.description = desc;
            g.yearly = year;
            g.Fixed = Fixed;
            g.icon = icon;
            // edit for all future
            if (doFuture)
            {
                // For future months the group's default budget is also replaced, with 0 stored as
                // NaN.
                g.budget = (budget == 0) ? double.NaN : budget;
                List<torrofen> loop = new List<torrofen>(getYears(YEAR));
                loop.Add(this);
                foreach (torrofen mb in loop)
                {
                    foreach (_month mo in mb.months)
                    {
                        // This year's months from MONTH on, including month 13, and every month of
                        // later years get the new budget. Months without an entry for the group
                        // are left alone.
                        if (mo.monthID >= MONTH || mb.YEAR > YEAR)
                        {
                            var gr = mo.budgets.FirstOrDefault(x => x.groupid == group);
                            if (gr != null) gr.budget = (budget == 0)
                                ? double.NaN : budget;
                        }
                    }

                    foreach (_month mo in mb.monthsIn)
                    {
                        if (mo.monthID >= MONTH || mb.YEAR > YEAR)
                        {
                            var gr = mo.budgets.FirstOrDefault(x => x.groupid == group);
                            if (gr != null) gr.budget = (budget == 0)
                                ? double.NaN : budget;
                        }
                    }

                    // This instance is saved here too. The save() at the end waits for that save
                    // to finish.
                    mb.save();
                }
            }

            // change order
            if (g.order != sort)
            {
                // The two groups swap positions. For example, moving a group from order 5 to order
                // 2 gives the group that held 2 the order 5.
                for (int x = 0; x < groupMaster.groups.Count; x++)
                {
                    if (groupMaster.groups[x].order == sort) groupMaster.groups[x].order = g.order;
                }
                g.order = sort;
                groupMaster.sort();
            }

            save();
        }

        /// <summary>
        /// Uses only the current outgoing month. The results are added to the ref arguments rather
        /// than assigned, so callers can sum over several instances.
        /// </summary>
        public double getTotalBalanceOUT(ref double totalBudget, ref double notCommited)
        {
            double totalbal = 0;
            double notcom = 0;


            _month month = currentMonth(true);
            totalbal += month.getMonthBalance(ref notcom);
            notCommited += notcom;


            totalBudget += month.getBudget();

            return totalbal;
        }

        /// <summary>
        /// Each non-goal account starts from its stored balance. Committed records with
        /// effectiveDate on or after the account's updated date are then applied: outgoing ones
        /// subtract, incoming ones add, transfers to the account add and transfers from it
        /// subtract. The result goes to balanceEst and balance is left unchanged.
        /// </summary>
        public void CalculateBalances(bool wGoals)
        {
            double bal = 0;
            List<_transac> trans;
            //account balance calculation via iterating the transactions
            foreach (_account acc in accounts)
            {
                if (acc.type != (int)accType.goal)
                {
                    bal = acc.balance;
                    foreach (_month m in months)
                    {
                        trans = m.transac.Where(x => ((x.acc == acc.ID) && (x.effectiveDate >= acc.updated) && x.commited))
                            .ToList();
                        foreach (_transac t in trans)
                        {
                            // processTC gets the record's amount, currency amount and currency,
                            // and the value it returns is what is applied.
                            bal -= acc.processTC(t.amount, t.currAmt, t.curr);
                        }
                    }
                    foreach (_month m in monthsIn)
                    {
                        trans = m.transac.Where(x => ((x.acc == acc.ID) && (x.effectiveDate >= acc.updated) && x.commited))
                            .ToList();
                        foreach (_transac t in trans)
                        {
                            bal += acc.processTC(t.amount, t.currAmt, t.curr);
                        }
                    }
                    foreach (_month m in transfers)
                    {
                        trans = m.transac.Where(x => ((x.acc == acc.ID) && (x.effectiveDate >= acc.updated) && x.commited))
                            .ToList();
                        double transamm = 0;
                        foreach (_transac t in trans)
                        {
                            transamm = acc.processTC(t.amount, t.currAmt, t.curr);
                            bal += transamm;
                        }
                        trans = m.transac.Where(x => ((x.accFrom == acc.ID) && (x.effectiveDate >= acc.updated) && x.commited))
                            .ToList();
                        foreach (_transac t in trans)
                        {
                            transamm = acc.processTC(t.amount, t.currAmt, t.curr);
                            bal -= transamm;
                        }
                    }
                    acc.balanceEst = bal;
                }
                else
                {
                    //calculating current state of goals
                    if (wGoals)
                        acc.getGoalTransacs(0);
                }
            }
        }

        /// <summary>
        /// Counts only months 1 to 12, so boundary months from neighbouring years are left out.
        /// Uncommitted amounts are returned separately, and notspent is overwritten rather than
        /// added to.
        /// </summary>
        public double getAnualSpent(int group, ref double notspent)
        {
            double spent = 0;
            //notspent warning if something wasn't commited
            double _notSpent = 0;

            foreach (_month m in months)
            {
                if (m.monthID > 0 && m.monthID < 13)
                    foreach (_transac t in m.transac)
                    {
                        if (t.groupID == group)
                        {
                            if (t.commited)
                                spent += t.amount;
                            else
                                _notSpent += t.amount;
                        }
                    }
            }

            notspent = _notSpent;
            return spent;
        }

        /// <summary>
        /// Does the same as getAnualSpent for incoming groups.
        /// </summary>
        public double getAnualIn(int group, ref double notspent)
        {
            double income = 0;
            //notspent warning if something wasn't commited
            double _notSpent = 0;

            foreach (_month m in monthsIn)
            {
                if (m.monthID > 0 && m.monthID < 13)
                    foreach (_transac t in m.transac)
                    {
                        if (t.groupID == group)
                        {
                            if (t.commited)
                                income += t.amount;
                            else
                                _notSpent += t.amount;
                        }
                    }
            }

            notspent = _notSpent;
            return income;
        }

        public void calcMontlyBudgets()
        {
            _month current = currentMonth(true);
            _month currentIn = currentMonth(false);

            foreach (_groupMaster._group g in groupMaster.groups)
            {
                // When the current month of the group's direction exists, getGroupBudget also
                // fills the group's spent and notspent. Otherwise totalBudget falls back to the
                // default budget and spent and notspent keep their old values.
                g.totalBudget = (((g.outc) ? current : currentIn) == null) ? g.budget :
                    ((g.outc) ? current : currentIn).getGroupBudget(g.ID, ref g.spent, ref g.notspent);
            }
        }
        //########## save block
        public void save()
        {
            // Only one background save runs at a time. A call made while one runs waits for it to
            // end, so the changes made since still reach the file.
            while (saving) Thread.Sleep(100);
            saving = true;
            new Thread(new ThreadStart(save_TR)).Start();
        }

        private void save_TR()
        {

            // Balances are recalculated only when this instance has the same YEAR as Global.mybud.
            if (YEAR == Global.mybud.YEAR)
            {
                CalculateBalances(true);
            }
            // Numbers and dates are always written in en-US, whatever the thread culture is, which
            // matches the culture the constructor reads under.
            System.Globalization.CultureInfo cul = new System.Globalization.CultureInfo("en-US");
            XElement nbud = new XElement("year");
            // yrr must stay the first attribute of the first child of year, because the
            // constructor reads YEAR from it.
            XElement mths = new XElement("months", new XAttribute("yrr", this.YEAR.ToString()));
            XElement grps = new XElement("groups");
            XElement vars = new XElement("vars");

            // Only months 1 to 12 are written. Boundary months 0 and 13 come from other files and
            // are never stored here.
            for (int m = 1; m <= 12; m++)
            {
                _month tmh = getMonth(m, true);
                // The saved attribute is taken from the outgoing month.
                XElement newMonth = new XElement("mth", new XAttribute("num", m.ToString()), new XAttribute("saved", tmh.saved.ToString()));

                XElement xgroup = null;
                //::OUTCOME::
                if (groupMaster.groups != null) foreach (_groupMaster._group g in groupMaster.groups)
                    {
                        // tmh is switched to the month whose direction matches the group when its
                        // isIncome flag equals g.outc.
                        if (g.outc == tmh.isIncome) tmh = getMonth(m, g.outc);
                        // One grp element is written per group and month, even when it has no
                        // records. bdg is added only when the month has a budget entry.
                        xgroup = new XElement("grp",
                                new XAttribute("ID", g.ID.ToString()));
                        var budg = tmh.budgets.SingleOrDefault(x => x.groupid == g.ID);
                        if (budg != null)
                            xgroup.Add(new XAttribute("bdg", budg.budget.ToString(cul)));


                        newMonth.Add(xgroup);

                        List<_transac> trans = tmh.transac.Where(x => x.groupID == g.ID).ToList();
                        trans.ForEach(delegate(_transac t)
                        {
                            xgroup.Add(new XElement("tra",
                            new XAttribute("ID", t.ID),
                                new XAttribute("rec", t.recID),
                                new XAttribute("acc", t.acc),
                                new XAttribute("nam", t.name),
                                new XAttribute("dsc", t.descrip),
                                new XAttribute("dat", t.Date.ToString(cul)),
                                new XAttribute("amt", t.amount.ToString(cul)),
                                new XAttribute("cam", t.currAmt.ToString(cul)),
                                (t.curr == null) ? null : new XAttribute("cur", t.curr),
                                new XAttribute("com", t.commited),
                                new XAttribute("acf", t.accFrom),
                                new XAttribute("cdt", t.comDate.ToString(cul)),
                                new XAttribute("rcn", t.recons),
                                new XAttribute("gol", t.goalID),
                                new XAttribute("rem", t.remind)
                            ));
                        });

                        // Group definitions are written once, on the December pass, into the
                        // year's groups element.
                        if (m == 12)
                            grps.Add(new XElement("grp",
                                new XAttribute("ID", g.ID),
                                new XAttribute("nam", g.name),
                                new XAttribute("dsc", g.description),
                                new XAttribute("bdg", g.budget.ToString(cul)),
                                new XAttribute("fix", g.Fixed),
                                new XAttribute("yrl", g.yearly),
                                new XAttribute("out", g.outc),
                                new XAttribute("ord", g.order),
                                new XAttribute("icn", g.icon)
                            ));
                    }

                //####### transfers
                tmh = getMonth_transfers(m);
                // Transfers are stored under a grp with ID 0, which the constructor loads back
                // into the transfer list.
                if (tmh != null)
                {
                    xgroup = new XElement("grp", new XAttribute("ID", 0));

                    newMonth.Add(xgroup);

                    List<_transac> trans = tmh.transac;
                    trans.ForEach(delegate(_transac t)
                    {
                        xgroup.Add(new XElement("tra",
                        new XAttribute("ID", t.ID),
                            new XAttribute("rec", t.recID),
                            new XAttribute("acc", t.acc),
                            new XAttribute("nam", t.name),
                            new XAttribute("dsc", t.descrip),
                            new XAttribute("dat", t.Date.ToString(cul)),
                            new XAttribute("amt", t.amount.ToString(cul)),
                            new XAttribute("cam", t.currAmt.ToString(cul)),
                            (t.curr == null) ? null : new XAttribute("cur", t.curr),
                            new XAttribute("com", t.commited),
                            new XAttribute("acf", t.accFrom),
                            new XAttribute("cdt", t.comDate.ToString(cul)),
                                new XAttribute("rcn", t.recons),
                                new XAttribute("gol", t.goalID),
                                new XAttribute("rem", t.remind)
                        ));
                    });
                }

                mths.Add(newMonth);
            }

            vars.Add(new XElement("trnum", TRANSID.ToString()));

            //compose yearly file
            nbud.Add(mths, grps, vars);
            XDocument xdoc = new XDocument(nbud);
            //writing the year file
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create replaces the whole year file with the document built above.
            IsolatedStorageFileStream file = new IsolatedStorageFileStream("torrofen" + YEAR + ".xml", FileMode.Create, isoStore);
            xdoc.Save(file);
            file.Close();

            if (saveMaster)
            {
                nbud = new XElement("master");
                XElement recur = new XElement("recur");
                XElement funds = new XElement("funds");
                XElement rates = new XElement("rates");
                vars = new XElement("vars");

                // Rules, accounts, rates and counters are written with the same attribute names
                // the constructor reads.
                foreach (_recurrent r in recurrents)
                {
                    recur.Add(new XElement("tra",
                        new XAttribute("ID", r.ID),
                        new XAttribute("ptn", r.type),
                        new XAttribute("wdy", r.workDays),
                        new XAttribute("par", r.param),
                        new XAttribute("acc", r.acc),
                        new XAttribute("nam", r.name),
                        new XAttribute("dsc", r.descrip),
                        new XAttribute("dat", r.Date.ToString(cul)),
                        new XAttribute("end", r.end.ToString(cul)),
                        new XAttribute("amt", r.amount.ToString(cul)),
                        new XAttribute("cam", r.currAmt.ToString(cul)),
                        (r.curr == null) ? null : new XAttribute("cur", r.curr),
                        new XAttribute("grp", r.groupID),
                        new XAttribute("acf", r.accFrom),
                        new XAttribute("gol", r.goalID),
                        new XAttribute("rem", r.remind)
                    ));
                }
                foreach (_account a in accounts)
                {
                    funds.Add(new XElement("acc", new XAttribute("ID", a.ID),
                        new XAttribute("typ", a.type),
                        new XAttribute("cur", (a.curr == null) ? "" : a.curr),
                        new XAttribute("nam", a.name),
                        new XAttribute("bal", a.balance.ToString(cul)),
                        new XAttribute("bst", a.balanceEst.ToString(cul)),
                        new XAttribute("upd", a.updated.ToString(cul)),
                        new XAttribute("dsc", a.descrip),
                        new XAttribute("icn", a.iconID),
                        new XAttribute("ctf", a.cutoff),
                        new XAttribute("pin", a.pinned),
                        new XAttribute("stm", a.statement)));
                }
                foreach (_currency a in currencies.Values)
                {
                    rates.Add(new XElement("cur", new XAttribute("ID", a.name),
                        new XAttribute("rte", a.rate.ToString(cul)),
                        new XAttribute("upd", a.updated.ToString(cul))));
                }

                vars.Add(new XElement("grnum", GROUPID),
                    new XElement("recnum", RECID),
                    new XElement("accnum", ACCID));

                nbud.Add(recur, funds, rates, vars);
                xdoc = new XDocument(nbud);

                //writing the master file
                file = new IsolatedStorageFileStream("master.xml", FileMode.Create, isoStore);
                xdoc.Save(file);
                file.Close();
                //restart that ish
                saveMaster = false;
            }



            // Cleared even when save_TR was called directly rather than through save.
            saving = false;

            // Every finished save sets the dobackup setting to "1".
            App.settings.setSetting("dobackup", "1");
        }

        /// <summary>
        /// Date, end, type, param and workDays of the rule are unchanged. Only the fields set below
        /// change on the rule and on its generated records.
        /// </summary>
        internal void editRecurrence(int ID, string name, int acc, int accFrom, int groupID, double amount, string curr, string descrip, bool fromPast,
            int goalID, int remind)
        {
            // Single throws when no rule has this ID.
            _recurrent r = recurrents.Single(x => ID == x.ID);
            r.name = name;
            r.acc = acc;
            r.accFrom = accFrom;
            r.groupID = groupID;
            r.amount = amount;
            r.curr = curr;
            r.descrip = descrip;
            r.goalID = goalID;
            r.remind = remind;

            DateTime date = DateTime.Now;
            List<torrofen> loop = new List<torrofen>(getYears(0));
            loop.Add(this);
            foreach (torrofen mb in loop)
            {
                foreach (_month l in mb.months)
                {
                    // Only uncommitted records of the rule are changed: those dated from now on,
                    // or all of them when fromPast is set. remind is not copied to the records.
                    l.transac.Where(tr => (tr.recID == ID && !tr.commited && (tr.Date >= date || fromPast)))
                                    .ToList()
                                    .ForEach(delegate(_transac a)
                                    {
                                        a.name = name;
                                        a.acc = acc;
                                        a.accFrom = accFrom;
                                        a.groupID = groupID;
                                        a.amount = amount;
                                        a.curr = curr;
                                        a.descrip = descrip;
                                        a.goalID = goalID;
                                    });
                }
                foreach (_month l in mb.monthsIn)
                {
                    l.transac.Where(tr => (tr.recID == ID && !tr.commited && (tr.Date >= date || fromPast)))
                                    .ToList()
                                    .ForEach(delegate(_transac a)
                                    {
                                        a.name = name;
                                        a.acc = acc;
                                        a.accFrom = accFrom;
                                        a.groupID = groupID;
                                        a.amount = amount;
                                        a.curr = curr;
                                        a.descrip = descrip;
                                        a.goalID = goalID;
                                    });
                }
                foreach (_month l in mb.transfers)
                {
                    l.transac.Where(tr => (tr.recID == ID && !tr.commited && (tr.Date >= date || fromPast)))
                                    .ToList()
                                    .ForEach(delegate(_transac a)
                                    {
                                        a.name = name;
                                        a.acc = acc;
                                        a.accFrom = accFrom;
                                        a.groupID = groupID;
                                        a.amount = amount;
                                        a.curr = curr;
                                        a.descrip = descrip;
                                        a.goalID = goalID;
                                    });
                }

                // Other years are saved here. This instance and master.xml are saved only on the
                // caller's next save, with saveMaster set below.
                if (mb.YEAR != YEAR)
                    mb.save();
            }

            saveMaster = true;
        }

        public double getCurrencyRate(string curr)
        {
            // An unknown currency throws KeyNotFoundException.
            return currencies[curr].rate;
        }

        internal void resetRecurrence(DateTime end, int type, int param, bool workDays, _transac t, bool removeAll)
        {
            // The old rule and its instances go first. The rule is then created again with a new
            // ID, starting at t's date and using t's fields with the new end and pattern.
            cleanRecurrences(t.recID, removeAll);
            addRecurrence(t.Date, end, type, param, t.groupID, t.name, t.descrip, t.amount, workDays, t.curr, t.acc, t.accFrom, 0,
                t.goalID, t.remind);
        }

        /// <summary>
        /// True when no instance in this year (outgoing, incoming or transfer) is committed. Other
        /// years are not checked.
        /// </summary>
        public bool RecurrenceIsVirgin(int ID)
        {
            int i = 0;
            // Outgoing months are counted first. The incoming and transfer lists are scanned only
            // if nothing committed was found there.
            foreach (_month m in months)
            {
                i += m.transac.Count(x => x.recID == ID && x.commited);
            }
            if (i == 0)
            {
                foreach (_month m in monthsIn.Concat(transfers))
                {
                    i += m.transac.Count(x => x.recID == ID && x.commited);
                }
            }

            return (i == 0);
        }

        /// <summary>
        /// Изтрива активните рекурентни трансакции и измества приключилите за предишен месец
        /// </summary>
        /// <param name="removeAll">Ignore past transactions as all will be ignored</param>
        public void cleanRecurrences(int recurID, bool removeAll)
        {
            // Every year file plus this instance is processed.
            List<torrofen> loop = new List<torrofen>(getYears(0));
            loop.Add(this);
            List<_transac> tmp;
            foreach (torrofen mb in loop)
            {
                //#### OUTC
                foreach (_month m in mb.months)
                {
                    //remove the last instance and move the past to it
                    if (m.transac.Count(x => (x.recID == recurID)) > 0)
                    {
                        tmp = new List<_transac>();
                        // Records of other rules are kept. Committed records of this rule are also
                        // kept unless removeAll is set.
                        tmp.AddRange(m.transac.Where(x => ((x.recID != recurID) || (x.commited && !removeAll))));
                        m.transac = tmp;

                        if (!removeAll)
                            m.transac.Where(x => (x.recID == recurID)).ToList().ForEach(t => t.recID = 0);
                    }
                }
                foreach (_month m in mb.monthsIn)
                {
                    //remove the last instance and move the past to it
                    if (m.transac.Count(x => (x.recID == recurID)) > 0)
                    {
                        tmp = new List<_transac>();
                        tmp.AddRange(m.transac.Where(x => ((x.recID != recurID) || (x.commited && !removeAll))));
                        m.transac = tmp;

                        if (!removeAll)
                            m.transac.Where(x => (x.recID == recurID)).ToList().ForEach(t => t.recID = 0);
                    }
                }
                foreach (_month m in mb.transfers)
                {
                    //remove the last instance and move the past to it
                    if (m.transac.Count(x => (x.recID == recurID)) > 0)
                    {
                        tmp = new List<_transac>();
                        tmp.AddRange(m.transac.Where(x => ((x.recID != recurID) || (x.commited && !removeAll))));
                        m.transac = tmp;

                        if (!removeAll)
                            m.transac.Where(x => (x.recID == recurID)).ToList().ForEach(t => t.recID = 0);
                    }
                }

                // Other years are saved here. This year and master.xml are written only by the
                // caller's next save.
                if (mb.YEAR != YEAR) mb.save();
            }


            // Removing a missing rule does nothing, because SingleOrDefault returns null and
            // Remove(null) finds nothing.
            recurrents.Remove(recurrents.SingleOrDefault(x => x.ID == recurID));

        }

        internal void deleteExpense(int ID)
        {
            _transac t = getTransaction(ID);
            if (t != null)
            {
                // The record's own month is tried first in the order outgoing, incoming,
                // transfers. Only if none of them holds it are months 1 to 12 scanned.
                int month = t.Date.Month;
                if (!getMonth(month, true).transac.Remove(t))
                {
                    if (!getMonth(month, false).transac.Remove(t))
                    {
                        if (!getMonth_transfers(month).transac.Remove(t))
                        {
                            for (int x = 1; x <= 12; x++)
                            {
                                if (getMonth(x, true).transac.Remove(t) ||
                                    getMonth(x, false).transac.Remove(t)) break;
                                else getMonth_transfers(x).transac.Remove(t);
                            }
                        }
                    }
                }
            }
            // The year is saved whether or not a record was found.
            save();
        }

        public double safeToday(DateTime day, int group, out string name)
        {
            name = "";
            // Group 0 and unknown groups return -1.
            if (group == 0) return -1;

            var grp = groupMaster.getGroupByID(group);
            if (grp != null)
            {
                // Uses totalBudget, spent and notspent as last set by calcMontlyBudgets. The
                // remainder is divided by the days left after day. For example, 100 left on day 20
                // of a 30-day month gives 10 per day. On the last day the result is 0.
                double remaining = grp.totalBudget - grp.spent - grp.notspent;
                int days = DateTime.DaysInMonth(day.Year, day.Month) - day.Day;
                name = grp.name;
                return (days == 0) ? 0 : (remaining / days);
            }

            return -1;
        }
        public void calcTrends(DateTime day)
        {
            // The lookback is the days since Global.firstDay, capped at 20. With fewer than 10
            // days of history nothing is computed.
            int days = (int)(DateTime.Today - Global.firstDay).TotalDays;
            days = Math.Min(20, days);

            if (days < 10) return;

            DateTime start = day.AddDays(-1 * days);
            // Day minus the lookback can fall in the previous month, including December of the
            // previous year, which maps to month 0.
            _month m = getMonth(start, true);
            if (m != null) 
            {
                double sum = 0;
                // Only non-fixed outgoing groups get a trend.
                groupMaster.groups.Where(x => (x.outc && !x.Fixed)).ToList().ForEach(delegate (_groupMaster._group x)
                {
                    sum = 0;
                    List<_transac> trans = m.transac.Where(y => (y.groupID == x.ID && y.effectiveDate >= start)).ToList();
                    // When the window spans two months, records from the current month are added
                    // to those from the start's month.
                    if (day.Month > start.Month) trans.AddRange(currentMonth(true).transac.Where(y => (y.groupID == x.ID && y.effectiveDate >= start))); 
                    trans.ForEach(delegate(_transac y)
                        {
                            // Each record is repeated every lookback-length step for as long as
                            // the shifted date stays in day's month. For example, with a 20-day
                            // lookback, a record on the 25th of the previous month adds its amount
                            // once for the 14th or 15th of the current month. A record on the 5th
                            // adds once for the 25th.
                            for (int j = days; y.effectiveDate.AddDays(j).Month == day.Month; j += days)
                            {
                                sum += y.amount;
                            }
                        });

                    // The trend is never below what the group already has spent or pending this
                    // month.
                    x.trend = Math.Max(sum, x.spent + x.notspent);
                });
            }
        }
    }
}
