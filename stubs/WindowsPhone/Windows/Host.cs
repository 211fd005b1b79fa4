// Stand-in of the phone itself, as the platform stand-in sees it: what the device answers (message boxes, camera,
// device id, marketplace licence) and what it shows (launchers, toasts, tiles), for the phone program and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace WindowsPhone
{
    public static class PhoneHost
    {
        public static readonly List<string> Shown = new List<string>();
        public static event Action<string> Showing;
        // The user's answer to a message box: text, caption, buttons → choice.
        public static Func<string, string, MessageBoxButton, MessageBoxResult> AnswerMessageBox = (t, c, b) => MessageBoxResult.OK;
        public static byte[] CameraPhoto;
        public static string DeviceId = "0123456789abcdef0123456789abcdef01234567";
        public static bool Trial = true;
        // Set when an exception escaped the app and it was not handled: the phone closes the app.
        public static Exception Crash;

        public static void Show(string what)
        {
            lock (Shown) Shown.Add(what);
            if (Showing != null) Showing(what);
        }

        public static string StoreRoot()
        {
            return IsolatedStorageFile.GetUserStoreForApplication().Root;
        }

        public static Stream OpenAppResource(string path)
        {
            System.Windows.Resources.StreamResourceInfo r = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            return r == null ? null : r.Stream;
        }

        // Makes the calling thread the phone's UI thread.
        public static void StartUiThread()
        {
            Deployment.Current.Dispatcher.uiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            // As on the phone, an exception that escapes the app's code on another thread goes to
            // Application.UnhandledException on the UI thread; that thread stops there, the app goes on.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                Exception ex = (Exception)e.ExceptionObject;
                Deployment.Current.Dispatcher.BeginInvoke(() => { throw new TargetInvocationException(ex); });
                Thread.Sleep(Timeout.Infinite);
            };
        }

        // Runs app code as the phone does: an exception that escapes it goes to Application.UnhandledException.
        public static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex, false);
                if (Application.Current != null) Application.Current.RaiseUnhandledException(e);
                if (!e.Handled) Crash = ex;
            }
        }

        // Pumps the UI queue until nothing has come for quietMs (work on pool threads may still post to it), or until
        // maxMs have passed.
        public static void Pump(int quietMs = 100, int maxMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(maxMs);
            DateTime quiet = DateTime.Now.AddMilliseconds(quietMs);
            while (DateTime.Now < end && DateTime.Now < quiet)
            {
                if (Deployment.Current.Dispatcher.Pump() > 0) quiet = DateTime.Now.AddMilliseconds(quietMs);
                else Thread.Sleep(10);
            }
        }

        // Pumps until the condition holds or maxMs have passed; returns the condition.
        public static bool PumpUntil(Func<bool> done, int maxMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(maxMs);
            while (!done() && DateTime.Now < end)
            {
                if (Deployment.Current.Dispatcher.Pump() == 0) Thread.Sleep(10);
            }
            return done();
        }
    }
}
