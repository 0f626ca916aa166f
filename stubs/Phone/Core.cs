// Stand-in for Silverlight's property system and UI thread: DependencyObject, DependencyProperty,
// Dispatcher, DispatcherTimer and CompositionTarget. Everything posted runs on one UI thread, in the
// order posted; the host pumps it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        internal object DefaultValue;
    }

    public class DependencyProperty
    {
        internal string Name;
        internal Type PropertyType;
        internal PropertyMetadata Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, PropertyType = propertyType, Metadata = typeMetadata ?? new PropertyMetadata(null) };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>Raised with the property's name after any change, for bindings that read it.</summary>
        internal event Action<string> Changed;

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value) && Changed != null)
                Changed(dp.Name);
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread's queue. BeginInvoke may be called from any thread.</summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        /// <summary>Background operations (such as a BackgroundWorker) whose completion is still to be posted.</summary>
        internal int Outstanding;
        /// <summary>The thread the host runs the app on, while it runs it.</summary>
        internal Thread UiThread;

        /// <summary>As on the phone, a bitmap's pixels may be touched on the UI thread alone.</summary>
        internal void VerifyAccess()
        {
            if (UiThread != null && Thread.CurrentThread != UiThread)
                throw new UnauthorizedAccessException("Invalid cross-thread access.");
        }

        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
        }


        /// <summary>Runs what is posted, waiting for running background work, until nothing is left.
        /// Timers whose time has come tick, and each round is one frame of CompositionTarget.Rendering.</summary>
        internal void Pump()
        {
            while (true)
            {
                Action next = null;
                lock (queue)
                {
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                    else if (Volatile.Read(ref Outstanding) > 0)
                    {
                        Monitor.Wait(queue, 20);
                        continue;
                    }
                }
                if (next != null)
                {
                    next();
                    continue;
                }
                foreach (DispatcherTimer timer in Timers.ToArray())
                    if (timer.IsEnabled && DateTime.UtcNow >= timer.Due)
                        timer.Fire();
                CompositionTarget.Frame();
                var root = Application.Current == null ? null : Application.Current.RootVisual as FrameworkElement;
                if (root != null && root.LayoutPass())
                    continue;
                lock (queue)
                    if (queue.Count == 0 && Outstanding == 0)
                        return;
            }
        }
    }

    /// <summary>Posts continuations, such as a BackgroundWorker's completion, to the UI thread.</summary>
    internal class UiContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) { Dispatcher.Current.BeginInvoke(() => d(state)); }
        public override void OperationStarted() { Interlocked.Increment(ref Dispatcher.Current.Outstanding); }
        public override void OperationCompleted() { Dispatcher.Current.BeginInvoke(() => Interlocked.Decrement(ref Dispatcher.Current.Outstanding)); }
        public override SynchronizationContext CreateCopy() { return this; }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;
        internal DateTime Due;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            if (!Dispatcher.Current.Timers.Contains(this))
                Dispatcher.Current.Timers.Add(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.Timers.Remove(this);
        }

        internal void Fire()
        {
            Due = DateTime.UtcNow + Interval;
            if (Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Media
{
    public static class CompositionTarget
    {
        /// <summary>Raised once a frame on the UI thread.</summary>
        public static event EventHandler Rendering;

        internal static void Frame()
        {
            if (Rendering != null)
                Rendering(null, EventArgs.Empty);
        }
    }
}

namespace System.Windows
{
    /// <summary>Where the phone's dialogs, tasks and notices talk to the person using it.</summary>
    internal static class PhoneIO
    {
        internal static System.IO.TextReader In = Console.In;
        internal static System.IO.TextWriter Out = Console.Out;
        private static readonly object gate = new object();

        internal static void Say(string text)
        {
            lock (gate)
            {
                Out.WriteLine(text);
                Out.Flush();
            }
        }

        internal static string Ask(string question)
        {
            Say(question);
            return In.ReadLine();
        }
    }
}
