// Stand-in phone host (the platform's part): starts App as a platform's LoadApplication does, keeps the pages on
// screen platform-enabled, laid out at 360x640 and told when they appear / disappear, holds alerts until a button is
// tapped, and waits until the app has settled. Public for the tests, which drive the app as the host's user does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace PhoneHost;

public sealed class PhoneOptions
{
    public double Latitude = -29.7160, Longitude = -52.4290;
    public bool NoGps, DenyLocation, Offline;
    public string Account;                      // "NAME;EMAIL": who the sign-in stand-in signs in as
}

public sealed partial class Phone
{
    static readonly Rectangle Screen360 = new Rectangle(0, 0, 360, 640);
    static readonly object gate = new object();
    static Phone phone;
    static int httpInFlight;
    readonly UiLoop loop = new UiLoop();
    readonly List<AlertArguments> alerts = new List<AlertArguments>();
    List<Page> shown = new List<Page>();
    VisualElement focused;

    public static event Action<Exception> Error;    // an exception the app let escape on the UI thread
    public static int HttpInFlight => Volatile.Read(ref httpInFlight);

    Phone()
    {
        loop.Error += e => Error?.Invoke(e);
        loop.Idle = Refresh;
        Device.PlatformServices = new HostPlatform(loop);
        Device.Info = new HostDeviceInfo();
        Device.SetIdiom(TargetIdiom.Phone);
        DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
        DiagnosticListener.AllListeners.Subscribe(new HttpWatch(loop));
    }

    // Sets the platform up (once), resets the device from the options, creates App on the UI thread, settles.
    public static Phone Start(PhoneOptions options = null)
    {
        lock (gate) phone ??= new Phone();
        phone.Ui(() => phone.Launch(options ?? new PhoneOptions()));
        phone.Settle();
        return phone;
    }

    void Launch(PhoneOptions o)
    {
        // A start on a phone is a new process: the last app's pages and view models no longer hear messages.
        typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) => alerts.Add(args));
        alerts.Clear();
        shown = new List<Page>();
        focused = null;
        StandInDevice.LocationPermission = PermissionStatus.Unknown;
        StandInDevice.LocationPermissionAnswer = o.DenyLocation ? PermissionStatus.Denied : PermissionStatus.Granted;
        StandInDevice.Position = o.NoGps ? null : new Location(o.Latitude, o.Longitude);
        StandInDevice.Network = o.Offline ? NetworkAccess.None : NetworkAccess.Internet;
        Plugin.Settings.CrossSettings.Current.Clear();
        Plugin.Media.CrossMedia.GalleryPhotoPath = null;
        var account = (o.Account ?? "").Split(';');
        Xamarin.Auth.SignInStandIn.Name = o.Account == null ? null : account[0].Trim();
        Xamarin.Auth.SignInStandIn.Email = account.Length > 1 ? account[1].Trim() : null;
        var app = new DrameNex.App();
        Device.BeginInvokeOnMainThread(app.SendStart);
    }

    public T Ui<T>(Func<T> f)
    {
        T result = default;
        Ui(() => { result = f(); });
        return result;
    }

    public void Ui(Action a) => loop.Send(_ => a(), null);

    // Settled: no HTTP request in flight, no background work waiting for a pool thread, no transition running,
    // and no UI work (animation frames aside) for 300 ms, or only polling for a second. False when the timeout
    // came first.
    public bool Settle(int timeoutMs = 15000)
    {
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < timeoutMs)
        {
            if (HttpInFlight == 0 && ThreadPool.PendingWorkItemCount == 0 && loop.IsQuiet(300)) return true;
            Thread.Sleep(15);
        }
        return false;
    }

    public bool WaitUntil(Func<bool> condition, int timeoutMs)
    {
        var clock = Stopwatch.StartNew();
        while (!Ui(condition))
        {
            if (clock.ElapsedMilliseconds > timeoutMs) return false;
            Thread.Sleep(25);
        }
        return true;
    }

    // The page the user sees: top modal (else MainPage), through a MasterDetailPage (Master while presented, else
    // Detail) and a NavigationPage (its CurrentPage).
    public Page TopPage => Ui(() => TopChain().LastOrDefault());
    public IReadOnlyList<AlertArguments> Alerts => Ui(() => alerts.ToList());

    static Page Root()
    {
        var main = Application.Current?.MainPage;
        return main?.Navigation.ModalStack.LastOrDefault() ?? main;
    }

    static List<Page> TopChain()
    {
        var chain = new List<Page>();
        for (var p = Root(); p != null; p = p is MasterDetailPage md ? (md.IsPresented ? md.Master : md.Detail) : (p as IPageContainer<Page>)?.CurrentPage)
            chain.Add(p);
        return chain;
    }

    // The pages on screen under the root: as on Android, a MasterDetailPage keeps its Master (the drawer) and
    // its Detail both rendered, so opening the drawer makes no page appear or disappear.
    static void Rendered(Page p, List<Page> list)
    {
        if (p == null) return;
        list.Add(p);
        if (p is MasterDetailPage md) { Rendered(md.Master, list); Rendered(md.Detail, list); }
        else Rendered((p as IPageContainer<Page>)?.CurrentPage, list);
    }

    // Runs on the UI thread whenever its queue runs dry; true when it changed something.
    bool Refresh()
    {
        var main = Application.Current?.MainPage;
        if (main == null) return false;
        bool changed = false;
        foreach (var root in new[] { main }.Concat(main.Navigation.ModalStack))
        {
            changed |= Enable(root);
            Lay(root, false);
        }
        var now = new List<Page>();
        Rendered(Root(), now);
        foreach (var p in now) Lay(p, changed);
        if (now.SequenceEqual(shown)) return changed;
        var before = shown;
        shown = now;
        foreach (var p in Enumerable.Reverse(before).Where(p => !now.Contains(p))) p.SendDisappearing();
        foreach (var p in now.Where(p => !before.Contains(p))) p.SendAppearing();
        return true;
    }

    static void Lay(Page p, bool force)
    {
        if (p is MasterDetailPage { Detail: null } or MasterDetailPage { Master: null }) return;
        if (p.Bounds != Screen360) p.Layout(Screen360);
        else if (force) p.ForceLayout();
    }

    bool Enable(Element e)
    {
        bool changed = false;
        if (e is VisualElement ve)
        {
            changed = !ve.IsPlatformEnabled;
            ve.IsPlatformEnabled = true;
            ve.FocusChangeRequested -= OnFocusRequest;
            ve.FocusChangeRequested += OnFocusRequest;
        }
        if (e is IMasterDetailPageController md && md.MasterBounds != Screen360)
            (md.MasterBounds, md.DetailBounds, changed) = (Screen360, Screen360, true);
        if (e is Page page && NavigationPage.GetTitleView(page) is View title) changed |= Enable(title);
        if (e is ListView list)
            foreach (var cell in Cells(list).OfType<ViewCell>().Where(c => c.View != null)) changed |= Enable(cell.View);
        foreach (var child in ((IElementController)e).LogicalChildren.ToList()) changed |= Enable(child);
        return changed;
    }

    static List<Cell> Cells(ListView list)
    {
        var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
        return Enumerable.Range(0, items.Count).Select(i => items[i]).ToList();
    }

    // What a platform does when a view asks for focus (an opened picker shows its list).
    void OnFocusRequest(object sender, VisualElement.FocusRequestArgs args)
    {
        SetFocus((VisualElement)sender, args.Focus);
        args.Result = true;
    }

    void SetFocus(VisualElement ve, bool focus)
    {
        if (focus && focused != null && focused != ve) SetFocus(focused, false);
        focused = focus ? ve : focused == ve ? null : focused;
        ((IElementController)ve).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focus);
    }

    // Counts HTTP requests in flight from the events HttpClient's diagnostics handler writes.
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly UiLoop loop;
        public HttpWatch(UiLoop loop) { this.loop = loop; }
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, (name, a, b) => true);
        }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref httpInFlight);
            if (e.Key == "System.Net.Http.HttpRequestOut.Stop") { Interlocked.Decrement(ref httpInFlight); loop.Touch(true); }
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
