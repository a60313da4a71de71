// Stand-in phone host (the platform's part): starts App as a platform's LoadApplication does, shows the pages it
// puts on screen (platform-enabled, laid out at 360x640, Appearing/Disappearing, alerts waiting for a tap), waits
// until the app has settled, and delivers a user's taps. Public for the tests, which drive the app the same way.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.GoogleMaps;
using GMap = Xamarin.Forms.GoogleMaps.Map;
using Device = Xamarin.Forms.Device;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Essentials = Xamarin.Essentials;

namespace PhoneHost
{
    public sealed class PhoneOptions
    {
        public double Latitude = -29.7160, Longitude = -52.4290;
        public bool NoGps, DenyLocation, Offline;
        public string Account;                      // "NAME;EMAIL": who the sign-in stand-in signs in as
    }

    public sealed partial class Phone
    {
        public const int Width = 360, Height = 640;
        static readonly Rectangle ScreenRect = new Rectangle(0, 0, Width, Height);
        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        static readonly object gate = new object();
        static Phone phone;
        static int httpInFlight;

        readonly UiLoop loop = new UiLoop();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly HashSet<VisualElement> hooked = new HashSet<VisualElement>();
        List<Page> shown = new List<Page>();
        VisualElement focused;

        public readonly List<Exception> Errors = new List<Exception>();
        public event Action<Exception> Error;
        public static Phone Current => phone;
        public static int HttpInFlight => Volatile.Read(ref httpInFlight);

        Phone()
        {
            loop.Error += e => { lock (Errors) Errors.Add(e); Error?.Invoke(e); };
            loop.Idle = Refresh;
            Device.PlatformServices = new HostPlatform(loop);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch(loop));
            Ui(() => MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) => alerts.Add(args)));
        }

        // Sets the platform up (once), resets the device from the options, creates App on the UI thread and settles.
        public static Phone Start(PhoneOptions options = null)
        {
            options ??= new PhoneOptions();
            lock (gate) phone ??= new Phone();
            phone.Ui(() => phone.Launch(options));
            phone.Settle();
            return phone;
        }

        void Launch(PhoneOptions o)
        {
            alerts.Clear();
            shown = new List<Page>();
            focused = null;
            Essentials.StandInDevice.LocationPermission = Essentials.PermissionStatus.Unknown;
            Essentials.StandInDevice.LocationPermissionAnswer = o.DenyLocation ? Essentials.PermissionStatus.Denied : Essentials.PermissionStatus.Granted;
            Essentials.StandInDevice.Position = o.NoGps ? null : new Essentials.Location(o.Latitude, o.Longitude);
            Essentials.StandInDevice.Network = o.Offline ? Essentials.NetworkAccess.None : Essentials.NetworkAccess.Internet;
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
            loop.Send(_ => result = f(), null);
            return result;
        }

        public void Ui(Action a) => loop.Send(_ => a(), null);

        // Settled: no UI work (animation frames aside) for 300 ms, no transition running, no HTTP request in flight.
        public bool Settle(int timeoutMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (loop.QuietMs >= 300 && HttpInFlight == 0) return true;
                Thread.Sleep(15);
            }
            return false;
        }

        public bool WaitUntil(Func<bool> condition, int timeoutMs)
        {
            var clock = Stopwatch.StartNew();
            do
            {
                if (Ui(condition)) return true;
                Thread.Sleep(25);
            } while (clock.ElapsedMilliseconds < timeoutMs);
            return Ui(condition);
        }

        // The page the user sees: top modal (else MainPage), through a MasterDetailPage (Master while presented,
        // else Detail) and a NavigationPage (its CurrentPage).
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
            for (var p = Root(); p != null;)
            {
                chain.Add(p);
                p = p switch
                {
                    MasterDetailPage md => md.IsPresented ? md.Master : md.Detail,
                    NavigationPage nav => nav.CurrentPage,
                    TabbedPage tabs => tabs.CurrentPage,
                    _ => null,
                };
            }
            return chain;
        }

        // The pages a platform has on screen under the root: a MasterDetailPage keeps both its Master (the drawer)
        // and its Detail rendered, as Android does, so opening the drawer makes no page appear or disappear.
        static void Rendered(Page p, List<Page> list)
        {
            if (p == null) return;
            list.Add(p);
            if (p is MasterDetailPage md) { Rendered(md.Master, list); Rendered(md.Detail, list); }
            else if (p is NavigationPage nav) Rendered(nav.CurrentPage, list);
            else if (p is TabbedPage tabs) Rendered(tabs.CurrentPage, list);
        }

        // Runs on the UI thread whenever the queue runs dry: keeps what is shown platform-enabled, laid out and told
        // of its appearing / disappearing. True when it changed something.
        bool Refresh()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return false;
            bool changed = false;
            foreach (var root in new[] { main }.Concat(main.Navigation.ModalStack))
            {
                bool enabled = Enable(root);
                try
                {
                    if (root.Bounds != ScreenRect) root.Layout(ScreenRect);
                    else if (enabled) root.ForceLayout();
                }
                catch (Exception e) when (root is MasterDetailPage) { _ = e; } // no Detail yet
                changed |= enabled;
            }
            var now = new List<Page>();
            Rendered(Root(), now);
            if (!now.SequenceEqual(shown))
            {
                var before = shown;
                shown = now;
                foreach (var p in Enumerable.Reverse(before).Where(p => !now.Contains(p))) p.SendDisappearing();
                foreach (var p in now.Where(p => !before.Contains(p)))
                {
                    if (p.Bounds != ScreenRect) p.Layout(ScreenRect);
                    p.SendAppearing();
                }
                changed = true;
            }
            return changed;
        }

        bool Enable(Element e)
        {
            bool changed = false;
            if (e is VisualElement ve)
            {
                if (!ve.IsPlatformEnabled) { ve.IsPlatformEnabled = true; changed = true; }
                if (hooked.Add(ve)) ve.FocusChangeRequested += (s, a) => { SetFocus((VisualElement)s, a.Focus); a.Result = true; };
            }
            if (e is MasterDetailPage md)
            {
                var controller = (IMasterDetailPageController)md;
                if (controller.MasterBounds != ScreenRect) { controller.MasterBounds = ScreenRect; controller.DetailBounds = ScreenRect; changed = true; }
            }
            if (e is Page page && NavigationPage.GetTitleView(page) is View title) changed |= Enable(title);
            if (e is ListView list)
                foreach (var cell in Cells(list))
                    if (cell is ViewCell vc && vc.View != null) changed |= Enable(vc.View);
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) changed |= Enable(child);
            return changed;
        }

        static List<Cell> Cells(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var cells = new List<Cell>();
            for (int i = 0; i < items.Count; i++) cells.Add(items[i]);
            return cells;
        }

        // What a platform does when a view asks for focus (an opened picker shows its list).
        void SetFocus(VisualElement ve, bool focus)
        {
            if (focus && focused != null && focused != ve) SetFocus(focused, false);
            focused = focus ? ve : focused == ve ? null : focused;
            ((IElementController)ve).SetValueFromRenderer(IsFocusedKey, focus);
        }

        // Counts the HTTP requests in flight, from the events HttpClient's diagnostics handler writes.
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
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") { Interlocked.Decrement(ref httpInFlight); loop.Touch(); }
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
