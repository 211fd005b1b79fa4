// Stand-in of the phone's UI thread (System.Windows.Threading): one queue that the host pumps on its own thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
    }

    public class Dispatcher
    {
        readonly Queue<Action> queue = new Queue<Action>();
        internal Thread uiThread;

        public bool CheckAccess() { return uiThread == null || uiThread == Thread.CurrentThread; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (queue) queue.Enqueue(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        // Runs what is queued, and what that queues, until the queue is empty. Returns how many ran.
        internal int Pump()
        {
            int n = 0;
            while (true)
            {
                Action a;
                lock (queue)
                {
                    if (queue.Count == 0) return n;
                    a = queue.Dequeue();
                }
                n++;
                WindowsPhone.PhoneHost.Run(a);
            }
        }
    }

    public class DispatcherTimer
    {
        Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return timer != null; } }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(x => Deployment.Current.Dispatcher.BeginInvoke(() => { if (timer != null && Tick != null) Tick(this, EventArgs.Empty); }),
                null, Interval, Interval);
        }

        public void Stop()
        {
            if (timer != null) timer.Dispose();
            timer = null;
        }
    }

    // Posts the completions of WCF clients and WebClient to the UI thread, as Silverlight does.
    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) { Deployment.Current.Dispatcher.BeginInvoke(() => d(state)); }
        public override void Send(SendOrPostCallback d, object state) { d(state); }
        public override SynchronizationContext CreateCopy() { return this; }
    }
}
