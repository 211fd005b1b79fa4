// Stand-in of Microsoft.Phone.Scheduler: scheduled actions (the periodic agent task, reminders) kept in one list, each
// addition and removal told to the host; the agent base classes that the host invokes and that report completion.
using System;
using System.Collections.Generic;
using WindowsPhone;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
            IsEnabled = true;
            BeginTime = DateTime.Now;
            ExpirationTime = DateTime.MaxValue;
        }

        public string Name { get; private set; }
        public DateTime BeginTime { get; set; }
        public DateTime ExpirationTime { get; set; }
        public bool IsEnabled { get; internal set; }
        public bool IsScheduled { get; internal set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
        public string Description { get; set; }
        public DateTime LastScheduledTime { get; internal set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        // As the phone: a periodic task lasts two weeks unless told otherwise.
        public PeriodicTask(string name) : base(name) { ExpirationTime = DateTime.Now.AddDays(14); }
    }

    public abstract class ScheduledNotification : ScheduledAction
    {
        protected ScheduledNotification(string name) : base(name) { }
        public string Title { get; set; }
        public string Content { get; set; }
        public Uri NavigationUri { get; set; }
    }

    public sealed class Reminder : ScheduledNotification
    {
        public Reminder(string name) : base(name) { }
    }

    public static class ScheduledActionService
    {
        static readonly List<ScheduledAction> actions = new List<ScheduledAction>();

        public static ScheduledAction Find(string name)
        {
            lock (actions) return actions.Find(a => a.Name == name);
        }

        // As the phone: a name can be scheduled once.
        public static void Add(ScheduledAction action)
        {
            lock (actions)
            {
                if (actions.Exists(a => a.Name == action.Name))
                    throw new InvalidOperationException("BNS Error: The action is already scheduled: " + action.Name);
                actions.Add(action);
            }
            action.IsScheduled = true;
            ScheduledNotification n = action as ScheduledNotification;
            if (n != null)
                PhoneHost.Show("reminder add name=" + n.Name + " begin=" + n.BeginTime.ToString("yyyy-MM-dd HH:mm") + " title=" + n.Title + " content=" + n.Content);
            else
                PhoneHost.Show("agent add name=" + action.Name + " expires=" + action.ExpirationTime.ToString("yyyy-MM-dd") + " description=" + ((ScheduledTask)action).Description);
        }

        // As the phone: removing a name that is not scheduled throws.
        public static void Remove(string name)
        {
            lock (actions)
            {
                ScheduledAction a = actions.Find(x => x.Name == name);
                if (a == null) throw new InvalidOperationException("BNS Error: The action is not scheduled: " + name);
                actions.Remove(a);
                a.IsScheduled = false;
            }
            PhoneHost.Show("scheduled remove name=" + name);
        }

        // Nothing scheduled (for a fresh start of the phone).
        internal static void Reset()
        {
            lock (actions) actions.Clear();
        }
    }

    public abstract class BackgroundAgent
    {
        // Set when the agent says it is done (or gives up); the host waits for it.
        internal volatile bool IsCompleted;
        internal volatile bool IsAborted;

        protected void NotifyComplete()
        {
            IsCompleted = true;
            PhoneHost.Show("agent complete");
        }

        protected void Abort()
        {
            IsCompleted = IsAborted = true;
            PhoneHost.Show("agent abort");
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected virtual void OnInvoke(ScheduledTask task) { }

        // The host runs the agent once with its task.
        internal void Invoke(ScheduledTask task)
        {
            task.LastScheduledTime = DateTime.Now;
            OnInvoke(task);
        }
    }
}
