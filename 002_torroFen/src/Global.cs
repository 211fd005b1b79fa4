/*
 * Keeps the app's shared budget state: the active torrofen budget, the month being viewed,
 * currency formats and user settings. setMain must run first, since it creates mybud, which
 * LoadSettings and moveMonth then use. moveMonth either changes the month inside the loaded year
 * or loads another year's budget and raises onYearChanged.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using torroFen.locals;
using torroFen;
using System.Linq;
using System.Globalization;

namespace torroFen
{
    public static class Global
    {
		public delegate void yearChanged(int newYear);
		public static event yearChanged onYearChanged;
        public static int monthcursor = 0; //state of month cursor (<= current month)

        public static torrofen mybud;
        public static DateTime firstDay;
        public static string shortCurr = "c0";
        public static string longCurr = "C";
        public static string CURR = "USD";
        public static int safeTodayGroup = 1;
        public static string notWork = "06";
        public static int daysUpcom = 5;
        public static string dot;
    

        public static   void setMain(int year, string curr)
        {
            if (monthcursor == 0)
                monthcursor = DateTime.Today.Month; 
            CURR = curr;
            // The decimal separator is taken from how the culture formats 0.5: "0.5" gives ".",
            // "0,5" gives ",".
            dot = 0.5.ToString(new CultureInfo(App.CULTURE)).Substring(1,1);
            mybud = new torrofen(monthcursor, year, true);
        }
        public static void LoadSettings(string safeToday, string _notWork, string _daysUpcom)
        {
            if (safeToday != null)
                safeTodayGroup = Convert.ToInt16(safeToday);
            if (_notWork != null)
                notWork = _notWork;
            if (_daysUpcom != null)
                daysUpcom = Convert.ToInt16(_daysUpcom);
            // Budgets, trends and balances are recalculated here because the settings just read
            // can change their results.
            mybud.calcMontlyBudgets();
            mybud.calcTrends(DateTime.Today);
            mybud.CalculateBalances(false);
        }

        public static void moveMonth(int toMonth, int Year) //apply filters for wich months to display
        {
			// A target year equal to the loaded one becomes 0, so it is handled as a move within
			// the current year.
			if(Year==mybud.YEAR) Year=0;
			switch(toMonth)
			{
				case 0:  // goto Gennaio
					break;
				case 13:  // goto Dicembre
					break;
				default:
					if(Year==0)
					{
						mybud.MONTH = Math.Min(12, Math.Max(1,toMonth));
						mybud.calcMontlyBudgets();
						monthcursor  = mybud.MONTH;
						return;
					}
					break;
			}
			//change year or previous/next
			bool doit = true;
			// Month 0 with no year means the previous year and 13 the next; for example, YEAR 2020
			// and toMonth 13 gives toyear 2021.
			int toyear = Year!=0 ? Year : mybud.YEAR+(toMonth==0 ? -1 : 1);
			IsolatedStorageFile _directory = IsolatedStorageFile.GetUserStoreForApplication(); 
			if (!_directory.FileExists("torrofen" + toyear + ".xml"))
			{
                doit = MessageBox.Show(AppResources.noDBcreate,
                            string.Format(AppResources.noDB,toyear) ,
                            MessageBoxButton.OKCancel) == MessageBoxResult.OK;
                
			}
			if(doit)
			{
				// The new year opens on December when going back and on January when going
				// forward.
				mybud.MONTH = Year==0 ? (toMonth==0?12:1) : toMonth;
				mybud = new torrofen(mybud.MONTH, toyear, true);
				onYearChanged(toyear);  //notify YEAR changed
			}
			else
				mybud.MONTH = Math.Min(12, Math.Max(1,toMonth));
			mybud.calcMontlyBudgets();
			monthcursor  = mybud.MONTH;
        }
    }
	public class _currency
	{
		public string name;
		public string descrip;
		public DateTime updated;
		public double rate;
		public _currency(string _name, double _rate, DateTime _updated, string _descrip)
		{
			name = _name;
			descrip = _descrip;
			rate = _rate;
			updated = _updated;
		}
	}
}
