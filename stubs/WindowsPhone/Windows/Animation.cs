// Stand-in of Silverlight's animations (System.Windows.Media.Animation): nothing moves; a Storyboard's Begin sets each
// animated property to its end value at once and then raises Completed (unless it repeats forever).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this() { TimeSpan = timeSpan; HasTimeSpan = true; }
        public TimeSpan TimeSpan { get; private set; }
        public bool HasTimeSpan { get; private set; }
        public static Duration Automatic { get { return new Duration(); } }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        public RepeatBehavior(double count) : this() { Count = count; HasCount = true; }
        public double Count { get; private set; }
        public bool HasCount { get; private set; }
        public bool IsForever { get; private set; }
        public static RepeatBehavior Forever { get { return new RepeatBehavior { IsForever = true }; } }
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan t) { return new KeyTime { TimeSpan = t }; }
    }

    public class Timeline : DependencyObject
    {
        public event EventHandler Completed;
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public double SpeedRatio { get; set; } = 1;
        internal FrameworkElement NameScope;
        internal string TargetName;
        internal string TargetProperty;
        internal DependencyObject Target;
        internal void RaiseCompleted() { if (Completed != null) Completed(this, EventArgs.Empty); }
        internal virtual object EndValue() { return null; }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        readonly PresentationFrameworkCollection<Timeline> children = new PresentationFrameworkCollection<Timeline>();
        public PresentationFrameworkCollection<Timeline> Children { get { return children; } }

        public static void SetTargetName(Timeline element, string name) { element.TargetName = name; }
        public static string GetTargetName(Timeline element) { return element.TargetName; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path.Path; }
        public static PropertyPath GetTargetProperty(Timeline element) { return new PropertyPath(element.TargetProperty); }
        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Target = target; }

        public void Begin()
        {
            foreach (Timeline t in children) Apply(t);
            if (!RepeatBehavior.IsForever) Deployment.Current.Dispatcher.BeginInvoke(RaiseCompleted);
        }

        /// <summary>
        /// Stop, Pause, Resume, Seek and SkipToFill do nothing here. In Silverlight, Stop gives the
        /// animated properties back their values from before Begin; here the end values that Begin
        /// set stay.
        /// </summary>
        public void Stop() { }
        public void Pause() { }
        public void Resume() { }
        public void Seek(TimeSpan offset) { }
        public void SkipToFill() { }

        void Apply(Timeline t)
        {
            // AutoReverse, BeginTime, SpeedRatio and any repeat count are ignored, and the end
            // value is always set. In Silverlight an AutoReverse timeline ends at its start value.
            object end = t.EndValue();
            if (end == null || t.TargetProperty == null) return;
            string name = t.TargetName ?? TargetName;
            object target = t.Target ?? Target;
            if (target == null && name != null)
            {
                FrameworkElement scope = t.NameScope ?? NameScope;
                target = scope == null ? null : scope.FindName(name);
            }
            // A target that cannot be resolved is skipped here without error, while in Silverlight
            // Begin throws when it cannot find the named element.
            if (target == null) return;
            // "Opacity" or "(UIElement.RenderTransform).(CompositeTransform.TranslateX)": follow each step.
            string[] steps = t.TargetProperty.Replace("(", "").Replace(")", "").Split(new[] { '.' });
            List<string> props = new List<string>();
            for (int i = 0; i < steps.Length; i++)
            {
                if (i + 1 < steps.Length && t.TargetProperty.Contains("(")) { props.Add(steps[i + 1]); i++; }
                else props.Add(steps[i]);
            }
            for (int i = 0; i < props.Count && target != null; i++)
            {
                PropertyInfo p = target.GetType().GetProperty(props[i]);
                if (p == null) return;
                if (i < props.Count - 1) { target = p.GetValue(target); continue; }
                p.SetValue(target, Xaml.XamlLoader.ConvertValue(p.PropertyType, end));
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public object EasingFunction { get; set; }
        /// <summary>
        /// A By with no From gives no end value here, so the property is left as it is. Silverlight
        /// ends such an animation at the property's base value plus By.
        /// </summary>
        internal override object EndValue() { return To.HasValue ? (object)To.Value : (From.HasValue && By.HasValue ? (object)(From.Value + By.Value) : null); }
    }

    public class ColorAnimation : Timeline
    {
        public Color? From { get; set; }
        public Color? To { get; set; }
        internal override object EndValue() { return To.HasValue ? (object)To.Value : null; }
    }

    public class PointAnimation : Timeline
    {
        public Point? From { get; set; }
        public Point? To { get; set; }
        internal override object EndValue() { return To.HasValue ? (object)To.Value : null; }
    }

    [ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        readonly PresentationFrameworkCollection<ObjectKeyFrame> keyFrames = new PresentationFrameworkCollection<ObjectKeyFrame>();
        public PresentationFrameworkCollection<ObjectKeyFrame> KeyFrames { get { return keyFrames; } }
        internal override object EndValue() { return keyFrames.Count == 0 ? null : keyFrames[keyFrames.Count - 1].Value; }
    }

    [ContentProperty("KeyFrames")]
    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        readonly PresentationFrameworkCollection<DoubleKeyFrame> keyFrames = new PresentationFrameworkCollection<DoubleKeyFrame>();
        public PresentationFrameworkCollection<DoubleKeyFrame> KeyFrames { get { return keyFrames; } }
        internal override object EndValue() { return keyFrames.Count == 0 ? null : (object)keyFrames[keyFrames.Count - 1].Value; }
    }

    public class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    public class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    public class EasingDoubleKeyFrame : DoubleKeyFrame { }
    public class LinearDoubleKeyFrame : DoubleKeyFrame { }
    public class DiscreteDoubleKeyFrame : DoubleKeyFrame { }
}
