/*
 * Models one account and derives its pending activity and small charts from the global budget
 * Global.mybud. getTransactions gathers the account's expense, income and transfer entries month
 * by month, converts each amount into the account's currency with processTC and signs it from the
 * account's side. noFunds, cardAnalize and the two cash charts all consume that date-sorted list,
 * while getGoalTransacs and goalChart do the same for goal accounts by matching goalID instead of
 * acc. getGoalTransacs also overwrites balanceEst, which noFunds, cardAnalize and CashFlowChart
 * read as their starting balance. Each chart draws WPF shapes on a Canvas and renders it into a
 * WriteableBitmap.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace torroFen {
	public class _account {
		public int ID;
		public int type;
		private string _curr; // null = Global.CURR
		public string curr {
			get {
				return _curr;
			}
			// Both an empty string and the global currency are stored as null, so processTC can
			// tell the default currency apart from a foreign one by testing _curr against null.
			set {
				 _curr = value;
				if ((value == "") || (Global.CURR == value)) {
					_curr = null;
				}
			}
		}
		public string name;
		public string descrip;
		public System.DateTime updated;

		public double balance;
		public double balanceEst;
		public int iconID;

		public double cutoff = 0;
		public bool pinned = false;
		public string statement;
		public int order = 0;

		public _account() {
		}

		/// <summary>
		/// Goes through the curr property rather than the field, so the same null normalization
		/// applies to loaded accounts.
		/// </summary>
		public _account(int _ID, int _type, string _curr, string _name, double _balance, System.DateTime _updated, string _descrip, int _iconID, double _cutoff, double _balanceEst, bool _pinned, string _statement, int _order) {
			ID = _ID;
			type = _type;
			name = _name;
			curr = _curr;
			descrip = _descrip;
			balance = _balance;
			updated = _updated;
			iconID = _iconID;
			balanceEst = _balanceEst;
			cutoff = _cutoff;
			pinned = _pinned;
			statement = _statement;
			order = _order;
		}

		public System.Collections.Generic.List<_transac> get45DayTransactions() {
			return this.getTransactions(-1);
		}

		/// <summary>
		/// With -1 the cut point is the updated time: an entry is kept if it takes effect on or
		/// after updated, or if it is still uncommitted and dated on or before updated. With any
		/// other value the cut point is DateTime.MinValue, which every date passes, and the month
		/// filter further down does the narrowing.
		/// </summary>
		public System.Collections.Generic.List<_transac> getTransactions(int month) {
			System.Collections.Generic.List<_transac> @out = new System.Collections.Generic.List<_transac>();
			System.DateTime toCompare = (month == -1) ? updated : System.DateTime.MinValue;
			for (int i = Global.mybud.startMonth; i <= Global.mybud.endMonth; i++) {
				System.Collections.Generic.List<_transac> lt = null;

				//expense
				lt = new System.Collections.Generic.List<_transac>(Global.mybud.getMonth(i, false).transac.Where(x => (x.acc == this.ID) && ((x.effectiveDate >= toCompare) || (!x.commited && x.Date <= toCompare))));
				foreach (_transac t in lt) {
					// Expenses keep the sign that processTC returns; the copy gets an empty
					// description and zeroes in the later constructor slots.
					@out.Add(new _transac(t.ID, t.name, "", this.processTC(t.amount, t.currAmt, t.curr), t.Date, t.commited, t.recID, t.curr, t.currAmt, t.acc, t.groupID, 0, t.comDate, t.recons, 0, -1));
				}
				//income
				lt = new System.Collections.Generic.List<_transac>(Global.mybud.getMonth(i, true).transac.Where(x => (x.acc == this.ID) && ((x.effectiveDate >= toCompare) || (!x.commited && x.Date <= toCompare))));
				foreach (_transac t in lt) {
					// Income is negated in both amount and currAmt, so it carries the opposite
					// sign to expenses in the combined list.
					@out.Add(new _transac(t.ID, t.name, "", -this.processTC(t.amount, t.currAmt, t.curr), t.Date, t.commited, t.recID, t.curr, -t.currAmt, t.acc, t.groupID, 0, t.comDate, t.recons, 0, -1));
				}

				//transfer
				_month ml = Global.mybud.getMonth_transfers(i);
				if (ml != null) {
					lt = new System.Collections.Generic.List<_transac>(ml.transac.Where(x => ((x.acc == this.ID) || (x.accFrom == this.ID)) && ((x.effectiveDate >= toCompare) || (!x.commited && x.Date <= toCompare))));
					foreach (_transac t in lt) {
						// The sign is +1 when this account is the destination (acc) and -1 when it
						// is the source (accFrom). Because the filter only admits entries where
						// one of the two equals ID, the stored acc always ends up as this
						// account's ID.
						@out.Add(new _transac(t.ID, t.name, "", ((t.acc == this.ID) ? 1 : -1) * this.processTC(t.amount, t.currAmt, t.curr), t.Date, t.commited, t.recID, t.curr, ((t.acc == this.ID) ? 1 : -1) * t.currAmt, ((t.acc == this.ID) ? t.acc : t.accFrom), t.groupID, 0, t.comDate, t.recons, 0, -1));
					}
				}
			}

			if (month > -1) {
				//if 45 day, get everything
				@out = new System.Collections.Generic.List<_transac>(@out.Where(x => x.effectiveDate.Month == month).ToList());
			}
			// Ascending effectiveDate order is relied on by noFunds and by the forward-only index
			// in CashFlowChart and CCchart.
			@out.Sort((t1, t2) => t1.effectiveDate.CompareTo(t2.effectiveDate));
			return @out;
		}

		/// <summary>
		/// Returns the first day of a stretch where the running balance stays at or below zero,
		/// today when balanceEst is already non-positive, or DateTime.MinValue when none is found.
		/// Example: with balanceEst 100, a pending -150 on day 5 leaves -50 and records day 5. A
		/// later +20 on day 8 leaves -30 on a later date, so day 5 is returned. If that item were
		/// +80 instead, the balance would recover and the record would be cleared.
		/// </summary>
		public System.DateTime noFunds() {
			System.DateTime now = System.DateTime.Today;
			System.DateTime end = now.AddDays(30);
			double restantes = this.balanceEst;

			//if already negative, no need to keep calculating
			if (restantes <= 0) { return now; }

			System.DateTime lowestDate = System.DateTime.MaxValue;

			foreach (_transac t in this.get45DayTransactions().Where(x => !x.commited)) {
				restantes += t.amount;
				if (restantes <= 0) {
					if (t.effectiveDate > lowestDate) {
						return lowestDate;
					}
					lowestDate = t.effectiveDate;
				} else {
					// The scan stops at the first positive balance dated 30 or more days out. A
					// negative run that reaches the end of the list still returns its recorded
					// date.
					if (t.effectiveDate >= end) {
						break;
					}
					lowestDate = System.DateTime.MaxValue;
				}
			}
			return (lowestDate == System.DateTime.MaxValue) ? System.DateTime.MinValue : lowestDate;
		}

		/// <summary>
		/// True when the card alert is enabled and the card is in use (its estimated balance is below
		/// zero) with no payment into it planned from today up to its next cutoff day.
		/// </summary>
		public bool cardAnalize(bool alertEnabled) {
			if (!alertEnabled || this.balanceEst >= 0) { return false; }
			System.DateTime today = System.DateTime.Today;
			System.DateTime next = today.AddDays(System.Math.Max(0, this.cutoff - today.Day));
			if (this.cutoff < today.Day) { next = today.AddMonths(1).AddDays(this.cutoff - today.Day); }
			return !this.get45DayTransactions().Any(x => !x.commited && x.amount > 0 && x.effectiveDate >= today && x.effectiveDate.Date <= next);
		}

		#region banco

		/// <summary>                     
		/// Converts a currency amount(curr/currAmt), into the required, according to this currency (curr/amount)                  
		/// </summary>                                                        
		internal double processTC(double amount, double currAmt, string curr) {
			// Same currency: a null currency returns the global-currency amount, and any other
			// returns currAmt. Account in the global currency with a foreign entry: currAmt
			// divided by that currency's rate, rounded to cents, so 100 at rate 20 gives 5.00.
			// Foreign account: amount multiplied by the account currency's rate.
			double ret = 0;
			if ((curr == this._curr)) {
				if (this._curr == null) {
					ret = amount;
				} else {
					ret = currAmt; //one way or the other, currAmt MUST be set										
				}
			} else {
				if (this._curr == null) {
					//convert curr to amount
					ret = System.Math.Round(currAmt / Global.mybud.currencies[curr].rate, 2);
				} else {
					// not curr
					ret = amount * Global.mybud.currencies[this._curr].rate;
				}
			}
			return ret;
		}
		#endregion
		#region fiat
		/// <summary>
		/// Returns null for any account whose type is not goal. Month 0 scans all twelve months of
		/// the years returned by getYears(updated.Year) plus the current budget; a positive month
		/// scans only that month of the current budget.
		/// </summary>
		public System.Collections.Generic.List<_transac> getGoalTransacs(int month) {
			if (this.type == (int)accType.goal) {
				System.Collections.Generic.List<_transac> @out = new System.Collections.Generic.List<_transac>();
				System.Collections.Generic.List<torrofen> ly = new System.Collections.Generic.List<torrofen>();
				if (month == 0) {
					ly.AddRange(Global.mybud.getYears(this.updated.Year));
				}
				ly.Add(Global.mybud);

				double sum = 0;
				// balanceEst is reset and rebuilt from the summed entries, so calling this
				// replaces the account's estimated balance as a side effect.
				this.balanceEst = 0;
				int start = 1;
				int end = 12;
				if (month > 0) {
					start = end = month;
				}
				foreach (torrofen m in ly) {
					for (int i = start; i <= end; i++) {
						System.Collections.Generic.List<_transac> lt = null;
						//expense
						lt = new System.Collections.Generic.List<_transac>(m.getMonth(i, false).transac.Where(x => (x.goalID == this.ID) && ((x.effectiveDate >= this.updated) || (!x.commited && x.Date <= this.updated))));
						foreach (_transac t in lt) {
							sum = this.processTC(t.amount, t.currAmt, t.curr);
							this.balanceEst += sum;
							@out.Add(new _transac(t.ID, t.name, "", sum, t.Date, t.commited, t.recID, t.curr, t.currAmt, t.acc, t.groupID, 0, t.comDate, t.recons, 0, -1));
						}
						//income
						lt = new System.Collections.Generic.List<_transac>(m.getMonth(i, true).transac.Where(x => (x.goalID == this.ID) && ((x.effectiveDate >= this.updated) || (!x.commited && x.Date <= this.updated))));
						foreach (_transac t in lt) {
							sum = -this.processTC(t.amount, t.currAmt, t.curr);
							this.balanceEst += sum;
							@out.Add(new _transac(t.ID, t.name, "", sum, t.Date, t.commited, t.recID, t.curr, t.currAmt, t.acc, t.groupID, 0, t.comDate, t.recons, 0, -1));
						}

						//transfer
						_month ml = m.getMonth_transfers(i);
						if (ml != null) {
							lt = new System.Collections.Generic.List<_transac>(ml.transac.Where(x => (x.goalID == this.ID) && ((x.effectiveDate >= this.updated) || (!x.commited && x.Date <= this.updated))));
							foreach (_transac t in lt) {
								// Every goal transfer is negated regardless of direction, unlike
								// getTransactions. currAmt is copied unsigned throughout.
								sum = -this.processTC(t.amount, t.currAmt, t.curr);
								this.balanceEst += sum;
								@out.Add(new _transac(t.ID, t.name, "", sum, t.Date, t.commited, t.recID, t.curr, t.currAmt, (t.acc == this.ID) ? t.acc : t.accFrom, t.groupID, 0, t.comDate, t.recons, 0, -1));
							}
						}
					}
				}
				return @out;
			} else {
				return null;
			}
		}
		#endregion

		public System.Windows.Media.Imaging.WriteableBitmap CashFlowChart(int dayMonth) {
			System.Collections.Generic.List<_transac> lt = this.get45DayTransactions();
			System.Windows.Controls.Canvas CashChart = new System.Windows.Controls.Canvas();
			CashChart.Width = 420;
			CashChart.Height = 80;
			// Scale: the peak of the starting balance and every running total maps to 54 px.
			// Example: a start of 200 with a peak of 270 gives 0.2 px per unit, so a balance of
			// 100 draws from y=30 to 54. A zero peak makes the factor infinite, and it falls back
			// to 1.
			double startAmount = this.balanceEst;
			double max = startAmount;
			double acum = max;
			lt.ForEach(a => { acum += a.amount; if (acum > max) { max = acum; } });
			double multPix = 54d / max;
			if (double.IsInfinity(multPix)) { multPix = 1; }

			// Using the last tick of today makes every transaction dated today count as today in the comparisons
			// below.
			System.DateTime today = System.DateTime.Today.AddDays(1).AddTicks(-1);

			GradientStopCollection gsc = new GradientStopCollection();
			gsc.Add(new GradientStop { Color = App.getColor(3), Offset = 0.5 });
			gsc.Add(new GradientStop { Color = Colors.Transparent });

			LinearGradientBrush lgb = new LinearGradientBrush(gsc, 90);

			bool todaySignal = false;
			// Column one at x=9 shows today's balance. A non-positive balance draws a short red
			// stub and a date tag instead, and todaySignal suppresses repeated tags.
			if (startAmount > 0) {
				CashChart.Children.Add(new Line { Stroke = lgb, StrokeThickness = 4, X1 = 9, X2 = 9, Y1 = (50 - (startAmount * multPix)), Y2 = 54 });
			} else {
				CashChart.Children.Add(new Line { Stroke = new SolidColorBrush(App.getColor(App.colorred)), StrokeThickness = 4, X1 = 9, X2 = 9, Y1 = 52, Y2 = 54 });
				CashChart.Children.Add(new daytag { Text = today.ToString("dd MMM"), Margin = new System.Windows.Thickness(9, 56, 0, 0) });
				todaySignal = true;
			}
			//paint so far..			
			CashChart.Children.Add(new TextBlock { Text = "▲", Margin = new System.Windows.Thickness(4, 53, 0, 0), Foreground = new SolidColorBrush(Colors.White) });

			// Pending items dated today or earlier are folded into the running balance after the
			// first bar is drawn, so they first show from column two.
			System.Collections.Generic.List<_transac> lt2 = lt.Where(x => x.effectiveDate <= today && !x.commited).ToList();
			lt2.ForEach(a => { startAmount += a.amount; });

			double sum = 0;
			// The pending items still to plot are those after tonight, so tomorrow's are kept.
			lt = lt.Where(x => x.effectiveDate > today && !x.commited).ToList();
			// From here, today holds the last tick of the day that column i stands for, starting
			// with tomorrow.
			today = today.AddDays(1);

			int j = 0;
			// Columns 2 to 45 sit at x=18 to 405, one per day. A date tag appears only on the
			// first day of each non-positive run, because a positive day resets todaySignal.
			for (int i = 2; i <= 45; i++) {
				if (j < lt.Count) {
					// Walks day by day from tomorrow; lt is sorted by effectiveDate, so j only
					// moves forward and each transaction is added once, on the first day whose
					// last tick reaches it.
					while ((j < lt.Count) && (lt[j].effectiveDate <= today)) {
						sum += lt[j].amount;
						j++;
					}
				}
				startAmount += sum;
				if (startAmount > 0) {
					CashChart.Children.Add(new Line { Stroke = lgb, StrokeThickness = 4, X1 = i * 9, X2 = i * 9, Y1 = System.Math.Max(0, 50 - startAmount * multPix), Y2 = 54 });
					todaySignal = false;
				} else {
					CashChart.Children.Add(new Line { Stroke = new SolidColorBrush(App.getColor(App.colorred)), StrokeThickness = 4, X1 = i * 9, X2 = i * 9, Y1 = 52, Y2 = 54 });
					if (!todaySignal) {
						CashChart.Children.Add(new daytag { Text = today.ToString("dd MMM"), Margin = new System.Windows.Thickness(i * 9, 56, 0, 0) });
					}
					todaySignal = true;
				}
				sum = 0;
				today = today.AddDays(1);
			}

			System.Windows.Media.Imaging.WriteableBitmap wbmp = new System.Windows.Media.Imaging.WriteableBitmap(420, 80);
			wbmp.Render(CashChart, null);
			wbmp.Invalidate();
			return wbmp;
		}

		public System.Windows.Media.Imaging.WriteableBitmap CCchart() {
			System.Windows.Controls.Canvas CashChart = new System.Windows.Controls.Canvas();
			CashChart.Width = 420;
			CashChart.Height = 80;
			// The last tick of the day, as in CashFlowChart, so a transaction is plotted on its own day.
			System.DateTime date = System.DateTime.Today.AddDays(-29).AddTicks(-1);
			System.DateTime today = System.DateTime.Today;

			System.Windows.Media.LinearGradientBrush lgb = null;
			System.Windows.Media.SolidColorBrush scb = new SolidColorBrush(App.getColor(App.colorgreen));
			GradientStopCollection gsc = null;

			double CCused2 = 0;
			int j = 0;
			// Fetches up to three calendar months ending with the current one, each filtered by
			// month number alone, then re-sorts the combined list.
			int LastM = System.Math.Max(0, today.Month - 2);
			System.Collections.Generic.List<_transac> lt = new System.Collections.Generic.List<_transac>(this.getTransactions(LastM));
			lt.AddRange(this.getTransactions(LastM + 1));

			if (LastM + 2 <= today.Month) {
				lt.AddRange(this.getTransactions(LastM + 2));
			}

			lt.Sort((t1, t2) => t1.effectiveDate.CompareTo(t2.effectiveDate));

			double max = 0;
			// Scaled to the largest charge: the bars plot amounts negated, so a charge is positive.
			lt.ForEach(a => {
				if (-a.amount > max) { max = -a.amount; }
			});

			double multPix = 54d / max;
			if (double.IsInfinity(multPix)) { multPix = 1; }

			bool todaySignal = true;
			DateTime min = today.AddDays(-30);
			DateTime max2 = today.AddDays(15);
			// Transactions older than the window are all skipped here, so none takes up a day below.
			while ((j < lt.Count) && (lt[j].effectiveDate < min)) { j++; }
			for (int i = 0; i <= 45; i++) {
				todaySignal = true;
				if (j < lt.Count) {
					// For each column, the charges dated up to that day are summed into CCused2
					// after it is reset. The bar's colour comes from the last one summed: blue for
					// committed, rose for pending. An entry past max2 is stepped over instead.
					if ((lt[j].effectiveDate >= min) && (lt[j].effectiveDate <= max2)) {
						CCused2 = 0;
						while ((j < lt.Count) && (lt[j].effectiveDate <= date)) {
							// positive signs mean used
							CCused2 += -lt[j].amount;
							gsc = new System.Windows.Media.GradientStopCollection();
							gsc.Add(new GradientStop { Color = App.getColor((lt[j].commited) ? App.colorblue : App.colorrose), Offset = 0.5 });
							gsc.Add(new GradientStop { Color = Colors.Transparent });
							lgb = new System.Windows.Media.LinearGradientBrush(gsc, 90);
							j++;
							todaySignal = false;
						}

						// Bar height is the day's charges times multPix, drawn up from y=52 and
						// clamped at the top edge.
						CashChart.Children.Add(new Line { Stroke = lgb, StrokeThickness = 4, X1 = i * 9, X2 = i * 9, Y1 = System.Math.Max(0, 52 - CCused2 * multPix), Y2 = 54 });
					} else {
						j++;
					}
				} else {
					j++;
				}

				//check if this was before today
				if (todaySignal) {
					CashChart.Children.Add(new Line { Stroke = scb, StrokeThickness = 4, X1 = i * 9, X2 = i * 9, Y1 = 52, Y2 = 54 });
				}

				//cutoff
				if (this.cutoff == date.Day) {
					CashChart.Children.Add(new System.Windows.Shapes.Ellipse { Fill = new SolidColorBrush(Colors.White), Width = 6, Height = 6, Margin = new System.Windows.Thickness(i * 9 - 3, 50, 0, 0) });
					CashChart.Children.Add(new daytag { Text = date.ToString("dd MMM"), Margin = new System.Windows.Thickness(i * 9, 56, 0, 0) });
				}

				//today?
				if (date.Date == System.DateTime.Today) {
					CashChart.Children.Add(new TextBlock { Text = "▲", Margin = new System.Windows.Thickness(i * 9 - 4, 53, 0, 0), Foreground = new SolidColorBrush(Colors.White) });
				}

				date = date.AddDays(1);

			}

			System.Windows.Media.Imaging.WriteableBitmap wbmp = new System.Windows.Media.Imaging.WriteableBitmap(420, 80);
			wbmp.Render(CashChart, null);
			wbmp.Invalidate();
			return wbmp;
		}

		public System.Windows.Media.Imaging.WriteableBitmap goalChart(out double percent) {
			System.Collections.Generic.List<_transac> lt = this.getGoalTransacs(0);
			System.Windows.Controls.Canvas GoalChart = new System.Windows.Controls.Canvas();
			// paid starts from the balance, negated when cutoff is positive. Each goal entry is
			// then added to paid or notpaid by its committed flag, with ungrouped entries flipped
			// when cutoff is negative.
			double paid = (this.cutoff > 0) ? (-this.balance) : (this.balance);
			double notpaid = 0;

			GradientStopCollection gsc = new GradientStopCollection();
			gsc.Add(new GradientStop { Color = App.getColor(App.colorrose), Offset = 0.9 });
			gsc.Add(new GradientStop { Color = Colors.Transparent, Offset = 1 });
			LinearGradientBrush lgb = new LinearGradientBrush(gsc, 0);

			lt.ForEach(a => {
				double amountD2 = ((((a.groupID == 0) & (this.cutoff < 0)) ? -1 : 1) * a.amount);
				if (a.commited) {
					paid += amountD2;
				} else {
					notpaid += amountD2;
				}
			});

			// Example: cutoff -1000, paid 300 and notpaid 200 give a percent of 0.5. The scale is
			// 0.4 px per unit, so the blue bar spans 0 to 120 px and the rose bar 120 to 200 px
			// over the full-width red target. With a zero cutoff the scale falls back to 1.
			percent = (paid + notpaid) / (-this.cutoff);
			double mult = (this.cutoff != 0) ? 400d / System.Math.Abs(this.cutoff) : 1;

			//paint a reference line
			GoalChart.Children.Add(new Line { Stroke = new SolidColorBrush(App.getColor(App.colorred)), StrokeThickness = 36, X1 = 0, X2 = 400, Y1 = 30, Y2 = 30 });
			if (percent > 0) {

				int curX = 0;

				//draw blue bar for paid goal
				if (paid != 0) {
					GoalChart.Children.Add(new Line { Stroke = new SolidColorBrush(App.getColor(App.colorblue)), StrokeThickness = 36, X1 = curX, X2 = (int)(System.Math.Abs(paid) * mult), Y1 = 30, Y2 = 30 });
					// curX advances by the blue bar's truncated width, so the rose bar starts
					// where the blue one ends.
					curX += System.Math.Abs((int)(paid * mult));
				}

				//draw rose bar for unpaid goal
				if (notpaid != 0) {
					GoalChart.Children.Add(new Line { Stroke = lgb, StrokeThickness = 36, X1 = curX, X2 = (curX + System.Math.Abs(notpaid) * mult), Y1 = 30, Y2 = 30 });
				}
			}

			System.Windows.Media.Imaging.WriteableBitmap wbmp = new System.Windows.Media.Imaging.WriteableBitmap(420, 44);
			wbmp.Render(GoalChart, null);
			wbmp.Invalidate();
			return wbmp;
		}
	}
}
