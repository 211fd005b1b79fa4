/*
 * Edits the receipt image attached to a note or expense and passes the note text back when
 * leaving. On load, the receipt is read as a JPEG from the "receipts" folder of isolated storage.
 * The file is matched by "(ID)" in its name, or "temp.jpg" is used for an unsaved record. A camera
 * capture runs as a wizard: setImage shows the photo, then startCrop opens a rectangle or
 * perspective crop, then the optimization picker offers normal, brightened and darkened previews,
 * and setImage again shows the chosen variant. The Save and Cancel buttons act on the current
 * drawmode, so they finish a crop or a pick before they save or delete the file and go back. A
 * zero-length stored file can be filled by downloading it from Dropbox.
 */
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NORRAVAN;

using Dropbox;

namespace torroFen
{
    public partial class notes : PhoneApplicationPage
    {
        // Constructor
        public notes()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(notes_Loaded);

            // The camera task is created once, and Completed is hooked here so that every capture
            // is handled by ctask_Completed.
            ctask = new CameraCaptureTask();
            ctask.Completed += new EventHandler<PhotoResult>(ctask_Completed);

            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).Text = locals.AppResources.save;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).Text = locals.AppResources.cancel;
        }
        /// <summary>
        /// Null means there is no record to attach to; "temp" means an unsaved record, whose image
        /// lives in temp.jpg; any other value is matched against file names as "(ID)".
        /// </summary>
        public string ID;
        /// <summary>
        /// A file name inside the "receipts" folder, without the folder prefix, which every storage
        /// call adds.
        /// </summary>
        public string filename = "";
        public string trName="";
		/// <summary>
		/// Only read when ID is null: it decides whether the scan button stays enabled and which
		/// empty-state text is shown.
		/// </summary>
		public bool canAttch;
        /// <summary>
        /// Set by btnSave_Click just before GoBack, so OnNavigatedFrom writes results back only
        /// after a save, never after a cancel.
        /// </summary>
        bool saved;
        public DateTime trDate;
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Copies the note text to the expense page being returned to, and records whether an
            // image is still present; after btnTrash_Click original is null, so hasReceipt becomes
            // false.
            if (saved)
            {
                if (e.Uri.ToString().Contains("expen"))
                {
                    expense exp = (expense)e.Content; 
                    exp.descrip = note.Text;
                    exp.hasReceipt = original != null;
                }
            }
            base.OnNavigatedFrom(e);
        }
        /// <summary>
        /// The rect and perspective crop buttons, built once by startCrop and inserted into the app
        /// bar only while cropping.
        /// </summary>
        ApplicationBarIconButton btnCropR, btnCropP;
        /// <summary>
        /// Screen pixels per image pixel: cropR and cropPolyg divide by it to turn touch
        /// coordinates into image pixels, and showOptimizations passes it to Resize as the preview
        /// scale.
        /// </summary>
        double zoomFactor = 1;        
        CameraCaptureTask ctask;
        /// <summary>
        /// True from a camera capture until gotoOptimize, so setImage goes on to cropping and cropR
        /// and cropPolyg leave the displayed image alone.
        /// </summary>
        bool inWizard;
        /// <summary>
        /// The current working image; save() encodes it, and drawIt rebuilds it whenever a crop is
        /// pending.
        /// </summary>
        WriteableBitmap original;
        /// <summary>
        /// A rotation angle in degrees, applied by drawIt and by the zoom size calculations; it is
        /// reset to 0 when a crop is applied or the image is trashed.
        /// </summary>
        int rotate;
        /// <summary>
        /// The encoded source from which setImage and showOptimizations build the normal,
        /// brightened and darkened versions.
        /// </summary>
        Stream capturedImage;
        _drawmode drawmode;
        cropper cropArea;
        /// <summary>
        /// A pending crop in image pixels; drawIt applies it once and then clears it.
        /// </summary>
        _crop crop;
        /// <summary>
        /// Set by trash and cleared by a new scan; it makes Save delete the stored file instead of
        /// writing one.
        /// </summary>
        bool deleteScan;
        /// <summary>
        /// A crop rectangle in image-pixel units, filled by cropR from screen coordinates.
        /// </summary>
        public class _crop//for cropping
        {
            public double x;
            public double y;
            public double width;
            public double height;
        }
        /// <summary>
        /// Decides what Save and Cancel do: none saves or leaves, cropping finishes the crop,
        /// picker applies the chosen variant.
        /// </summary>
        enum _drawmode { none, cropping, picker }
        void notes_Loaded(object sender, RoutedEventArgs e)
        {
            // With no record ID no stored file can exist, so only the empty-state text and the
            // scan button are set up.
            if (ID == null)//attach receipt/canvas not available
            {
                if (!canAttch)
                {
                    lbempty.FontSize = 15;
                    lbempty.Opacity = 0.7;
                    lbempty.Text = torroFen.locals.AppResources.noreceiptrec;
                    btnScan.IsEnabled = false;
                }
                // Loaded runs again when the page reappears after the camera, when inWizard is
                // true, so the keyboard is raised only on a plain open with an empty note.
                if (!inWizard)
                {
                    if (note.Text == "")
                    {
                        note.Focus();
                    }
                }
                if (canAttch) lbempty.Text = torroFen.locals.AppResources.noreceipt;
                return;
            }
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // The first file whose name contains "(ID)" is used; if none matches, filename stays
            // as it was.
            if (ID != "temp")
            {
                if (store.DirectoryExists("receipts"))
                {
                    string[] paths = store.GetFileNames("receipts\\*.*");
                    foreach (string path in paths)
                    {
                        if (path.Contains("("+ID+")"))
                        {
                            filename = path;
                            break;
                        }
                    }
                }
            }
            else
            {
                filename = "temp.jpg";
            }
            // A matching file of zero length is known locally only by name, so the download
            // control is shown instead of an image; either way the empty label gives way to the
            // trash button.
            if (store.FileExists("receipts\\" + filename))
            {
                IsolatedStorageFileStream iso = store.OpenFile("receipts\\" + filename, System.IO.FileMode.Open,System.IO.FileAccess.Read);
                if (iso.Length == 0)
                {
                    getfile.Visibility = Visibility.Visible;
                }
                else
                {
                    // drawIt copies the decoded bitmap and applies any pending rotation or crop
                    // before it is shown at fit-to-width size.
                    original = PictureDecoder.DecodeJpeg(iso);
                    img.Source = drawIt();
                    barZoom.Visibility = Visibility.Visible;
                    fit();
                }
                iso.Close();
                lbempty.Visibility = Visibility.Collapsed;
                btnTrash.Visibility = Visibility.Visible;
            }
            else
            {
                lbempty.Text = torroFen.locals.AppResources.noreceipt;
            }
            store.Dispose();
        }
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            scan();
        }
        void scan()
        {
            // Resetting deleteScan means that trashing and then capturing again saves the new
            // photo rather than deleting the file.
            inWizard = true;
            deleteScan = false;
            capturedImage = null;
            App.onChooser = true;
            ctask.Show();
        }
        void ctask_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed capture leaves the page unchanged.
            if (e.TaskResult == TaskResult.OK)
            {

                capturedImage = e.ChosenPhoto;
                setImage(0);
                
                lbempty.Visibility = Visibility.Collapsed;
                btnTrash.Visibility = Visibility.Visible;
                getfile.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The variant picks the image: 0 is the unmodified capture, 1 is brightened and 2 is
        /// darkened. The work is queued and then marshalled back to the UI thread because bitmap
        /// objects must be created there.
        /// </summary>
        void setImage(int variant)
        {
            // The work is queued and both delegates wait 100 ms before the bitmap is built on the
            // UI thread.
            ThreadPool.QueueUserWorkItem(o => {
                Thread.Sleep(100);
                Dispatcher.BeginInvoke(() =>
                    {
                        Thread.Sleep(100);
                        Stream iso=null;
                        if (variant == 1)
                        {
                             // Contrast rewinds capturedImage itself; variant 0 decodes the stream
                             // from wherever it currently stands.
                             iso = Contrast(capturedImage, 30f, 30);
                        }
                        else if (variant == 2)
                        {
                             iso = Contrast(capturedImage, 30f, -30);
                        }
                        else
                        {
                             iso = capturedImage;
                        }
                        BitmapImage bmpimage = new BitmapImage();
                        bmpimage.SetSource(iso);
                        WriteableBitmap wbmp = new WriteableBitmap(bmpimage);
                        original = wbmp;
                        img.Source = wbmp;
                        fit();
                        pnOptimize.Visibility = Visibility.Collapsed;
                        barZoom.Visibility = Visibility.Visible;
                        drawmode = _drawmode.none;
                        // After the picker, inWizard is false and the chosen variant is simply
                        // shown; during the first pass, the new photo goes straight to cropping.
                        if (!inWizard)
                        {
                            LayoutRoot.UpdateLayout();
                            LayoutRoot.InvalidateArrange();
                            return;
                        }
                        startCrop();
                    });
            });
        }
        void fit()
        {
            // Scales to the 480-pixel page width; for example, a 1600×1200 image gives zoomFactor
            // 0.3 and a 480×360 display.
            double w = original.PixelWidth;
            double h = original.PixelHeight;
            zoomFactor = 480d / w;
            img.Width = w * zoomFactor;
            img.Height = h * zoomFactor;
        }
        void gotoOptimize()
        {
            img.Visibility = Visibility.Collapsed;
            barZoom.Visibility = Visibility.Collapsed;
            // The previews are rendered at 0.8 scale, and zoomIn and zoomOut change this value
            // while the picker is open.
            zoomFactor = 0.8;
            
            ThreadPool.QueueUserWorkItem(v =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    showOptimizations();
                    pnOptimize.Visibility = Visibility.Visible;// delay for background image drawing
                    img.Visibility = Visibility.Visible;
                });
            });
            // Cleared at once, before the queued preview work runs, so the setImage that follows
            // the pick only displays the result.
            inWizard = false;
            
        }
        void startCrop()
        {
            canvas.Visibility = Visibility.Visible;
            barZoom.Visibility = Visibility.Collapsed;

            // The crop canvas covers the displayed image but at most a 480×524 area.
            if (img.Width < 480)
            {
                canvas.Width = img.Width;
            }
            else
            {
                canvas.Width = 480;
            }
            if (img.Height < 524)
            {
                canvas.Height = img.Height;
            }
            else
            {
                canvas.Height = 524;
            }
            drawmode = _drawmode.cropping;
            // The buttons and their handlers are made only on the first crop, so reopening the
            // crop adds no duplicate handlers; the handlers read the cropArea field, so they act
            // on whichever cropper is current.
            if (btnCropR == null)
            {
                btnCropR = new ApplicationBarIconButton(new Uri("/icons/cropR.png", UriKind.Relative));
                btnCropR.Text = "rect";
                btnCropP = new ApplicationBarIconButton(new Uri("/icons/cropP.png", UriKind.Relative));
                btnCropP.Text = "perspective";
                btnCropR.Click += (no, ne) =>
                {

                    cropArea.polygon = false;
                    cropArea.reset();
                };
                btnCropP.Click += (no, ne) =>
                {
                    cropArea.polygon = true;
                    cropArea.reset();
                };
            }
            // Inserting at 1 and 2 keeps Save at 0 and moves Cancel to 3; endcrop, cancel and
            // trash undo this by removing index 1 twice.
            ApplicationBar.Buttons.Insert(1, btnCropR);
            ApplicationBar.Buttons.Insert(2, btnCropP);
            cropArea = new cropper();
            cropArea.Width = canvas.Width;
            cropArea.Height = canvas.Height;
            cropArea.calibrate(true);
            canvas.Children.Add(cropArea);
        }
        void cropR(Rect portion)
        {
            // Screen offsets plus scroll offsets, divided by zoom; for example, zoomFactor 0.5,
            // portion.X 40 and a horizontal offset of 10 give x = 100 image pixels.
            crop = new _crop()
            {
                x = (portion.X + scroller.HorizontalOffset) / zoomFactor,
                y = (portion.Y + scroller.VerticalOffset) / zoomFactor,
                width = (portion.Width) / zoomFactor,
                height = (portion.Height) / zoomFactor
            };
            cropArea = null;
            drawmode = _drawmode.none;
            // drawIt bakes the pending crop into original and clears crop, and the image is then
            // shown at 1:1 pixel size.
            WriteableBitmap result = drawIt();
            img.Width = result.PixelWidth;
            img.Height = result.PixelHeight;
            original = result;
            // In the wizard the result is not displayed here; endcrop passes it on to the
            // optimization step instead.
            if (!inWizard)
            {
                img.Source = result;
            }
        }
        void endcrop()
        {
            // The cropper's polygon flag, set by the perspective or rect button, chooses the
            // four-point or the rectangle crop.
            if (cropArea.polygon)
            {
                cropPolyg(cropArea.points);
            }
            else
            {
                cropR(cropArea.area);
            }
            if (inWizard)
            {
                // The cropped image is re-encoded as the new capturedImage, so the variants and
                // previews are built from the cropped version.
                MemoryStream ms = new MemoryStream();
                original.SaveJpeg(ms, original.PixelWidth, original.PixelHeight, 0, 100);
                capturedImage = ms;
                gotoOptimize();
            }
            else
            {
                zoomFactor = 1;
                barZoom.Visibility = Visibility.Visible;
            }
            // Removes the two crop buttons inserted by startCrop.
            if (ApplicationBar.Buttons.Count > 2)
            {
                ApplicationBar.Buttons.RemoveAt(1);
                ApplicationBar.Buttons.RemoveAt(1);
            }
            canvas.Visibility = Visibility.Collapsed;
            canvas.Children.Clear();
        }
        void cropPolyg(Point[] p)
        {
            Perspective per = new Perspective();
            WriteableBitmap wb = drawIt();
            per.setColorarray(wb);
            double width = 0;
            double height = 0;
            // The formulas treat p[0]–p[1] as the top edge, p[2]–p[3] as the bottom, and p[0],
            // p[2] as the left side; the output size is chosen by whichever skew, between side
            // heights or between edge widths, is larger.
            if (Math.Abs(p[2].Y - p[0].Y - (p[3].Y - p[1].Y)) > Math.Abs(p[1].X - p[0].X - (p[3].X - p[2].X)))
            {
                // Example: p0(0,0), p1(100,10), p2(0,200), p3(100,180) give a height skew of 30
                // against a width skew of 0, so height = (200+170)/2 = 185 and width = 100×1.25 =
                // 125, which at zoom 0.5 become 370×250 pixels.
                height = ((p[2].Y - p[0].Y + p[3].Y - p[1].Y) / 2)/zoomFactor;
                width = (p[1].X - p[0].X)*1.25/ zoomFactor;
            }
            else
            {
                height = ((p[2].Y - p[0].Y)*1.25)/ zoomFactor;
                width = ((p[1].X - p[0].X + p[3].X - p[2].X)/2)/ zoomFactor;
            }
            // Each corner is moved into image pixels in the same way as in cropR before the
            // perspective is corrected into a width×height bitmap.
            wb = per.PerspectiveCorrect(
                new Point((p[0].X + scroller.HorizontalOffset) / zoomFactor, (p[0].Y + scroller.VerticalOffset) / zoomFactor),
                new Point((p[1].X + scroller.HorizontalOffset) / zoomFactor, (p[1].Y + scroller.VerticalOffset) / zoomFactor),
                new Point((p[2].X + scroller.HorizontalOffset) / zoomFactor, (p[2].Y + scroller.VerticalOffset) / zoomFactor),
                new Point((p[3].X + scroller.HorizontalOffset) / zoomFactor, (p[3].Y + scroller.VerticalOffset) / zoomFactor),
                (int)(width),
                (int)(height)
                );
            img.Width = width;
            img.Height = height;
            original = wb;
            if (!inWizard)
            {
                img.Source = wb;
            }
        }

        Stream Contrast(Stream stream, float Value, int bright)
        {
            // Turns a percentage into a squared gain; 30 gives 1.3² = 1.69.
            Value = (100.0f + Value) / 100.0f;
            Value *= Value;
            stream.Position = 0;
            BitmapImage bmp = new BitmapImage();
            bmp.SetSource(stream);
            WriteableBitmap wb = new WriteableBitmap(bmp);

            int x = 0;
            float r, g, b;
            int pixcolor=0;
            for (var i = 0; i < wb.PixelWidth; i++)
            {
                for (var j = 0; j < wb.PixelHeight; j++)
                {
                    // The pixels are stored row by row, so column i of row j sits at i + j×width.
                    x = i + (j * wb.PixelWidth);
                    pixcolor = wb.Pixels[x];

                    r = (byte)(pixcolor >> 16);
                    g = (byte)(pixcolor >> 8);
                    b = (byte)(pixcolor);
                    // Brightness is added before the contrast stretch around mid-grey.
                    r += bright;
                    g += bright;
                    b += bright;

                    r /= 255;
                    g /= 255;
                    b /= 255;

                    // Example with bright 30: red 100 becomes 130/255 ≈ 0.51, and
                    // (0.51−0.5)×1.69+0.5 ≈ 0.517, which gives 131; red 200 gives about 300 and is
                    // clamped to 255.
                    r = ((r - 0.5f) * Value + 0.5f) * 255.0f;
                    g = ((g - 0.5f) * Value + 0.5f) * 255.0f;
                    b = ((b - 0.5f) * Value + 0.5f) * 255.0f;


                    // The clamped channels are packed back as red, green and blue bytes, and the
                    // bitmap is then encoded as a JPEG at full quality.
                    wb.Pixels[x] = Clamp((int)r, 255, 0) << 16 | Clamp((int)g, 255, 0) << 8 | Clamp((int)b, 255, 0);
                }
            }


            MemoryStream ms = new MemoryStream();
            wb.SaveJpeg(ms, wb.PixelWidth, wb.PixelHeight, 0, 100);
            return ms;
        }

        byte Clamp(int value, byte max, byte min)
        {
            // The byte cast gives the in-range result, and the comparisons replace it for values
            // out of range: 300 gives 255 and −10 gives 0.
            byte result = (byte)value;
            if (value.CompareTo(max) > 0)
            {
                result = max;
            }
            if (value.CompareTo(min) < 0)
            {
                result = min;
            }
            return result;
        }
        public static Stream Resize(Stream stream, double scale, double maxWidth, double maxHeight, int cropX, int cropY)
        {
            BitmapImage bmp = new BitmapImage();
            bmp.SetSource(stream);

            Image img = new Image();
            img.Source = bmp;


            // A scale of 0 means fit within maxWidth×maxHeight without enlarging; for example,
            // 2000×1000 in 1000×1000 gives min(1, 0.5) = 0.5.
            if (scale == 0)
            {
                double scaleHeight = 1;
                double scaleWidth = 1;

                if (bmp.PixelHeight > maxHeight)
                {
                    scaleHeight = maxHeight / bmp.PixelHeight;
                }
                if (bmp.PixelWidth > maxWidth)
                {
                    scaleWidth = maxWidth / bmp.PixelWidth;
                }
                scale = Math.Min(scaleHeight, scaleWidth);
            }

            WriteableBitmap wb = new WriteableBitmap(img, new ScaleTransform() { ScaleX = scale, ScaleY = scale });


            // A positive cropX cuts a cropX×cropY window centred on the scaled image by rendering
            // it shifted left and up by half of the excess.
            if (cropX > 0)
            {
                int xC = ((int)(wb.PixelWidth * scale) - cropX) / 2;
                int yC = ((int)(wb.PixelHeight * scale) - cropY) / 2;
                img.Source = wb;
                wb = new WriteableBitmap(cropX, cropY);
                wb.Render(img, new TranslateTransform { X = -xC, Y = -yC });
                wb.Invalidate();
            }

            MemoryStream ms = new MemoryStream();
            wb.SaveJpeg(ms, wb.PixelWidth, wb.PixelHeight, 0, 100);
            return ms;
        }
        private Stream RotateStream(Stream stream,int angle)
        {
            stream.Position = 0;
            // Only non-negative multiples of 90 are accepted, and any other angle throws.
            if (angle % 90 != 0 || angle < 0)
            {
                throw new ArgumentException();
            }
            // Full turns return the same stream, rewound.
            if (angle % 360 == 0)
                return stream;
            BitmapImage bmp = new BitmapImage();
            bmp.SetSource(stream);
            WriteableBitmap wb = new WriteableBitmap(bmp);

            WriteableBitmap ret = null;
            // Quarter turns swap width and height.
            if (angle % 180 == 0)
            {
                ret = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            }
            else
            {
                ret = new WriteableBitmap(wb.PixelHeight, wb.PixelWidth);
            }

            for (int x = 0; x < wb.PixelWidth; x++)
            {
                for (int y = 0; y < wb.PixelHeight; y++)
                {
                    switch (angle % 360)
                    {
                        case 90:
                            // A clockwise quarter turn: source (x,y) goes to column H−1−y of row
                            // x; in a 4×2 image, pixel (0,0) lands at (1,0) of the 2×4 result.
                            ret.Pixels[wb.PixelHeight - y - 1 + (x * ret.PixelWidth)] = wb.Pixels[x + (y * wb.PixelWidth)];
                            break;
                        case 180:
                            // Mirrors both axes: (x,y) goes to (W−1−x, H−1−y).
                            ret.Pixels[wb.PixelWidth - x - 1 + ((wb.PixelHeight - y - 1) * wb.PixelWidth)] = wb.Pixels[x + (y * wb.PixelWidth)];
                            break;
                        case 270:
                            // A counter-clockwise quarter turn: (x,y) goes to column y of row
                            // W−1−x.
                            ret.Pixels[y + ((wb.PixelWidth - x - 1) * ret.PixelWidth)] = wb.Pixels[x + (y * wb.PixelWidth)];
                            break;
                    }
                }
            }
            MemoryStream ms = new MemoryStream();
            ret.SaveJpeg(ms, ret.PixelWidth, ret.PixelHeight, 0, 100);
            return ms;
        }
        void zoomIn()
        {
            // Steps of 0.1, allowed only while zoomFactor is below 10.
            if (zoomFactor < 10)
            {
                zoomFactor += 0.1;
                // While the picker is open, zooming re-renders the three previews at the new scale
                // instead of resizing img.
                if (pnOptimize.Visibility == Visibility.Visible)
                {
                    showOptimizations();
                    return;
                }
                double x = original.PixelWidth;
                double y = original.PixelHeight;
                // With a rotation, the displayed size grows by the sine projections, as in drawIt.
                if (rotate > 0)
                {
                    y += Math.Abs((int)(x * Math.Sin(rotate * Math.PI / 180)));
                    x += Math.Abs((int)(y * Math.Sin(rotate * Math.PI / 180)));
                }
                img.Width = x * zoomFactor;
                img.Height = y * zoomFactor;
            }
        }
        void zoomOut()
        {
            // Steps down by 0.1 only while zoomFactor is above 0.1.
            if (zoomFactor > 0.1)
            {
                zoomFactor -= 0.1;
                if (pnOptimize.Visibility == Visibility.Visible)
                {
                    showOptimizations();
                    return;
                }
                double x = original.PixelWidth;
                double y = original.PixelHeight;
                if (rotate > 0)
                {
                    y += Math.Abs((int)(x * Math.Sin(rotate * Math.PI / 180)));
                    x += Math.Abs((int)(y * Math.Sin(rotate * Math.PI / 180)));
                }
                img.Width = x * zoomFactor;
                img.Height = y * zoomFactor;
            }
        }
        void showOptimizations()
        {
            drawmode = _drawmode.picker;

            BitmapImage bmpimage = new BitmapImage();
            Stream s0 = new MemoryStream();
            // A 480×240 window from the centre of the capture, at the current zoom, is shared by
            // all three previews.
            s0 = Resize(capturedImage, zoomFactor, 0, 0, 480, 240);
            
            // A translucent 72×480 strip drawn at X = 408 covers the rightmost 72 pixels of each
            // 480-wide preview.
            Rectangle extruder = new Rectangle();
            extruder.Width = 72;
            extruder.Height = 480;
            extruder.Fill=new SolidColorBrush(App.getColor(4));
            extruder.Opacity = 0.6;
            bmpimage = new BitmapImage();
            bmpimage.SetSource(s0);
            img2.Source = bmpimage;

            WriteableBitmap wbe = new WriteableBitmap(img2, null);
            wbe.Render(extruder, new TranslateTransform { X = 408 });
            wbe.Invalidate();
            img2.Source = wbe;


            


            bmpimage = new BitmapImage();
            // Contrast rewinds s0 before decoding, so the same preview stream serves both adjusted
            // variants.
            bmpimage.SetSource(Contrast(s0, 30, 30));
            img1.Source = bmpimage;

            wbe = new WriteableBitmap(img1, null);
            wbe.Render(extruder, new TranslateTransform { X = 408 });
            wbe.Invalidate();
            img1.Source = wbe;






            bmpimage = new BitmapImage();
            bmpimage.SetSource(Contrast(s0, 30, -30));
            img3.Source = bmpimage;

            wbe = new WriteableBitmap(img3, null);
            wbe.Render(extruder, new TranslateTransform { X = 408 });
            wbe.Invalidate();
            img3.Source = wbe;            
            barZoom.Visibility = Visibility.Collapsed;
        }
        WriteableBitmap drawIt()
        {
            //quick decide to edit or not
            Image i = new Image();
            i.Source = original;
            // Starts from a rendered copy of original, so the rotate and crop steps below do not
            // draw onto original itself.
            WriteableBitmap wb = new WriteableBitmap(i, null);
            if (rotate != 0)
            {
                int angle = rotate;
                i.Source = null;
                int width = original.PixelWidth;
                int height = original.PixelHeight;
                int h = 0;
                int w = 0;
                if (angle != 0)
                {
                    // The target grows by the sine projections; for example, 30° on 400×300 gives
                    // w = 200 and h = 150, so the bitmap is 550×500.
                    w = Math.Abs((int)(width * Math.Sin(angle * Math.PI / 180)));
                    h = Math.Abs((int)(height * Math.Sin(angle * Math.PI / 180)));
                    wb = new WriteableBitmap(width + h, height + w);
                    wb.Render(i, new RotateTransform { CenterX = angle > 0 ? 0 : width, CenterY = angle > 0 ? height : 0, Angle = angle });
                    wb.Invalidate();
                }
            }




            // A pending crop is rendered into a crop-sized bitmap, shifted by its origin, and
            // becomes the new original; clearing crop and rotate stops them being applied twice.
            if (crop != null)
            {
                i.Source = wb;
                i.Width = wb.PixelWidth;
                i.Height = wb.PixelHeight;

                wb = new WriteableBitmap((int)crop.width, (int)crop.height);
                wb.Render(i, new TranslateTransform { X = -crop.x, Y = -crop.y });
                wb.Invalidate();
                original = wb;
                crop = null;
                rotate = 0;
            }
            if (wb == null)
            {
                wb = original;
            }
            return wb;
        }
        private void btnrotate_Click(object sender, RoutedEventArgs e)
        {
            // The image is re-encoded, turned 90° clockwise by RotateStream (which rewinds the
            // stream), decoded back into original and refitted to the width.
            MemoryStream ms = new MemoryStream();
            original.SaveJpeg(ms, original.PixelWidth, original.PixelHeight, 0, 100);
            original.SetSource(RotateStream(ms, 90));
            img.Source = drawIt();
            fit();            
        }
        private void btnFit_Click(object sender, RoutedEventArgs e)
        {
            fit();
        }
        private void btnZoomin_Click(object sender, RoutedEventArgs e)
        {
            zoomIn();
        }

        private void btnZoomout_Click(object sender, RoutedEventArgs e)
        {
            zoomOut();
        }

        private void btnCrop_Click(object sender, RoutedEventArgs e)
        {
            startCrop();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // While cropping, Save means finishing the crop; in the picker it applies the chosen
            // variant. Neither leaves the page.
            if (drawmode == _drawmode.cropping)
            {
                endcrop();
                return;
            }
            if (drawmode == _drawmode.picker)
            {
                // pick1 selects the brightened version, pick2 the unmodified one, and anything
                // else the darkened one.
                if (pick1.IsChecked == true)
                {
                    setImage(1);
                }
                else if (pick2.IsChecked == true)
                {
                    setImage(0);
                }
                else
                {
                    setImage(2);
                }
                return;
            }
            // A trash wins over any image; with no image and no trash, nothing is written, but the
            // note is still passed back.
            if (deleteScan) 
            {
                delete();
            }
            else if (original != null)
            {
                save();
            }
            // Must be set before GoBack, because OnNavigatedFrom runs during the navigation.
            saved = true;
            NavigationService.GoBack();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (drawmode == _drawmode.cropping)
            {
                // Cancelling the crop in the wizard keeps the uncropped photo and still goes on to
                // the picker.
                drawmode = _drawmode.none;
                if (inWizard)
                {  
                    MemoryStream ms = new MemoryStream();
                    original.SaveJpeg(ms, original.PixelWidth, original.PixelHeight, 0, 100);
                    capturedImage = ms;
                    gotoOptimize();
                }                
                if (ApplicationBar.Buttons.Count > 2)
                {
                    ApplicationBar.Buttons.RemoveAt(1);
                    ApplicationBar.Buttons.RemoveAt(1);
                }
                canvas.Visibility = Visibility.Collapsed;
                barZoom.Visibility = Visibility.Visible;
                canvas.Children.Clear();
                cropArea = null;
                return;
            }
            // Cancelling the picker shows the unmodified capture.
            if (drawmode == _drawmode.picker)
            {
                setImage(0);
                return;
            }
            // Leaving without setting saved, so OnNavigatedFrom passes nothing back.
            NavigationService.GoBack();
        }
        private void btnTrash_Click(object sender, RoutedEventArgs e)
        {
            // Drops the image and every pending edit, and removes the crop buttons if they are
            // present; the file itself is removed only when Save runs delete().
            original = null;
            rotate = 0;
            crop = null;
            img.Source =null;
            inWizard = false;
            canvas.Visibility = Visibility.Collapsed;
            cropArea = null;
            canvas.Children.Clear();
            drawmode = _drawmode.none;
            barZoom.Visibility = Visibility.Collapsed;
            lbempty.Visibility = Visibility.Visible;
            btnTrash.Visibility = Visibility.Collapsed;
            lbempty.Text = torroFen.locals.AppResources.noreceipt;
            if (ApplicationBar.Buttons.Count > 2)
            {
                this.ApplicationBar.Buttons.RemoveAt(1);
                ApplicationBar.Buttons.RemoveAt(1);
            }
            deleteScan = true;
        }
        void save()
        {
            // A record without an ID gets the temp name, so the image can be kept before the
            // record exists.
            if (ID == null)
            {
                ID = "temp";
                filename = "temp.jpg";
            }
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.DirectoryExists("receipts"))
            {
                store.CreateDirectory("receipts");
            }
            IsolatedStorageFileStream iso = store.CreateFile("receipts\\" + filename);
            // CreateFile overwrites any existing file; the stored copy is a JPEG at quality 88.
            original.SaveJpeg(iso, original.PixelWidth, original.PixelHeight, 0, 88);
            iso.Close();
            store.Dispose();
            // Temp images are not queued for sync; a saved file is queued with false, while
            // delete() queues with true.
            if (ID != "temp")
            App.queueSync("receipts\\" + filename, false);
        }
        void delete()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // Nothing is queued when no stored file exists.
            if (store.FileExists("receipts\\" + filename))
            {
                store.DeleteFile("receipts\\" + filename);
                App.queueSync("receipts\\" + filename, true);
            }            
            store.Dispose();
        }

        private void getfile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An empty stored key means no Dropbox account is linked, so an error is shown and
            // nothing is requested.
            string key = App.settings.getSetting("dropkey", "");
            string secret = App.settings.getSetting("dropsec", "");
            if (key == "")
            {
                MessageBox.Show(locals.SettResources.dropboxerror);
                return;
            }
            // Dimmed to show that the request has started; it stays dimmed if the download fails.
            getfile.Opacity = 0.3;
            
            WP7Dropbox dropbox = new WP7Dropbox(
            "DROPBOX_APP_KEY",
            "DROPBOX_APP_SECRET"
            );
            dropbox.userToken = new Token { token = key, secret = secret };

            // The remote path is the configured folder, "My receipts" by default, followed by the
            // local file name.
            string file = "/" + App.settings.getSetting("dropdir", "My receipts") + "/" + filename;

            DownloadProgressChangedEventHandler progress = new DownloadProgressChangedEventHandler((a, b) =>
                {

                });
            OpenReadCompletedEventHandler completed = new OpenReadCompletedEventHandler((a, b) =>
                {
                    // Reading b.Result throws when the download failed, so the catch handles
                    // network errors as well as data that cannot be decoded.
                    try
                    {
                        // This read advances the result stream, so it is rewound before SetSource decodes it.
                        byte[] data = new byte[b.Result.Length];
                        b.Result.Read(data, 0, (int)b.Result.Length);
                        b.Result.Position = 0;
                        BitmapImage bmpimage = new BitmapImage();
                        bmpimage.SetSource(b.Result);
                        // A successful download is shown like a stored image, and the download
                        // control is hidden.
                        original = new WriteableBitmap(bmpimage);
                        img.Source = drawIt();
                        barZoom.Visibility = Visibility.Visible;
                        fit();
                        getfile.Visibility = Visibility.Collapsed;
                    }
                    catch
                    {
                        MessageBox.Show(locals.SettResources.dropboxerror);
                    }
                });
            dropbox.filesget(file, progress, completed);
        }
    }
}
