// Stand-in phone host (the platform's part): the screen as text and the user's input (taps, typing, picker, map
// gestures, side menu, hardware back, network, gallery), each done on the UI thread, then settled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using GMap = Xamarin.Forms.GoogleMaps.Map;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Essentials = Xamarin.Essentials;

namespace PhoneHost;

public sealed class PhoneException : Exception
{
    public PhoneException(string message) : base(message) { }
}

public sealed partial class Phone
{
    // One look at the top page: its lines, and what can be tapped (rank: alert button, toolbar item, button,
    // list item, label or image), typed into, picked or moved there.
    sealed class Shot
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<(int Rank, string Text, Action Act)> Taps = new List<(int, string, Action)>();
        public readonly List<View> Views = new List<View>();      // entries, pickers, maps
        public void Tap(int rank, string text, string line, Action act) { Lines.Add(line); Taps.Add((rank, text, act)); }
    }

    Shot Look()
    {
        var s = new Shot();
        var chain = TopChain();
        var page = chain.LastOrDefault();
        if (page == null) { s.Lines.Add("(no page yet)"); return s; }
        s.Lines.Add(string.IsNullOrEmpty(page.Title) ? "====" : "== " + page.Title + " ==");
        foreach (var item in chain.SelectMany(p => p.ToolbarItems))
        {
            var text = string.IsNullOrEmpty(item.Text) ? FileName(item.IconImageSource) : item.Text;
            s.Tap(1, text, "toolbar [" + text + "]", ((IMenuItemController)item).Activate);
        }
        if (NavigationPage.GetTitleView(page) is View title) Walk(title, 0, 0, false, null, s);
        Walk(page, 0, 0, false, null, s);
        if (focused is Picker open)
        {
            s.Lines.Add("picker " + open.Title + " (open):");
            s.Lines.AddRange(open.Items.Select(i => "  * " + i));
        }
        if (alerts.Count > 0)
        {
            var a = alerts[^1];
            s.Taps.Clear();
            s.Lines.Add("-- alert: " + a.Title + " --");
            if (!string.IsNullOrEmpty(a.Message)) s.Lines.Add(Clean(a.Message));
            if (a.Accept != null) s.Tap(0, a.Accept, "[" + a.Accept + "]", () => Answer(true));
            if (a.Cancel != null) s.Tap(0, a.Cancel, "[" + a.Cancel + "]", () => Answer(false));
        }
        return s;
    }

    // Shown: visible and not transparent all the way up, and on screen at least in part (in a scroll view or a
    // list only across: the user can scroll to it). tap: what tapping it does (its own or an ancestor's tap
    // gesture, or the text-less button it lies on when it is input-transparent), null for nothing.
    void Walk(Element e, double x, double y, bool scrolled, Action tap, Shot s)
    {
        if (e is VisualElement ve)
        {
            if (!ve.IsVisible || ve.Opacity <= 0) return;
            if (!(e is Page)) { x += ve.X + ve.TranslationX; y += ve.Y + ve.TranslationY; }
            // Only bounds are checked here. A view lying under another one is still listed and can
            // still be tapped, though on a device the view on top would hide it and take the
            // touch.
            if (ve.Width > 0 && ve.Height > 0 && (x >= Screen360.Width || x + ve.Width <= 0 || !scrolled && (y >= Screen360.Height || y + ve.Height <= 0))) return;
            if (ve is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) tap = TapAction(v);
        }
        switch (e)
        {
            case Label l:
                var text = Clean(l.FormattedText?.ToString() ?? l.Text);
                if (text.Length > 0 && tap != null) s.Tap(4, text, text + " (tap)", tap);
                else if (text.Length > 0) s.Lines.Add(text);
                break;
            case Button b:
                var caption = Clean(b.Text).Length > 0 ? Clean(b.Text) : FileName(b.ImageSource);
                if (caption.Length > 0) s.Tap(2, caption, "[" + caption + "]" + (b.IsEnabled ? "" : " (disabled)"), b.SendClicked);
                break;
            case Image image when tap != null:
                s.Tap(4, FileName(image.Source), "[image " + FileName(image.Source) + "]", tap);
                break;
            case InputView input:
                var typed = input is Entry { IsPassword: true } ? new string('*', (input.Text ?? "").Length) : input.Text;
                s.Lines.Add("[" + input.Placeholder + ": " + typed + "]");
                s.Views.Add(input);
                break;
            case Picker picker:
                s.Lines.Add("picker " + picker.Title + ": " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : ""));
                s.Views.Add(picker);
                break;
            case ListView list:
                if (list.Header is View header) Walk(header, x, y, true, tap, s);
                var cells = Cells(list);
                for (int i = 0; i < cells.Count; i++)
                {
                    var (index, cell, cellText) = (i, cells[i], CellText(cells[i]));
                    s.Tap(3, cellText, "- " + cellText, () => list.NotifyRowTapped(index, cell));
                }
                if (list.Footer is View footer) Walk(footer, x, y, true, tap, s);
                return;
            case GMap map:
                s.Views.Add(map);
                if (map.Region != null)
                    s.Lines.Add(FormattableString.Invariant($"map {Center(map).Latitude:F4},{Center(map).Longitude:F4} radius {Math.Abs(map.Region.FarLeft.Latitude - map.Region.NearLeft.Latitude) / 2 * 111.32:F1} km"));
                s.Lines.AddRange(map.Pins.Select(pin => "pin " + PinName(pin) + " (" + pin.Icon + ")"));
                break;
            case WebView web:
                var html = (web.Source as HtmlWebViewSource)?.Html ?? (web.Source as UrlWebViewSource)?.Url ?? "";
                html = Regex.Replace(System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
                s.Lines.Add("web: " + (html.Length > 300 ? html.Substring(0, 300) + "..." : html));
                break;
            case ActivityIndicator { IsRunning: true }:
                s.Lines.Add("(busy)");
                break;
        }
        var children = ((IElementController)e).LogicalChildren.ToList();
        var under = children.Select(c => c is ContentView cv ? cv.Content : c).OfType<Button>()
            .FirstOrDefault(b => b.IsVisible && string.IsNullOrEmpty(b.Text) && b.ImageSource == null);
        foreach (var child in children)
            Walk(child, x, y, scrolled || e is ScrollView, under != null && child is VisualElement { InputTransparent: true } ? under.SendClicked : tap, s);
    }

    static string CellText(Cell cell)
    {
        if (cell is TextCell tc) return Clean(tc.Text + " " + tc.Detail);
        IEnumerable<string> Texts(Element e) => e is VisualElement { IsVisible: false } ? Enumerable.Empty<string>()
            : ((IElementController)e).LogicalChildren.SelectMany(Texts).Prepend(e is Label l ? Clean(l.FormattedText?.ToString() ?? l.Text) : "");
        return cell is ViewCell { View: not null } vc ? string.Join(" ", Texts(vc.View).Where(t => t.Length > 0)) : "";
    }

    static string Clean(string text) => (text ?? "").Replace("\r\n", " / ").Replace("\n", " / ").Trim();

    static string FileName(ImageSource source)
    {
        var path = source switch { FileImageSource f => f.File, UriImageSource u => u.Uri?.OriginalString, StreamImageSource => "photo", _ => null } ?? "";
        var parts = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1).Split('.');
        return string.Join(".", parts.Skip(Math.Max(0, parts.Length - 2)));    // resource://Name.Space.file.svg -> file.svg
    }

    static string PinName(Pin pin)
    {
        try { return pin.Label ?? DrameNex.Service.APIService.GetSiteById((int)pin.Tag)?.SiteTitle ?? ""; }
        catch (Exception) { return ""; }
    }

    static Position Center(GMap map) => new Position((map.Region.NearLeft.Latitude + map.Region.FarRight.Latitude) / 2,
        (map.Region.NearLeft.Longitude + map.Region.FarRight.Longitude) / 2);

    static Action TapAction(View owner) => () =>
    {
        var taps = owner.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
        // When every recognizer needs more than one tap, the first one fires anyway. On a device,
        // a single tap does not fire a recognizer that requires two.
        foreach (var tap in taps.Where(t => t.NumberOfTapsRequired <= 1).DefaultIfEmpty(taps[0])) tap.SendTapped(owner);
    };

    void Answer(bool accept)
    {
        var a = alerts[^1];
        alerts.Remove(a);
        a.SetResult(accept);
    }

    // The nth (from 1) of the items whose text is the one wanted (case aside), else of those that contain it.
    static T Find<T>(IEnumerable<T> items, Func<T, string> text, string wanted, string what, int nth = 1)
    {
        var list = items.ToList();
        wanted = wanted.Trim();
        var found = list.Where(i => string.Equals((text(i) ?? "").Trim(), wanted, StringComparison.OrdinalIgnoreCase)).ToList();
        if (found.Count == 0) found = list.Where(i => (text(i) ?? "").Contains(wanted, StringComparison.OrdinalIgnoreCase)).ToList();
        return nth <= found.Count ? found[nth - 1]
            : throw new PhoneException("no " + what + " holds \"" + wanted + "\"" + (nth > 1 ? " #" + nth : "") + " on this screen");
    }

    void Do(Action<Shot> input)
    {
        Ui(() => input(Look()));
        Settle();
    }

    static GMap MapOf(Shot s) => s.Views.OfType<GMap>().FirstOrDefault() ?? throw new PhoneException("no map on this screen");

    public string Screen() => Ui(() => string.Join(Environment.NewLine, Look().Lines));
    // "TEXT #N" taps the N-th of the items that plain TEXT chooses from.
    public void Tap(string text)
    {
        var nth = Regex.Match(text.Trim(), @"^(.+?)\s+#([1-9][0-9]{0,8})$");
        if (nth.Success) text = nth.Groups[1].Value;
        Do(s => Find(s.Taps.OrderBy(t => t.Rank), t => t.Text, text, "tappable item", nth.Success ? int.Parse(nth.Groups[2].Value) : 1).Act());
    }
    /// <summary>
    /// The whole text is set in one step, so TextChanged fires once, not once per key as when a
    /// user types on a device. Neither IsEnabled nor IsReadOnly is checked, though a device keeps
    /// the user from typing into such an entry.
    /// </summary>
    public void Type(string placeholder, string text) =>
        Do(s => ((IElementController)Find(s.Views.OfType<InputView>(), i => i.Placeholder, placeholder, "entry")).SetValueFromRenderer(InputView.TextProperty, text));
    public void Pin(string label) => Do(s => MapOf(s).SendPinClicked(Find(MapOf(s).Pins, PinName, label, "pin")));
    public void MapClick() => Do(s => MapOf(s).SendMapClicked());
    public void Move(double latitude, double longitude, double km) =>
        Do(s => MapOf(s).MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromKilometers(km))));
    public void Menu() => Do(s => (TopChain().OfType<MasterDetailPage>().FirstOrDefault() ?? throw new PhoneException("no side menu here")).IsPresented = true);
    public void Offline() => Do(s => Essentials.StandInDevice.Network = Essentials.NetworkAccess.None);
    public void Online() => Do(s => Essentials.StandInDevice.Network = Essentials.NetworkAccess.Internet);

    // A picker item: from the open picker, else from a picker on screen (opened and picked in one go).
    public void Pick(string text) => Do(s =>
    {
        var (picker, index) = Find((focused is Picker open ? new List<Picker> { open } : s.Views.OfType<Picker>()).SelectMany(p => p.Items.Select((t, i) => (p, i))),
            c => c.p.Items[c.i], text, "picker item");
        ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
        if (picker.IsFocused) SetFocus(picker, false);
    });

    // Hardware back as Android's platform handles it: an alert or open picker is dismissed, an open drawer
    // closed; else the root on screen is asked, and when it does not handle it the top modal (or page) pops.
    public void Back() => Do(s =>
    {
        var chain = TopChain();
        var drawer = chain.OfType<MasterDetailPage>().FirstOrDefault(md => md.IsPresented);
        var nav = chain.OfType<NavigationPage>().LastOrDefault();
        if (alerts.Count > 0) Answer(false);
        else if (focused is Picker open) SetFocus(open, false);
        else if (drawer != null) drawer.IsPresented = false;
        else if (Root().SendBackButtonPressed()) { }
        else if (Application.Current.MainPage.Navigation.ModalStack.Count > 0) Application.Current.MainPage.Navigation.PopModalAsync();
        else if (nav?.Navigation.NavigationStack.Count > 1) nav.PopAsync();
        else throw new PhoneException("nothing to go back to (the app would close)");
    });

    public void Photo(string path)
    {
        if (!File.Exists(path)) throw new PhoneException("no file " + path);
        Plugin.Media.CrossMedia.GalleryPhotoPath = Path.GetFullPath(path);
    }

    // One typed command line, as Program reads them; returns the screen after it.
    public string Run(string line)
    {
        var words = (line ?? "").Trim().Split(' ', 2);
        string command = words[0].ToLowerInvariant(), rest = words.Length > 1 ? words[1].Trim() : "";
        string Arg() => rest.Length > 0 ? rest : throw new PhoneException(command + " needs an argument");
        switch (command)
        {
            case "": case "screen": break;
            case "tap": Tap(Arg()); break;
            case "type":
                // The placeholder may hold spaces: the longest one the line starts with, else its first word.
                var placeholder = Ui(() => Look().Views.OfType<InputView>().Select(i => i.Placeholder ?? "").ToList())
                    .Where(p => p.Length > 0 && (rest + " ").StartsWith(p + " ", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(p => p.Length).FirstOrDefault() ?? Arg().Split(' ')[0];
                Type(placeholder, rest.Length > placeholder.Length ? rest.Substring(placeholder.Length + 1) : "");
                break;
            case "pick": Pick(Arg()); break;
            case "pin": Pin(Arg()); break;
            case "mapclick": MapClick(); break;
            case "move":
                var n = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
                if (n.Length != 3 || n.Any(double.IsNaN)) throw new PhoneException("move LAT LON KM");
                Move(n[0], n[1], n[2]);
                break;
            case "menu": Menu(); break;
            case "back": Back(); break;
            case "offline": Offline(); break;
            case "online": Online(); break;
            case "photo": Photo(Arg()); break;
            default: throw new PhoneException("unknown command: " + command);
        }
        return Screen();
    }
}
