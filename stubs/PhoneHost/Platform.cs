// Stand-in phone host (the platform's part): what a Xamarin.Forms platform project (Android) gives Forms at run time,
// made headless: the platform services, one UI thread with its SynchronizationContext, the animation ticker, the user
// store, the system resources and the device info of a 360x640 phone screen.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    // The UI thread: a queue of work pumped by one thread. Ticker items are animation frames; they do not count as
    // work when the host waits for the app to settle, except that transitions (animations shorter than a second)
    // count as busy until they end. Endless decorations (the loading page's loops) are longer, so they never hold it.
    public sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback call, object state, bool ticker)> queue = new();
        static readonly IDictionary animations = (IDictionary)typeof(AnimationExtensions)
            .GetField("s_animations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        static PropertyInfo lengthProperty;
        readonly Stopwatch clock = Stopwatch.StartNew();
        int pendingWork;
        long lastWork;
        volatile bool animating;
        public Thread Thread { get; }
        public Func<bool> Idle;                       // runs when the queue holds no more work; true = it changed something
        public event Action<Exception> Error;

        public UiLoop()
        {
            Thread = new Thread(Pump) { IsBackground = true, Name = "UI" };
            Thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == Thread;
        public long QuietMs => Volatile.Read(ref pendingWork) > 0 || animating ? 0 : clock.ElapsedMilliseconds - Interlocked.Read(ref lastWork);
        public void Touch() => Interlocked.Exchange(ref lastWork, clock.ElapsedMilliseconds);

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pendingWork);
            queue.Add((d, state, false));
        }

        public void PostTicker(Action a) => queue.Add((_ => a(), null, true));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null) throw new TargetInvocationException(error.Message, error);
        }

        public override SynchronizationContext CreateCopy() => this;

        void Pump()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                bool ended = false;
                try { item.call(item.state); }
                catch (Exception e) { Error?.Invoke(e); }
                if (item.ticker)
                {
                    bool was = animating;
                    animating = ShortAnimationRunning();
                    ended = was && !animating;
                    if (ended) Touch();
                }
                else
                {
                    Touch();
                    Interlocked.Decrement(ref pendingWork);
                }
                if ((ended || !item.ticker) && Volatile.Read(ref pendingWork) == 0 && Idle != null)
                {
                    try { if (Idle()) Touch(); }
                    catch (Exception e) { Error?.Invoke(e); }
                }
            }
        }

        static bool ShortAnimationRunning()
        {
            foreach (var info in animations.Values)
            {
                lengthProperty ??= info.GetType().GetProperty("Length");
                if ((uint)lengthProperty.GetValue(info) < 1000) return true;
            }
            return false;
        }
    }

    sealed class HostTicker : Ticker
    {
        readonly UiLoop loop;
        Timer timer;
        int posted;

        public HostTicker(UiLoop loop) { this.loop = loop; }

        protected override void EnableTimer()
        {
            timer ??= new Timer(_ =>
            {
                if (Interlocked.Exchange(ref posted, 1) == 0)
                    loop.PostTicker(() => { Volatile.Write(ref posted, 0); SendSignals(-1); });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(360, 640);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 1;
    }

    sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The application's own storage: a folder under the temp folder, one per process.
    sealed class HostStore : IIsolatedStorageFile
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "phonehost-store-" + Environment.ProcessId);

        public HostStore() { Directory.CreateDirectory(root); }
        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    sealed class HostPlatform : IPlatformServices
    {
        readonly UiLoop loop;
        readonly HostStore store = new HostStore();
        static readonly HttpClient http = new HttpClient();

        public HostPlatform(UiLoop loop) { this.loop = loop; }

        public bool IsInvokeRequired => !loop.IsUiThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new HostTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public IIsolatedStorageFile GetUserStoreForApplication() => store;
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public void OpenUriAction(Uri uri) => throw new NotSupportedException("Device.OpenUri is not part of this phone");
        public void QuitApplication() { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (timer != null && !callback()) { timer.Dispose(); timer = null; }
            }, null), null, interval, interval);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20,
            NamedSize.Header => 24, NamedSize.Title => 22, NamedSize.Subtitle => 18, NamedSize.Caption => 12, _ => 14,
        };

        // What a native control would measure: text at 8 units a character and 20 a line, wrapped to the width given.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            Size Text(string text, double pad, double height)
            {
                double w = (text ?? "").Length * 8 + pad;
                int lines = 1;
                if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && w > widthConstraint)
                {
                    lines = (int)Math.Ceiling(w / widthConstraint);
                    w = widthConstraint;
                }
                return new Size(w, height + 20 * (lines - 1));
            }
            double fill = double.IsInfinity(widthConstraint) ? 200 : widthConstraint;
            Size s = view switch
            {
                Label l => Text(l.FormattedText?.ToString() ?? l.Text, 0, 20),
                Button b => Text(b.Text, 32, 40),
                Entry or Editor or Picker or SearchBar or DatePicker or TimePicker => new Size(fill, 40),
                Image => new Size(24, 24),
                Switch or CheckBox => new Size(40, 24),
                ActivityIndicator => new Size(40, 40),
                _ => new Size(fill, 40),
            };
            return new SizeRequest(s, s);
        }
    }
}
