/*
 * Holds the in-memory money records: _transac is one entry, _recurrent adds schedule fields to it,
 * and _month keeps one month's entries plus per-group budget overrides. A month is built from an
 * XML element with empty lists, then filled through loadTransac for stored entries or newTransac
 * for new ones. In newTransac the curr setter converts a foreign amount into Global.CURR using the
 * rate from Global.mybud. Balance and budget queries walk the month's transac list, splitting
 * committed from uncommitted amounts. When the month has no override for a group, they fall back
 * to that group's settings in Global.mybud.groupMaster.
 */
namespace torroFen {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using torroFen.ws;

    public class _transac {
        public string name;
        public string descrip;
        public double amount;
        public DateTime Date;
        public DateTime comDate;
        public bool commited;
        private string _curr;
        private double _currAmt;
        public int ID, recID, acc, accFrom, groupID;
        public bool recons;
        public int goalID, remind;

        /// <summary>
        /// Setting a currency other than Global.CURR moves the current amount into currAmt and
        /// replaces amount with amount divided by that currency's rate, rounded to 2 places; e.g.
        /// amount 100 at rate 4 becomes 25, with currAmt 100. An empty value or Global.CURR clears
        /// curr and sets currAmt to 0. Each set divides whatever amount holds at that moment, so
        /// amount must already hold the foreign value.
        /// </summary>
        public string curr {
            set {
                _curr = value;
                if (value == "" || Global.CURR == value)
                    _curr = null;

                if (_curr != null) {
                    _currAmt = amount;
                    amount = Math.Round(amount / Global.mybud.getCurrencyRate(_curr), 2);
                } else
                    _currAmt = 0;
            }
            get { return _curr; }
        }
        
        public double currAmt {
            get { return _currAmt; }
        }

        /// <summary>
        /// Uncommitted entries are placed by their planned Date, committed ones by comDate.
        /// </summary>
        public DateTime effectiveDate {
            get {
                if (!commited)
                    return Date;
                else
                    return comDate;
            }
        }

        public _transac(int _ID, string _name, string _descrip, double _amount, DateTime time, bool _commited,
            int _recID, string _curr, double _currAmt, int _acc, int _group, int _accFrom, DateTime _comDate, bool _recons, int _goalID, int _remind) {
            ID = _ID;
            name = _name;
            descrip = _descrip;
            amount = _amount;
            this.Date = time;
            commited = _commited;
            recID = _recID;
            // Unlike the curr setter, the constructor stores curr and currAmt as given with no
            // conversion, so _amount must already be in Global.CURR; an empty currency becomes
            // null.
            this._curr = (_curr == "" ? null : _curr);
            this._currAmt = _currAmt;
            acc = _acc;
            accFrom = _accFrom;
            groupID = _group;
            comDate = _comDate;
            recons = _recons;
            goalID = _goalID;
            remind = _remind;
        }
    }

    public class _recurrent : _transac {
        public DateTime end;
        public int type;
        public bool workDays;
        public int param;

        public _recurrent(int _ID, string _name, string _descrip, double _amount, DateTime time, bool _commited,
            int _recID, DateTime _end, string _curr, double _currAmt, int _acc, int _group, int _type, int _param,
            bool _wdays, int _accFrom, DateTime _comDate, bool _recons, int _goalID, int _remind)
            : base(_ID, _name, _descrip, _amount, time, _commited, _recID, _curr, _currAmt, _acc, _group, _accFrom, _comDate, _recons, _goalID, _remind) {
            end = _end;
            type = _type;
            param = _param;
            workDays = _wdays;
        }
    }

    public class _month {
        public int monthID;
        public bool isIncome, healthy;
        public double saved;
        public List<_transac> transac;
        public List<_budgets> budgets;

        public class _budgets {
            public int groupid;
            public double budget;

            public _budgets(int _group, double _budget) {
                groupid = _group;
                budget = _budget;
            }
        } 
        
        public _month(int month, bool _isIncome) {
            monthID = month;
            isIncome = _isIncome;
            transac = new List<_transac>();
            budgets = new List<_budgets>();
        }
        /// <summary>
        /// Only the month number ("num") and the optional "saved" attribute are read here;
        /// transactions and budgets start empty and are added later through loadTransac and
        /// addGroupBudget.
        /// </summary>
        public _month(XElement el, bool isIncome) {
            monthID = Convert.ToInt32(el.Attribute("num").Value);
            if (el.Attribute("saved") != null)
                saved = Convert.ToDouble(el.Attribute("saved").Value);
            this.isIncome = isIncome;

            transac = new List<_transac>();
            budgets = new List<_budgets>();
        }

        public void addGroupBudget(int group, String budget) {
            budgets.Add(new _budgets(group, Convert.ToDouble(budget)));
        }

        /// <summary>
        /// Sums getGroupBudget over every group whose outc flag differs from isIncome; the spent
        /// figures it returns through ref are discarded.
        /// </summary>
        public double getBudget() {
            double bud = 0, spent = 0, notSpent = 0;
            foreach (_groupMaster._group t in Global.mybud.groupMaster.groups)
                if (t.outc != isIncome)
                    bud += getGroupBudget(t.ID, ref spent, ref notSpent);
            return bud;
        }

        /// <summary>
        /// Adds a budget override only when the month has none for this group, and returns true
        /// only in that case.
        /// </summary>
        public bool ensureHasBudget(int group, double budget) {
            if (budgets.Count((x) => x.groupid == group) == 0) {
                budgets.Add(new _budgets(group, budget));
                return true;
            }
            return false;
        }
        /// <summary>
        /// spent and notSpent are always set to the group's committed and pending totals before a
        /// budget is chosen. The first matching override wins. Otherwise a yearly group returns
        /// spent plus notSpent (40 committed and 10 pending give 50), and any other group returns
        /// its own budget.
        /// </summary>
        public double getGroupBudget(int group, ref double spent, ref double notSpent) {
            spent = getGroupBalance(ref notSpent, group); 
            foreach (_budgets G in budgets) 
                if (G.groupid == group) 
                    return G.budget; 
            var grp = Global.mybud.groupMaster.getGroupByID(group);
            if (grp.yearly)
                return spent + notSpent;
            return grp.budget;
        }

        public void loadTransac(XElement X, int group) {
            // The attributes ID, nam, dsc, amt, dat, com, rec and acc are read without a null
            // check, so a missing one throws. Optional ones default to acf 0, cdt
            // DateTime.MinValue, rcn false, gol 0 and rem -1. The amount is stored without
            // currency conversion.
            transac.Add(new _transac((int)X.Attribute("ID"), X.Attribute("nam").Value, X.Attribute("dsc").Value,
                (double)X.Attribute("amt"), (DateTime)X.Attribute("dat"), (bool)X.Attribute("com"), (int)X.Attribute("rec"),
                X.Attribute("cur") == null ? null : X.Attribute("cur").Value,
                X.Attribute("cam") == null ? 0 : (double)X.Attribute("cam"),
                (int)X.Attribute("acc"), group, X.Attribute("acf") == null ? 0 : (int)X.Attribute("acf"),
                X.Attribute("cdt") == null ? DateTime.MinValue : (DateTime)X.Attribute("cdt"), (X.Attribute("rcn") != null && (bool)X.Attribute("rcn")),
                X.Attribute("gol") == null ? 0 : (int)X.Attribute("gol"),
                X.Attribute("rem") == null ? -1 : (int)X.Attribute("rem")));
        }

        public _transac newTransac(int ID, DateTime date, string name, string descrip, double amount, bool commited, string curr,
            int acc, int group, int accFrom, DateTime comDate, int goalID, int remind) {
            // curr is set in the object initializer, which runs after the constructor has stored
            // amount, so the setter converts that amount.
            var x = new _transac(ID, name, descrip, amount, date, commited, 0, null, 0, acc, group, accFrom, comDate, false, goalID, remind) { curr = curr };
            transac.Add(x);
            return x;
        }

        /// <summary>
        /// Returns the committed total and writes the pending total into notCommited; an empty
        /// month yields 0 for both.
        /// </summary>
        public double getMonthBalance(ref double notCommited) {
            double amt = 0;
            notCommited = 0;
            foreach (_transac T in transac) {
                if (T.commited)
                    amt += T.amount;
                else
                    notCommited += T.amount;
            }
            return amt;
        }

        private double getGroupBalance(ref double notCommited, int group) {
            double amt = 0; notCommited = 0;
            foreach (_transac t in transac)
                if (t.groupID == group) {
                    if (t.commited) amt += t.amount;
                    else notCommited += t.amount;
                }
            return amt;
        }

        public void sort() {
            // Comparing t2 with t1 orders the list by Date, newest first.
            transac.Sort(delegate(_transac t1, _transac t2) {
                return t2.Date.CompareTo(t1.Date);
            });
        }

        private static Comparison<_transac> cy;

        internal List<_transac> getPendings(DateTime focal) {
            // An entry is pending when it is uncommitted and either falls before focal plus
            // min(15, Global.daysUpcom) days, or has a reminder set (remind not -1) whatever its
            // date. For example, daysUpcom 30 still gives a 15-day window.
            return transac.Where((x) => !x.commited && (x.Date < focal.AddDays(Math.Min(15, Global.daysUpcom)) || x.remind != -1)).ToList();
        }
    }
}
