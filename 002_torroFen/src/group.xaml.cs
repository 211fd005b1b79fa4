/*
 * Shows one budget category of the current month as a panorama of tiles, each a groupView that
 * load fills with bars, notices and the month's transactions for that category. The constructor
 * picks the category from App.FLAG. group_Loaded builds its tile and queues the next category's
 * tile, and each selection change queues futureLoader to add one more, wrapping around the
 * categories that share the same outc value. index, g and cache record which tiles exist and are
 * changed under the lock on pano from worker threads and the UI thread. The month buttons move the
 * global month and rebuild the tiles through changedMonth, while itemID carries the selected
 * category into the edit, new-transaction, pin and chart pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using System.IO;

namespace torroFen {
	public partial class group : PhoneApplicationPage {
		/// <summary>
		/// Number format for the short amounts on bars and labels; transaction rows use
		/// Global.longCurr instead.
		/// </summary>
		readonly string fmt = Global.shortCurr;
		/// <summary>
		/// Category of the tile built last; once a neighbor tile is built it points at that
		/// neighbor, not at the selected tile, which itemID tracks.
		/// </summary>
		_groupMaster._group g;
		/// <summary>
		/// Position of g among the categories with the same outc; -1 until the first load, which
		/// lets group_Loaded tell a first load from a return to the page.
		/// </summary>
		int index = -1;
		bool pastMonth;
		/// <summary>
		/// One flag per category position with the same outc, set once a tile for that position is
		/// added, so futureLoader does not add a second tile for it.
		/// </summary>
		bool[] cache;
		/// <summary>
		/// ID of the selected category as text, read back from the tile Tag on each selection
		/// change and passed in page URIs.
		/// </summary>
		string itemID;
		/// <summary>
		/// Set once the month is moved or the today hub is chosen, so OnNavigatedFrom leaves
		/// App.FLAG alone.
		/// </summary>
		bool changedmonth;

		public group() {
			InitializeComponent();
			Loaded += new RoutedEventHandler(this.group_Loaded);

			// App.FLAG carries a category ID from the calling page; 0 means none was given, so the
			// first category is shown.
			if (App.FLAG == 0)
				App.FLAG = Global.mybud.groupMaster.groups.First().ID;
			g = Global.mybud.groupMaster.getGroupByID(App.FLAG);

			pig.Source = g.outc ? App.pigOut : App.pigIn;

			itemID = App.FLAG.ToString();
			cache = new bool[Global.mybud.groupMaster.groups.Count(x => x.outc == g.outc)];
			bigmonth.Text = g.name;
			bigmonth.Opacity = 1;
			// Cleared after reading so it is not taken as a category ID again later.
			App.FLAG = 0;

			(ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = torroFen.locals.AppResources.prevMonth;
			(ApplicationBar.Buttons[1] as ApplicationBarIconButton).Text = torroFen.locals.AppResources.newTransac;
			(ApplicationBar.Buttons[2] as ApplicationBarIconButton).Text = torroFen.locals.AppResources.nextMonth;

			(ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = "↖ " + torroFen.locals.AppResources.todayHub;
			(ApplicationBar.MenuItems[1] as ApplicationBarMenuItem).Text = torroFen.locals.AppResources.editBudget;
			(ApplicationBar.MenuItems[2] as ApplicationBarMenuItem).Text = g.outc ? torroFen.locals.AppResources.addCategory : torroFen.locals.AppResources.addIncome;
			(ApplicationBar.MenuItems[3] as ApplicationBarMenuItem).Text = torroFen.locals.AppResources.pintostart;
		}

		void group_Loaded(object sender, RoutedEventArgs e) {
			// -1 is set by OnNavigatedFrom or OnOrientationChanged when leaving; returning to this
			// page clears it.
			if (App.FLAG == -1)App.FLAG = 0;

			// Last day of the budget month, so pastMonth is true only after that whole month is
			// over.
			DateTime gMonth = new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, DateTime.DaysInMonth(Global.mybud.YEAR, Global.mybud.MONTH));
			pastMonth = DateTime.Today > gMonth;
			monthName.Text = gMonth.ToString("MMMM" + (Global.mybud.YEAR == DateTime.Today.Year ? "" : " yyyy"));

			// The first load computes index from the constructor's g. A later load (index != -1)
			// comes back from another page, so g is re-fetched by itemID in case it was edited or
			// deleted. pano.Items.Clear can start a futureLoader, which waits for the lock.
			if (itemID != null) lock (pano) {
				if (index == -1) {
					index = Global.mybud.groupMaster.groups.Where(x => x.outc == g.outc).ToList().IndexOf(g);
				} else {
					// itemID holds the tile last selected, which may differ from g once neighbors
					// were built.
					g = Global.mybud.groupMaster.groups.FirstOrDefault(x => x.ID == Convert.ToInt32(itemID));
					if (g == null) {
						// Falls back to the first category of the whole list, which can be of the
						// other outc, so index and cache are taken from its kind.
						g = Global.mybud.groupMaster.groups.First();
						itemID = g.ID.ToString();
					}
					index = Global.mybud.groupMaster.groups.Where(x => x.outc == g.outc).ToList().IndexOf(g);
					// A category may have been added or deleted meanwhile: cache follows the list again.
					cache = new bool[Global.mybud.groupMaster.groups.Count(x => x.outc == g.outc)];

					// App.msg set by another page replaces the month name in the banner; pano
					// stays dimmed until the month storyboard runs.
					bigmonth.Text = App.msg == null ? monthName.Text : App.msg;
					pano.Opacity = 0.3;
					bigmonth.Opacity = 1;
				}

				// Marks the selected position so futureLoader never rebuilds it.
				cache[index] = true;

				pano.Items.Clear();
				PanoramaItem tempPI = new PanoramaItem();
				groupView groupview = new groupView();
				tempPI.Content = groupview;
				// Tag holds the category ID that pano_SelectionChanged copies into itemID.
				tempPI.Tag = g.ID;
				pano.Items.Add(tempPI);
				load(groupview, g);

				// The neighbor tile is built on the UI thread after the selected one; with 3
				// categories and index 2 it wraps to position 0.
				ThreadPool.QueueUserWorkItem(delegate {
					Dispatcher.BeginInvoke(() => {
						lock (pano) {
							index += 1;
							if (index == cache.Length) index = 0;
							// True after the wrap unless cache has no slots; in that case index
							// steps back.
							if (index < cache.Length) {
								cache[index] = true;
								tempPI = new PanoramaItem();
								groupview = new groupView();
								tempPI.Content = groupview;
								// g is read when the lambda runs, so its outc still selects the
								// same kind of category.
								g = Global.mybud.groupMaster.groups.Where(x => x.outc == g.outc).ToList()[index];
								tempPI.Tag = g.ID;
								pano.Items.Add(tempPI);
								load(groupview, g);
							} else
								index -= 1; //bring it to the last
						}
					});
				});

				month.Begin();
			}
		}

		/// <summary>
		/// Called from a worker thread when the panorama selection changes. It advances index with
		/// wraparound and builds the next tile only if cache has not marked it. The UI lambda gets the
		/// category in a local, as g may be reassigned before it runs. The worker threads and the UI
		/// thread change index, g and cache under the lock on pano.
		/// </summary>
		void futureLoader() {
			lock (pano) {
				index += 1;
				if (index == cache.Length) index = 0;
				// Example with 4 categories, 0 and 1 built, index 1: this call builds 2, the next
				// builds 3, and the one after wraps to 0, which is cached, so nothing is added
				// though index still advances.
				if (!cache[index]) {
					g = Global.mybud.groupMaster.groups.Where(x => x.outc == g.outc).ToList()[index];
					cache[index] = true;
					_groupMaster._group next = g;
					Dispatcher.BeginInvoke(() => {
						groupView groupview = new groupView();
						load(groupview, next);
						PanoramaItem pi = new PanoramaItem();
						pi.Content = groupview;
						pi.Tag = next.ID;
						pano.Items.Add(pi);
					});
				}
			}
		}

		/// <summary>
		/// Fills one groupView from the given category, which hides the field g: bar widths and
		/// amount texts, notices through addIndicator, then the category's transactions for the
		/// month and a tap handler.
		/// </summary>
		void load(groupView P, _groupMaster._group g) {
			double bBudget = 0, bSpent = 0, bNotspent = 0;
			#region prior bars calc
			bBudget = g.totalBudget;
			bSpent = g.spent;
			bNotspent = g.notspent;
			#region draw bars
			P.groupName.Text = g.name + (g.yearly ? " (" + torroFen.locals.AppResources.anual + ")" : "");
			P.thumb.Source = App.getIcon(g.icon);
			P.line1.Text = bSpent.ToString(fmt);

			// Yearly categories with a nonzero total take g.budget as the bar scale instead.
			if (g.yearly && bBudget != 0)
				bBudget = g.budget;

			if (g.outc) {//outcome bars
				P.lbSpent.Text = torroFen.locals.AppResources.spent + " ";
				if (bBudget > 0) {
					// Spent, not-yet-spent and free parts share the bar; when spent plus notspent
					// exceed the budget, calcBar shrinks all of them.
					P.spent_.Width = calcBar(bSpent, bBudget, bSpent + bNotspent);
					P.notspent_.Width = calcBar(bNotspent, bBudget, bSpent + bNotspent);
					// fre takes the leftover or, when overspent, the excess size; it is turned red
					// below in that case.
					P.fre.Width = calcBar(Math.Abs(bBudget - bSpent - bNotspent), bBudget, 0);
					P.line1b.Text = bBudget.ToString(fmt);
					if (bNotspent > 0) {
						P.line2a.Text = bNotspent.ToString(fmt);
						P.line2txt.Text = " " + torroFen.locals.AppResources.toBeSpent + " ";
					}

					if (bBudget - bSpent - bNotspent > 0) {
						P.line2txt.Text += (bNotspent > 0 ? "/ " : "") + torroFen.locals.AppResources.available + " ";
						P.line2b.Text = (bBudget - bSpent - bNotspent).ToString(fmt);
						if (!pastMonth) {
							// Example with budget 100: trend 120 warns of overspending, trend 90
							// suggests a cut, trend 97 adds no notice.
							if (g.trend > bBudget)
								P.addIndicator(null, torroFen.locals.AppResources.mightOverspend, torroFen.locals.AppResources.extendBudget, "/groupedit.xaml?ID=" + g.ID, -1, 1);
							else if (g.trend > 0 && g.trend < bBudget * 0.95)
								P.addIndicator(null, torroFen.locals.AppResources.youCanSave, torroFen.locals.AppResources.cutBudget, "/groupedit.xaml?ID=" + g.ID, -1, 0);
						}
					} else if (bBudget - bSpent - bNotspent < 0) {
						P.line2txt.Text += (bNotspent > 0 ? "/ " : "") + torroFen.locals.AppResources.overspent + " ";
						// Example: budget 100, spent 90, notspent 30 gives an overspent amount of
						// 20.
						P.line2c.Text = (bSpent + bNotspent - bBudget).ToString(fmt);
						P.fre.Fill = new SolidColorBrush(App.getColor(App.colorred));
						if (!pastMonth)
							P.addIndicator(null, torroFen.locals.AppResources.overspending, torroFen.locals.AppResources.budgetDetail, "/groupedit.xaml?ID=" + g.ID, -1, 2);
						else
							P.addIndicator(torroFen.locals.AppResources.youOverspent, 2);
					}
				} else {
					// Without a budget both parts split spent plus notspent: spent 30 and notspent
					// 10 give widths 303 and 101.
					P.spent_.Width = calcBar((bSpent), (bSpent + bNotspent), (bSpent + bNotspent));
					P.notspent_.Width = calcBar((bNotspent), (bSpent + bNotspent), (bSpent + bNotspent));
					P.line1b.Text = "(" + torroFen.locals.AppResources.notBudgeted + ")";
					if (bNotspent > 0) {
						P.line2a.Text = bNotspent.ToString(fmt);
						P.line2txt.Text = torroFen.locals.AppResources.toBeSpent + " ";
					}
				}

				// A per-day safe amount is offered only for non-fixed categories, in current or
				// future months, with money still left.
				if (!g.Fixed && !pastMonth && bBudget > bSpent + bNotspent) {
					string comment_ = "";
					// The date passed is the first of the budget month when that month lies ahead,
					// otherwise today.
					double saveMe = Global.mybud.safeToday(DateTime.Today < new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, 1) ? new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, 1) : DateTime.Today, g.ID, out comment_);
					if (saveMe > 0) {
						dashbLabel tempDash = new dashbLabel();
						tempDash.warn = 0;
						tempDash.Text = torroFen.locals.AppResources.saveSpend;
						tempDash.detail.Children.Add(new TextBlock() { Text = saveMe.ToString(fmt), FontSize = 28, Foreground = new SolidColorBrush(App.getColor(3)), Margin = new Thickness(0, -10, 0, 0) });
						tempDash.detail.Children.Add(new TextBlock() { Text = " " + torroFen.locals.AppResources.perDay, FontSize = 16, VerticalAlignment = System.Windows.VerticalAlignment.Bottom });
						P.addIndicator(tempDash);
					}
				}
			} else {//incomes
				P.lbSpent.Text = torroFen.locals.AppResources.received + " ";
				if (bBudget > 0) {
					if (g.yearly)
						bBudget = g.budget;
					P.spent_.Width = calcBar(bSpent, bBudget, bSpent + bNotspent);
					P.notspent_.Width = calcBar(bNotspent, bBudget, bSpent + bNotspent);
					P.fre.Width = calcBar(Math.Abs(bBudget - bSpent - bNotspent), bBudget, 0);
					P.line1b.Text = bBudget.ToString(fmt);
					if (bNotspent > 0) {
						P.line2a.Text = bNotspent.ToString(fmt);
						P.line2txt.Text = " " + torroFen.locals.AppResources.expecting + " ";
					}

					// Income below its budget shows the gap in red; income above it shows the
					// surplus in green with a notice.
					if (bBudget - bSpent - bNotspent > 0) {
						P.line2txt.Text += (bNotspent > 0 ? "/ " : "") + torroFen.locals.AppResources.notAccomp.ToLower() + " ";
						P.line2b.Text = (bBudget - bSpent - bNotspent).ToString(fmt);
						P.line2b.Foreground = new SolidColorBrush(App.getColor(App.colorred));
						P.fre.Fill = new SolidColorBrush(App.getColor(App.colorred));
					} else if (bBudget - bSpent - bNotspent < 0) {
						P.line2txt.Text += (bNotspent > 0 ? "/ " : "") + torroFen.locals.AppResources.surplus + " ";
						P.line2b.Text = (bSpent + bNotspent - bBudget).ToString(fmt);
						P.fre.Fill = new SolidColorBrush(App.getColor(App.colorgreen));
						P.addIndicator(null, torroFen.locals.AppResources.NotifSurplus, torroFen.locals.AppResources.budgetDetail, "/groupedit.xaml?ID=" + g.ID, -1, 0);
					}

				} else {
					P.spent_.Width = calcBar(bSpent, (bSpent + bNotspent), (bSpent + bNotspent));
					P.notspent_.Width = calcBar(bNotspent, (bSpent + bNotspent), (bSpent + bNotspent));
					P.line1b.Text = "(" + torroFen.locals.AppResources.notBudgeted + ")";
					if (bNotspent > 0) {
						P.line2a.Text = bNotspent.ToString(fmt);
						P.line2txt.Text = " " + torroFen.locals.AppResources.expecting + " ";
					}
				}
			}
			#endregion

			System.Collections.ObjectModel.ObservableCollection<row> latest = new System.Collections.ObjectModel.ObservableCollection<row>();
			// The month's transactions on this category's side, filtered by category ID; latest is
			// built from it in the same order, so positions match.
			List<_transac> latestT = Global.mybud.currentMonth(g.outc).transac.Where(x => x.groupID == g.ID).ToList();

			// Committed transactions are blue, the rest rose; vis shows the recurrence mark when
			// recID is above 0.
			latestT.ForEach(x => latest.Add(new row { ID = x.ID, fecha = x.Date.ToString("dd MMM"), nombre = x.name, monto = x.amount.ToString(Global.longCurr), color = x.commited ? App.colorblue : App.colorrose, vis = x.recID > 0 ? "Visible" : "Collapsed" }));
			// Example: budget 100, spent 130 gives deficit -30; non-recurring rows of 20 and 15
			// are painted red, reaching +5, and the loop stops.
			if (bBudget != 0 && g.outc && bBudget - bSpent - bNotspent < 0) {
				int pos = 0;
				double deficit = bBudget - bSpent - bNotspent;
				while (deficit < 0 && pos < latestT.Count) {
					// Rows with recID other than 0 are skipped and do not reduce the deficit.
					if (latestT[pos].recID == 0) {
						latest[pos].color = App.colorred;
						deficit += latestT[pos].amount;
					}
					pos++;
				}
			}

			P.latest.ItemsSource = latest;
			// With no transactions the hint on adding one replaces the list label.
			if (latest.Count == 0) {
				P.lbTransac.Text = torroFen.locals.AppResources.howToAdd;
			} else {
				P.latest.Visibility = Visibility.Visible;
			}

			// Tapping a row opens that transaction by its ID on the expense page.
			P.selected += new groupView.itemselectdelegate((object itm) => {
				row row = (row)itm;
				NavigationService.Navigate(new Uri("/expense.xaml?ID=" + row.ID, UriKind.Relative));
			});
		}
		#endregion

		/// <summary>
		/// Example: cant 50, total 100, net 150 gives multFac 2/3 and 50*(2/3)/100*404*(2/3) ≈
		/// 89.8, so 90; with net 80 multFac stays 1 and the width is 202.
		/// </summary>
		int calcBar(double cant, double total, double net) {
			if (total == 0) return 0;
			double multFac = 1;
			if (net > total)
				multFac = total / net;
			// Convert.ToInt32 rounds to the nearest integer, and Math.Max turns negative widths
			// into 0.
			return Math.Max(0, Convert.ToInt32(cant * multFac / total * 404 * multFac));
		}

		void ApplicationBarMenuItem_Click(object sender, EventArgs e) {
			// Edits the selected category from itemID, not g.
			NavigationService.Navigate(new Uri("/groupedit.xaml?ID=" + itemID, UriKind.Relative));
		}

		void ApplicationBarIconButton_Click(object sender, EventArgs e) {
			// New transaction page with the selected category preset.
			NavigationService.Navigate(new Uri("/expense.xaml?gr=" + itemID, UriKind.Relative));
		}

		void ApplicationBarIconButton_Click_1(object sender, EventArgs e) {
			if (itemID == "") return;
			// monthcursor steps back one month and moveMonth applies it to Global.mybud before the
			// tiles are rebuilt.
			Global.monthcursor--;
			Global.moveMonth(Global.monthcursor, 0);
			changedMonth();
		}

		void changedMonth() {
			DateTime gMonth = new DateTime(Global.mybud.YEAR, Global.mybud.MONTH, DateTime.DaysInMonth(Global.mybud.YEAR, Global.mybud.MONTH));
			pastMonth = DateTime.Today > gMonth;
			monthName.Text = bigmonth.Text = gMonth.ToString("MMMM" + (Global.mybud.YEAR == DateTime.Today.Year ? "" : " yyyy"));
			pano.Opacity = 0.3;
			bigmonth.Opacity = 1;

			// cache is replaced under the lock because futureLoader reads it from worker threads.
			lock (pano) cache = new bool[Global.mybud.groupMaster.groups.Count(x => x.outc == g.outc)];
			ThreadPool.QueueUserWorkItem(new WaitCallback(a => {
				_groupMaster._group shown;
				lock (pano) {
					if (index >= cache.Length)
						index = 0;
					// Budgets are recalculated for the new month before the category's amounts are
					// read.
					Global.mybud.calcMontlyBudgets();
					g = Global.mybud.groupMaster.groups.FirstOrDefault(x => x.ID == Convert.ToInt32(itemID));
					// The selected category no longer exists, so the page goes back instead of
					// building tiles.
					if (g == null) {
						Dispatcher.BeginInvoke(() => {
							this.NavigationService.GoBack();
						});
						return;
					}
					index = Global.mybud.groupMaster.groups.Where(x => x.outc == g.outc).ToList().IndexOf(g);

					cache[index] = true;
					// shown keeps the selected category for the UI lambda, since g is reassigned
					// to the neighbor there.
					shown = g;
				}
				Dispatcher.BeginInvoke(() => {
					lock (pano) {
						pano.Items.Clear();
						PanoramaItem tempPI = new PanoramaItem();
						groupView groupview = new groupView();
						tempPI.Content = groupview;
						tempPI.Tag = shown.ID;
						load(groupview, shown);
						pano.Items.Add(tempPI);

						// Builds the neighbor tile the same way group_Loaded does.
						index += 1;
						if (index == cache.Length) index = 0;
						if (index < cache.Length) {
							g = Global.mybud.groupMaster.groups.Where(x => x.outc == g.outc).ToList()[index];
							if (g == null) return;
							cache[index] = true;
							tempPI = new PanoramaItem();
							groupview = new groupView();
							tempPI.Content = groupview;
							tempPI.Tag = g.ID;
							load(groupview, g);
							pano.Items.Add(tempPI);
						} else
							index -= 1; //bring it to the last

						month.Begin();
					}
				});
			}));
			// Set at once, before the worker has run.
			changedmonth = true;
		}

		void ApplicationBarIconButton_Click_2(object sender, EventArgs e) {
			if (itemID == "") return;
			Global.monthcursor++;
			Global.moveMonth(Global.monthcursor, 0);
			changedMonth();
		}

		void pano_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// itemID follows the tile in view through its Tag.
			if (pano.SelectedIndex > -1)
				itemID = (pano.SelectedItem as PanoramaItem).Tag.ToString();
			// Each selection change prebuilds at most one more tile off the UI thread.
			ThreadPool.QueueUserWorkItem(no => {
				futureLoader();
			});
		}

		void ApplicationBarMenuItem_Click_1(object sender, EventArgs e) {
			// Opens the edit page without an ID for a new category; incom=1 asks for an income
			// one.
			NavigationService.Navigate(new Uri("/groupedit.xaml" + (g.outc ? "" : "?incom=1"), UriKind.Relative));
		}

		void ApplicationBarMenuItem_Click_2(object sender, EventArgs e) {
			changedmonth = true;
			// FLAG 1 and today's date in App.msg are handed to MainPage.
			App.FLAG = 1;
			App.msg = DateTime.Today.ToString("ddd dd MMM");
			NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e) {
			// FLAG -1 is set only when going to the main page with no month change and App.msg
			// empty.
			if (!changedmonth && App.msg == "" && e.Uri.ToString().Contains("Main"))
				App.FLAG = -1;
			base.OnNavigatedFrom(e);
		}

		void pin_Click(object sender, EventArgs e) {
			// A recurrence with descrip "_PN_BDG" marks a pinned category; a second pin of the
			// same category only shows a message.
			if (Global.mybud.recurrents.Count(o => o.descrip == "_PN_BDG" && o.groupID.ToString() == itemID) == 0) {
				// The recurrence is bound to this category and its name, on the first account
				// whose type is not goal.
				_recurrent newrecur = Global.mybud.addRecurrence(DateTime.MinValue, DateTime.MinValue, -1, 0, int.Parse(itemID), Global.mybud.groupMaster.groups.First(o => o.ID.ToString() == itemID).name, "_PN_BDG", 0, false, Global.CURR, Global.mybud.accounts.First(x => x.type != (int)accType.goal).ID, 0, 0, 0, -1);
				Global.mybud.save();

				ThreadPool.QueueUserWorkItem(delegate {
					while (Global.mybud.saving) Thread.Sleep(500);
					Dispatcher.BeginInvoke(()=> {
						App.setNotifications();
						ShellTile.Create(new Uri("/expense.xaml?tpl=" + newrecur.ID, UriKind.Relative), new StandardTileData());
					});
				});
			} else
				MessageBox.Show(torroFen.locals.SettResources.sampletile);
		}

		protected override void OnOrientationChanged(Microsoft.Phone.Controls.OrientationChangedEventArgs e) {
			// Landscape opens the chart page for this category: op 0 for outcome, 1 for income,
			// bdg the category ID.
			if (e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight) {
				App.FLAG = -1;
				month.Begin();
				NavigationService.Navigate(new Uri("/charts/chart.xaml?t=dots&op=" + (Global.mybud.groupMaster.getGroupByID(int.Parse(itemID)).outc ? 0 : 1) + "&bdg=" + int.Parse(itemID), UriKind.Relative));
			}
		}
		/// <summary>
		/// One transaction line bound in the groupView list: ID for navigation, fecha the day and
		/// month text, nombre the name, monto the amount in the long format, color from App colors,
		/// vis a Visibility name.
		/// </summary>
		public class row {
			public int ID { get; set; }
			public string fecha { get; set; }
			public string nombre { get; set; }
			public string monto { get; set; }
			public string color { get; set; }
			public string vis { get; set; }
			public BitmapImage pig { get; set; }
		}
	}
}
