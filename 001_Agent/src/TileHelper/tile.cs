/*
 * Draws 173-pixel square tile images from XAML elements, saves them as JPEGs under
 * Shared/ShellContent in isolated storage, and fills StandardTileData for the application tile.
 * createMainTile updates that tile directly. It uses the packaged background when there is nothing
 * to flag, and an image drawn by _createMainTile when there are reminders or a warning.
 * createBdgTile draws a separate image per ID through _createBdgTile and returns the tile data
 * without applying it. Both drawing helpers create UI elements, so the dispatch flag queues them
 * on the UI dispatcher when the caller runs on another thread.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Agent;
using Microsoft.Phone.Shell;



namespace TileHelper
{
    public class Tile
    {
        /// <summary>
        /// The first active tile is the application tile, so every Update here changes the app's
        /// main tile.
        /// </summary>
        ShellTile apptile = ShellTile.ActiveTiles.First();
        /// <summary>
        /// A single data object is shared by all calls. createBdgTile replaces it with a new
        /// instance, and later createMainTile calls on this object then fill that replacement.
        /// </summary>
        StandardTileData tile = new StandardTileData();
        
        public void createMainTile( int upcoming, int reminder, bool warning, string backText, bool dispatch)
        {

            // The count is shown as the number badge on the front of the tile; 0 shows no number.
            tile.Count = upcoming;

            // backText must not be null. An empty string clears both back fields.
            if (backText.Length > 0)
            {
                tile.BackTitle = "torroFen";
                tile.BackContent = backText;
            }
            else
            {
                tile.BackTitle = "";
                tile.BackContent = "";
            }

            // With a reminder or a warning, the title is blanked and the drawn image becomes the
            // background. The Update happens inside _createMainTile, which is why this branch
            // returns early. With dispatch set, the drawing is only queued, so the tile changes
            // after this method has returned.
            if (reminder > 0 || warning)
            {
                tile.Title = "";
                if (dispatch)
                {                 
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        _createMainTile(reminder, warning);
                    }
                    );
                }
                else _createMainTile(reminder, warning);
                return;
            }

            tile.Title = "torroFen";
            // With nothing to flag, the packaged Background.png is used as it is.
            tile.BackgroundImage = new Uri("/Background.png", UriKind.Relative);
            apptile.Update(tile);
            
        }

        /// <summary>
        /// Puts the logo on an accent-coloured canvas with badge circles, renders it to a bitmap,
        /// saves it to isolated storage, and then points the tile at the file. It builds UI
        /// elements, so it has to run on the UI thread.
        /// </summary>
        void _createMainTile(int reminder, bool warning)
        {
            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();


           
            // Any failure while drawing or saving is swallowed, and the tile then stays as it was.
            try
            {
                WriteableBitmap wb = new WriteableBitmap(173, 173);
                IsolatedStorageFileStream fileStream;
                Color accent = (Color)(Application.Current.Resources["PhoneAccentColor"]);

                BitmapImage image = new BitmapImage(new Uri("/Background.png", UriKind.Relative));
                // CreateOptions None loads the image at once instead of deferring it, so the image
                // is present when the canvas is rendered.
                image.CreateOptions = BitmapCreateOptions.None;

                Canvas can = new Canvas();
                // The accent colour fills the canvas behind the logo and shows wherever the logo
                // is transparent.
                can.Background = new SolidColorBrush(accent);
                can.Width = can.Height = 173;

                Image im = new Image();
                im.Source = image;

                can.Children.Add(im);

                // Badges stack upward from y=130 at the bottom left. A reminder takes 130 and
                // moves the warning slot up to 88, so with both set the warning sits above the
                // reminder, and a warning alone takes 130.
                int top = 130;
                if (reminder > 0)
                {
                    // The black 37-pixel circle lies behind the remind icon, and both start at
                    // x=6.
                    Ellipse circle = new Ellipse() { Width = 37, Height = 37, Fill = new SolidColorBrush(Colors.Black), Margin = new Thickness(6, top, 0, 0) };
                    can.Children.Add(circle);

                    Image imRed = new Image()
                    {
                        Width = 37,
                        Height = 37,
                        Source = new BitmapImage(new Uri("/icons/remind.png", UriKind.Relative)) { CreateOptions = BitmapCreateOptions.None },
                        Margin = new Thickness(6, top, 0, 0)
                    };
                    can.Children.Add(imRed);
                    top = 88;
                }
                if (warning)
                {
                    Ellipse circle = new Ellipse() { Width = 37, Height = 37, Fill = new SolidColorBrush(Colors.Black), Margin = new Thickness(6, top, 0, 0) };
                    can.Children.Add(circle);
                    TextBlock textEl = new TextBlock();
                    textEl.Text = "!";
                    textEl.FontSize = 38;
                    textEl.FontWeight = FontWeights.Bold;
                    textEl.Foreground = new SolidColorBrush(accent);
                    // The glyph sits 13 pixels right of the circle's left edge (19 against 6) and
                    // 2 pixels higher, which places the bold mark inside the 37-pixel circle.
                    textEl.Margin = new Thickness(19, top - 2, 0, 0);
                    can.Children.Add(textEl);

                }

                // Render draws the canvas without adding it to the visual tree, and Invalidate
                // commits the drawn pixels before SaveJpeg reads them.
                wb.Render(can, new TranslateTransform() { X = 0, Y = 0 });
                wb.Invalidate();
                // Isolated-storage images for tiles are read from Shared/ShellContent.
                // FileMode.Create overwrites the previous tile.jpg, and the image is saved at
                // quality 100 with orientation 0.
                using (fileStream = new IsolatedStorageFileStream("Shared/ShellContent/tile.jpg", System.IO.FileMode.Create, userStore))
                    wb.SaveJpeg(fileStream, 173, 173, 0, 100);


                // The isostore: scheme points the shell at the file that was just written.
                tile.BackgroundImage = new Uri("isostore:/Shared/ShellContent/tile.jpg");
                apptile.Update(tile);
            }
            catch { };

        }


        /// <summary>
        /// Parses "#RRGGBB" strings. The '#' becomes "0x", which Convert.ToInt32 accepts in base
        /// 16, and the three colour bytes are masked out with alpha fixed at 255. For example,
        /// "#FF8000" gives 0xFF8000, so r=255, g=128 and b=0. Only the low 24 bits are used, so any
        /// alpha digits in the input are ignored.
        /// </summary>
        Color getColor(string hex)
        {
            int hexValue = Convert.ToInt32(hex.Replace("#", "0x"), 16);
            byte r = (byte)((hexValue & 0xFF0000) >> 16);
            byte g = (byte)((hexValue & 0xFF00) >> 8);
            byte b = (byte)(hexValue & 0xFF);

            return Color.FromArgb(255, r, g, b);
        }


        /// <summary>
        /// Draws a badge image for tileID and returns StandardTileData that uses that image as its
        /// front. The data is titled with text and carries text and moretext on two back lines. It
        /// updates no tile itself. The three label strings and the three bar widths are used only
        /// in the drawing.
        /// </summary>
        public StandardTileData createBdgTile(int tileID, int iconID, string text, string txtBlue, string txtPink, string txtGreen, int barBlue, int barPink, int barGreen, bool isRed, string moretext, bool dispatch)
        {
            tile = new StandardTileData();  // a fresh instance, so the main tile data is not changed

            if (dispatch)
            {
                // The image is drawn on the UI thread; the tile is returned once it is written.
                bool drawn = false;
                // The lambda sets the captured flag only after the JPEG is saved, and the loop
                // below checks the flag every 100 ms.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _createBdgTile(tileID, iconID, txtBlue, txtPink, txtGreen, barBlue, barPink, barGreen, isRed, moretext);
                    drawn = true;
                }

                );
                while (!drawn) Thread.Sleep(100);
            }
            else {
                _createBdgTile(tileID, iconID, txtBlue, txtPink, txtGreen, barBlue, barPink, barGreen, isRed, moretext);
            }
            // text is not drawn into the image; it appears only as the title and on the back.
            tile.Title = text;
            tile.BackTitle = "torroFen";
            tile.BackContent = text + "\n" + moretext;
            
            // This path matches the file that _createBdgTile writes for the same ID, so tileID 3
            // refers to Shared/ShellContent/3.jpg.
            tile.BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + tileID + ".jpg");
            return tile;



        }

        /// <summary>
        /// Draws the badge image on a dark grey 173-pixel canvas and saves it as {tileID}.jpg. A
        /// black header band holds the icon, a row of three coloured labels, a stacked bar with a
        /// day marker and moretext. A white ring with a "+" sits in the middle. Colours come from
        /// strings read through getColor, and isRed swaps the third colour.
        /// </summary>
        void _createBdgTile(int tileID, int iconID, string txtBlue, string txtPink, string txtGreen, int barBlue, int barPink, int barGreen, bool isRed, string moretext)
        {
            Canvas can = new Canvas();
            can.Background = new SolidColorBrush(Color.FromArgb(255, 34, 34, 34));
            can.Width = can.Height = 173;
            UIElementCollection col = can.Children;
            {

                // The black band covers the top 54 pixels, behind the icon, the labels, the bar
                // row and moretext.
                Rectangle rect = new Rectangle();
                rect.Fill = new SolidColorBrush(Colors.Black);
                rect.Height = 54;
                rect.Width = 173;
                col.Add(rect);
            }
            {
                Image im = new Image();
                im.Width = 36;
                im.Height = 36;
                // The icon is chosen by number, so iconID 5 loads /icons/a/5.png. It is loaded at
                // once so that it appears in the render.
                im.Source = new BitmapImage(new Uri("/icons/a/" + iconID + ".png", UriKind.Relative)) { CreateOptions = BitmapCreateOptions.None };
                col.Add(im);
            }
            {
                TextBlock tb = new TextBlock();
                tb.Text = moretext;
                tb.FontSize = 16;
                tb.FontFamily = new FontFamily("Segoe WP SemiLight");
                // moretext sits at y=30, under the label and bar rows but still inside the header
                // band.
                tb.Margin = new Thickness(6, 30, 0, 0);
                tb.Foreground = new SolidColorBrush(Colors.White);
                col.Add(tb);


                int y; int x;
                y = 2;
                // The labels start just right of the 36-pixel icon. Each label moves x on by its
                // own measured width plus a 6-pixel gap, so all three run along one line at y=2.
                x = 36;
                {
                    tb = new TextBlock();
                    tb.Text = txtBlue;
                    tb.FontSize = 16;
                    tb.Margin = new Thickness(x, y, 0, 0);
                    tb.Foreground = new SolidColorBrush(getColor(ScheduledAgent.colorblue));
                    can.Children.Add(tb);
                    x += (int)tb.ActualWidth + 6;

                    {
                        tb = new TextBlock();
                        tb.Text = txtPink;
                        tb.FontSize = 16;
                        tb.Margin = new Thickness(x, y, 0, 0);
                        tb.Foreground = new SolidColorBrush(getColor(ScheduledAgent.colorrose));
                        can.Children.Add(tb);
                        x += (int)tb.ActualWidth + 6;

                        {
                            tb = new TextBlock();
                            tb.Text = txtGreen;
                            tb.FontSize = 16;
                            tb.Margin = new Thickness(x, y, 0, 0);
                            // isRed switches the third label, and the third bar below it, from the
                            // green colour string to the red one.
                            tb.Foreground = new SolidColorBrush(getColor(isRed ? ScheduledAgent.colorred : ScheduledAgent.colorgreen));
                            col.Add(tb);

                            // The bar row starts 19 pixels lower, at y=21, and at x=37, one pixel
                            // right of where the labels began.
                            y += 19; x = 37;
                            // now added bars row
                            {
                                Rectangle rect = new Rectangle();
                                rect.Width = barBlue;
                                rect.Height = 8;
                                rect.Margin = new Thickness(x, y, 0, 0);
                                rect.Fill = new SolidColorBrush(getColor(ScheduledAgent.colorblue));
                                col.Add(rect);
                                // The bars are laid end to end using their widths in pixels. With
                                // barBlue 40 and barPink 20, the pink bar starts at x=77 and the
                                // third bar at x=97.
                                x += barBlue;

                                {
                                    Rectangle rectPink = new Rectangle();
                                    rectPink.Width = barPink;
                                    rectPink.Height = 8;
                                    rectPink.Margin = new Thickness(x, y, 0, 0);
                                    rectPink.Fill = new SolidColorBrush(getColor(ScheduledAgent.colorrose));
                                    col.Add(rectPink);
                                    x += barPink;

                                    {
                                        Rectangle rectGreen = new Rectangle();
                                        rectGreen.Width = barGreen;
                                        rectGreen.Height = 8;
                                        rectGreen.Margin = new Thickness(x, y, 0, 0);
                                        rectGreen.Fill = new SolidColorBrush(getColor(isRed ? ScheduledAgent.colorred : ScheduledAgent.colorgreen));
                                        col.Add(rectGreen);




                                        Polygon shape = new Polygon();
                                        shape.Points.Add(new Point(4, 0));
                                        shape.Points.Add(new Point(8, 6));
                                        shape.Points.Add(new Point(0, 6));

                                        shape.Fill = new SolidColorBrush(Colors.Black);
                                        shape.Stroke = new SolidColorBrush(Colors.White);
                                        // The 8-by-6 triangle marks today's day of the month along
                                        // the bar at 4.2 pixels per day from x=37. Day 1 places it
                                        // at 37 and day 31 at 163. It starts at y=24, over the
                                        // 8-pixel bar row that begins at y=21.
                                        shape.Margin = new Thickness(37 + (DateTime.Today.Day - 1) * 4.2, 24, 0, 0);
                                        can.Children.Add(shape);



                                        {
                                            Ellipse ellipse = new Ellipse();
                                            ellipse.Width = 70;
                                            ellipse.Height = 70;
                                            // The 70-pixel ring at x=51 spans 51 to 121, so it is
                                            // centred close to the middle of the 173-pixel canvas.
                                            ellipse.Margin = new Thickness(51, 64, 0, 0);
                                            ellipse.StrokeThickness = 3;
                                            ellipse.Stroke = new SolidColorBrush(Colors.White);
                                            col.Add(ellipse);

                                            {
                                                tb = new TextBlock();
                                                tb.Text = "+";
                                                tb.FontSize = 54;
                                                tb.Margin = new Thickness(68, 66, 0, 0);
                                                tb.Foreground = new SolidColorBrush(Colors.White);
                                                col.Add(tb);


                                                // now save
                                                WriteableBitmap wb = new WriteableBitmap(173, 173);


                                                // The canvas is rendered as the root even though it
                                                // was never placed on a page, and Invalidate then
                                                // commits the pixels before saving.
                                                wb.Render(can, new TranslateTransform() { X = 0, Y = 0 });
                                                wb.Invalidate();

                                                IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();
                                                // FileMode.Create overwrites any earlier image saved
                                                // for the same tileID.
                                                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream("Shared/ShellContent/" + tileID + ".jpg", System.IO.FileMode.Create, userStore))
                                                    wb.SaveJpeg(fileStream, 173, 173, 0, 100);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }




        }

    }
}
