/*
 * A WPF control that shows a list named latest beside a panel of dashbLabel indicators, and raises
 * selected when a list item is picked. The selection is then cleared, so picking the same item
 * again raises the event again. Each addIndicator overload appends a label to pnData and shrinks
 * the list to make room.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;

namespace torroFen {
    public partial class groupView : UserControl {
        public delegate void itemselectdelegate(object selItem);
        /// <summary>
        /// Backing field for selected; null while no handler is attached.
        /// </summary>
        private itemselectdelegate onItemSelectedEvent;

        public event itemselectdelegate selected {
            add {
                itemselectdelegate itemselectdelegate = onItemSelectedEvent;
                itemselectdelegate itemselectdelegate2;
                do {
                    itemselectdelegate2 = itemselectdelegate;
                    // Lock-free update: if another thread swapped the field since it was read,
                    // CompareExchange returns that newer value and the loop combines again.
                    itemselectdelegate = Interlocked.CompareExchange<itemselectdelegate>(ref onItemSelectedEvent, (itemselectdelegate)Delegate.Combine(itemselectdelegate2, value), itemselectdelegate);
                }
                while (itemselectdelegate != itemselectdelegate2);
            }
            remove {
                itemselectdelegate itemselectdelegate = onItemSelectedEvent;
                itemselectdelegate itemselectdelegate2;
                do {
                    itemselectdelegate2 = itemselectdelegate;
                    // Same retry loop as add, removing the handler instead.
                    itemselectdelegate = Interlocked.CompareExchange<itemselectdelegate>(ref onItemSelectedEvent, (itemselectdelegate)Delegate.Remove(itemselectdelegate2, value), itemselectdelegate);
                }
                while (itemselectdelegate != itemselectdelegate2);
            }
        }

        public groupView() {
            InitializeComponent();
        }

        private void latest_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (latest.SelectedIndex > -1) {
                if (onItemSelectedEvent != null) onItemSelectedEvent(latest.SelectedItem);
                // The reset is posted back to the dispatcher so it runs after this handler
                // returns; setting -1 raises SelectionChanged again, which the check above
                // ignores.
                ThreadPool.QueueUserWorkItem((object x) => {
                        Dispatcher.BeginInvoke(new Action(() => { latest.SelectedIndex = -1; }));
                    });
            }
        }
        public void addIndicator(torroFen.dashbLabel item) {
            item.Visibility = System.Windows.Visibility.Visible;
            pnData.Children.Add(item);
            // Each label costs 86 units of list height, so three calls leave latest 258 shorter.
            latest.Height -= 86;
        }
        public void addIndicator(String text, int _warn) {
            var item = new torroFen.dashbLabel();
            item.Text = text;
            item.warn = _warn;
            item.Visibility = System.Windows.Visibility.Visible;
            pnData.Children.Add(item);
            // A text-only label takes 64 units.
            latest.Height -= 64;

        }
        public void addIndicator(System.Windows.Media.ImageSource B, String text, String action, String uri, int ID, int warn) {
            var item = new torroFen.dashbLabel();
            item.Text = text;
            item.warn = warn;
            item.addItem(B, action, uri, ID);
            pnData.Children.Add(item);
            latest.Height -= 86;

        }

    }

}
