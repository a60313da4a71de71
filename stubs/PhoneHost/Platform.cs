// Stand-in phone host (the platform's part): what a Xamarin.Forms platform project (Android) gives Forms at run time,
// made headless: platform services, one UI thread with its SynchronizationContext, the animation ticker, the user
// store, the system resources and the device info of a 360x640 phone.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost;

// The UI thread pumps a queue. Ticker items (animation frames) are not work for "settled", but a running
// transition (an animation shorter than a second) is; endless decorations (the loading page's loops) are longer.
public sealed class UiLoop : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback call, object state, bool ticker)> queue = new();
    static readonly IDictionary animations = (IDictionary)typeof(AnimationExtensions)
        .GetField("s_animations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    readonly Stopwatch clock = Stopwatch.StartNew();
    readonly Thread thread;
    int pendingWork;
    long lastWork, lastBurst;
    volatile bool animating;
    public Func<bool> Idle;                 // runs when no work is queued; true when it changed something
    public event Action<Exception> Error;

    public UiLoop()
    {
        thread = new Thread(Pump) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    public bool IsUiThread => Thread.CurrentThread == thread;

    // Quiet: no work for quietMs, or only timer-driven polling (items 150 ms or more apart) for a second.
    public bool IsQuiet(int quietMs)
    {
        long now = clock.ElapsedMilliseconds;
        return Volatile.Read(ref pendingWork) == 0 && !animating
            && (now - Interlocked.Read(ref lastWork) >= quietMs || now - Interlocked.Read(ref lastBurst) >= 1000);
    }

    // Strong activity (a reply in, a transition ended, a page shown) or activity close after the last is a burst.
    public void Touch(bool strong = false)
    {
        long now = clock.ElapsedMilliseconds;
        if (strong || now - Interlocked.Read(ref lastWork) < 150) Interlocked.Exchange(ref lastBurst, now);
        Interlocked.Exchange(ref lastWork, now);
    }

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
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    public override SynchronizationContext CreateCopy() => this;

    void Pump()
    {
        SetSynchronizationContext(this);
        foreach (var (call, state, ticker) in queue.GetConsumingEnumerable())
        {
            try { call(state); }
            catch (Exception e) { Error?.Invoke(e); }
            bool ended = false;
            if (ticker)
            {
                bool was = animating;
                animating = false;
                foreach (var info in animations.Values)
                    animating |= (uint)info.GetType().GetProperty("Length").GetValue(info) < 1000;
                if (ended = was && !animating) Touch(true);
            }
            else
            {
                Touch();
                Interlocked.Decrement(ref pendingWork);
            }
            if ((ended || !ticker) && Volatile.Read(ref pendingWork) == 0 && Idle != null)
            {
                try { if (Idle()) Touch(true); }
                catch (Exception e) { Error?.Invoke(e); }
            }
        }
    }
}

// A timer posts each frame to the UI thread (never runs it on its own); the ticker stays system-enabled.
sealed class HostTicker : Ticker
{
    readonly UiLoop loop;
    Timer timer;
    int posted;

    public HostTicker(UiLoop loop) { this.loop = loop; }

    protected override void EnableTimer() => timer ??= new Timer(_ =>
    {
        if (Interlocked.Exchange(ref posted, 1) == 0) loop.PostTicker(() => { posted = 0; SendSignals(-1); });
    }, null, 16, 16);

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

// The application's own storage: a folder under the temp folder.
sealed class HostStore : IIsolatedStorageFile
{
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "phonehost-store")).FullName;
    string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));
    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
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
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken token) => http.GetStreamAsync(uri, token);
    public void OpenUriAction(Uri uri) => throw new NotSupportedException("Device.OpenUri: not on this phone");
    public void QuitApplication() { }

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => loop.Post(__ => { if (timer != null && !callback()) { timer.Dispose(); timer = null; } }, null),
            null, interval, interval);
    }

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
        new double[] { 14, 10, 12, 16, 20, 14, 24, 22, 18, 12 }[(int)size];     // Default, Micro, ... Caption

    // What a native control would measure: 8 units a character, 20 a line, wrapped to the width given.
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
    {
        Size Text(string text, double pad, double height)
        {
            double w = (text ?? "").Length * 8 + pad;
            int lines = widthConstraint > 0 && w > widthConstraint ? (int)Math.Ceiling(w / widthConstraint) : 1;
            return new Size(Math.Min(w, widthConstraint), height + 20 * (lines - 1));
        }
        Size s = view switch
        {
            Label l => Text(l.FormattedText?.ToString() ?? l.Text, 0, 20),
            Button b => Text(b.Text, 32, 40),
            Image => new Size(24, 24),
            Xamarin.Forms.Switch or CheckBox => new Size(40, 24),
            _ => new Size(double.IsInfinity(widthConstraint) ? 200 : widthConstraint, 40),
        };
        return new SizeRequest(s, s);
    }
}
