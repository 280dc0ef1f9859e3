// Stands in for what the app's code needs of a phone's Xamarin.Forms platform (Platform.iOS): the UI loop,
// Device.PlatformServices, system resources, the store behind Application.Properties, the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    /// <summary>The UI thread's loop: posted work runs when the phone pumps it; async void handlers count
    /// themselves in and out (OperationStarted/Completed).</summary>
    sealed class UiLoop : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        int ops;
        public int Thread = Environment.CurrentManagedThreadId;
        public Action<Exception> Crash = e => { };
        public int Ops => Volatile.Read(ref ops);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) { queue.Enqueue((d, state)); Monitor.PulseAll(queue); }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == Thread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override void OperationStarted() => Interlocked.Increment(ref ops);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref ops);
            lock (queue) Monitor.PulseAll(queue);
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what is queued, waiting up to waitMs for the first item; true if it ran any. An
        /// exception (an async void handler's lands here) goes to Crash.</summary>
        public bool Pump(int waitMs)
        {
            for (bool ran = false; ; ran = true)
            {
                (SendOrPostCallback d, object s) item;
                lock (queue)
                {
                    if (queue.Count == 0 && !ran && waitMs > 0) Monitor.Wait(queue, waitMs);
                    if (queue.Count == 0) return ran;
                    item = queue.Dequeue();
                }
                try { item.d(item.s); }
                catch (Exception e) { Crash(e); }
            }
        }
    }

    /// <summary>Device.PlatformServices of an iOS phone; what Xamarin.Forms does not call here throws.</summary>
    sealed class Services : IPlatformServices, ISystemResourcesProvider
    {
        public Func<UiLoop> Loop;
        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != Loop().Thread;
        public string RuntimePlatform => Device.iOS;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => Loop().Post(_ => action(), null);
        public Ticker CreateTicker() => new LoopTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        // iOS's sizes in points.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro or NamedSize.Caption => 12,
            NamedSize.Small => 14,
            NamedSize.Large or NamedSize.Subtitle => 22,
            NamedSize.Title => 28,
            _ => 17,
        };

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() => { if (!callback()) timer.Dispose(); }),
                null, interval, interval);
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => default;
        public Color GetNamedColor(string name) => Color.Default;
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken token) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>Animation frames, posted to the UI loop every 16 ms while something animates.</summary>
        sealed class LoopTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() =>
                timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }
    }

    /// <summary>Application.Properties in a file, "name=Type:value" a line (MemberID=Int32:7). Loading completes
    /// at once: Properties blocks on it.</summary>
    sealed class PropsFile : IDeserializer
    {
        public string Path;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> props = new Dictionary<string, object>();
            if (File.Exists(Path))
                foreach (var line in File.ReadAllLines(Path))
                {
                    int eq = line.IndexOf('='), colon = line.IndexOf(':', eq + 1);
                    if (eq <= 0 || colon < 0) continue;
                    var type = Type.GetType("System." + line.Substring(eq + 1, colon - eq - 1));
                    props[line.Substring(0, eq)] = Convert.ChangeType(line.Substring(colon + 1), type, CultureInfo.InvariantCulture);
                }
            return Task.FromResult(props);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllLines(Path, properties.Where(p => p.Value != null).Select(p =>
                $"{p.Key}={p.Value.GetType().Name}:{Convert.ToString(p.Value, CultureInfo.InvariantCulture)}"));
            return Task.CompletedTask;
        }
    }

    /// <summary>The console: what the UI thread writes during a command goes into its output.</summary>
    sealed class Tee : TextWriter
    {
        public TextWriter Inner;
        public StringWriter Capture;
        public int Thread;
        public override Encoding Encoding => Inner.Encoding;
        TextWriter Target => Capture != null && Environment.CurrentManagedThreadId == Thread ? Capture : Inner;
        public override void Write(char value) => Target.Write(value);
        public override void Write(string value) => Target.Write(value);
        public override void Write(char[] buffer, int index, int count) => Target.Write(buffer, index, count);
        public override void Flush() => Inner.Flush();
    }
}
