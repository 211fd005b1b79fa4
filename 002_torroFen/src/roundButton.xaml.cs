/*
 * Wraps an inner button and an image. Setting Image shows the source in img, and setting selected
 * recolors the button border. A click on the inner button is raised again as this control's Click
 * event, with the control itself as sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace torroFen
{
    public partial class roundButton : UserControl
    {
        #region public stuff

        public roundButton()
        {
          InitializeComponent();
        }
        
        public event RoutedEventHandler Click;
        private ImageSource _image;
        public ImageSource Image
        {
          get
          { return _image; }
          set
          {
            _image = value;
            img.Source = _image;
          }
        }

        private bool _selected;
        public bool selected
        {
          set
          {
            // When selected is true, the border uses the "c4" Color from the application
            // resources. When it is false, the border is white.
            btn.BorderBrush = new SolidColorBrush(value ? (Color)Application.Current.Resources["c4"] : Colors.White);
            _selected = value; 
          }
          get { return _selected; }
        }
     
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
          Click.Invoke(this, e);
        }
  }
}
