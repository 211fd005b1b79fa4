/*
 * WPF user control that exposes the text of its XAML-defined txt element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace torroFen
{
    public partial class daytag : UserControl
    {
        public daytag()
        {
            InitializeComponent();
        }
        public string Text
        {
            // Text stores nothing itself; it reads and writes txt directly.
            get { return txt.Text; }
            set { txt.Text = value; }
        }
    }
}
