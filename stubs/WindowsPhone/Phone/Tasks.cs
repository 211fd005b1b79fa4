// Stand-in of Microsoft.Phone.Tasks: each launcher tells the host what the phone would open (e-mail, SMS, browser,
// marketplace, share); the camera chooser answers with the JPEG the host was given, or Cancel when it has none.
using System;
using System.IO;
using System.Windows;
using WindowsPhone;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None = 0, OK = 1, Cancel = 2 }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs() { }
        public TaskEventArgs(TaskResult taskResult) { TaskResult = taskResult; }
        public TaskResult TaskResult { get; set; }
        public Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult() { }
        public PhotoResult(TaskResult taskResult) : base(taskResult) { }
        public Stream ChosenPhoto { get; internal set; }
        public string OriginalFileName { get; internal set; }
    }

    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : EventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        public abstract void Show();

        // The answer comes later, on the UI thread, as the phone returns to the app.
        internal void Complete(TTaskEventArgs e)
        {
            // The app is never left while a task shows, so no page gets OnNavigatedFrom or
            // OnNavigatedTo around it. The phone leaves the app and comes back to it before
            // Completed.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (Completed != null) Completed(this, e);
            });
        }
    }

    public sealed class CameraCaptureTask : ChooserBase<PhotoResult>
    {
        public override void Show()
        {
            byte[] photo = PhoneHost.CameraPhoto;
            PhoneHost.Show("camera " + (photo == null ? "cancel" : "photo bytes=" + photo.Length));
            if (photo == null)
                Complete(new PhotoResult(TaskResult.Cancel));
            else
                Complete(new PhotoResult(TaskResult.OK) { ChosenPhoto = new MemoryStream(photo), OriginalFileName = "camera.jpg" });
        }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { PhoneHost.Show("email to=" + To + " subject=" + Subject + " body=" + Body); }
    }

    public sealed class SmsComposeTask
    {
        public string To { get; set; }
        public string Body { get; set; }
        public void Show() { PhoneHost.Show("sms to=" + To + " body=" + Body); }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public string URL { get; set; }
        public void Show() { PhoneHost.Show("browser uri=" + (Uri != null ? Uri.OriginalString : URL)); }
    }

    public enum MarketplaceContentType { Applications = 1, Music = 2 }

    public sealed class MarketplaceDetailTask
    {
        public MarketplaceDetailTask() { ContentType = MarketplaceContentType.Applications; }
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() { PhoneHost.Show("marketplace detail id=" + ContentIdentifier + " type=" + ContentType); }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show() { PhoneHost.Show("marketplace review"); }
    }

    public sealed class ShareLinkTask
    {
        public string Title { get; set; }
        public Uri LinkUri { get; set; }
        public string Message { get; set; }
        public void Show() { PhoneHost.Show("share title=" + Title + " link=" + (LinkUri == null ? "" : LinkUri.OriginalString) + " message=" + Message); }
    }
}
