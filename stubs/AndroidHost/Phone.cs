// Stand-in for the phone itself: does Android's part and no more. It creates MainActivity and runs
// its lifecycle, pumps the main thread, shows the screen as text and takes the user's input: typing
// into fields, tapping buttons, rows and tappable views, long presses, pickers, drawing on the
// signature pad, answering alerts and action sheets, the back and menu buttons, sleep and wake.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.XamForms.Mobile.Media;
using Acr.XamForms.SignaturePad;
using Android.Views;
using GalroVex.Android;
using GalroVex.Android.Renderers;
using GalroVex.Controls;
using GalroVexCloud;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using XLabs.Platform.Services.Geolocation;

namespace GalroVex.Host
{
    /// <summary>
    /// Input the phone cannot take: a field, button or row that is not there, or is disabled.
    /// </summary>
    public class PhoneException : Exception
    {
        public PhoneException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The phone running the app. Use it from one thread: Start makes that thread the main thread,
    /// and the app's work runs only while Settle, WaitFor or MainThread.Pump pump it.
    /// </summary>
    public class Phone : IDisposable
    {
        /// <summary>
        /// How long WaitFor waits (on a busy machine the app's work is slow), and how long Settle
        /// waits at most for a screen that keeps changing.
        /// </summary>
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(30), SettleAtMost = TimeSpan.FromSeconds(10);

        readonly ConditionalWeakTable<EnhancedGrid, EnhancedGridRenderer> renderers = new ConditionalWeakTable<EnhancedGrid, EnhancedGridRenderer>();
        WebApplication cloud;

        public Phone(HostSettings settings)
        {
            Settings = settings;
        }

        public HostSettings Settings { get; private set; }

        /// <summary>
        /// The cloud address the app was given.
        /// </summary>
        public string BaseUrl { get; private set; }

        public MainActivity Activity { get; private set; }

        public HeadlessHost Host
        {
            get { return Activity == null ? null : Activity.Host; }
        }

        #region Start

        /// <summary>
        /// Prepares the phone (personal folder, cloud address, camera, position), then creates
        /// MainActivity on the calling thread, which becomes the main thread, runs OnCreate, OnStart
        /// and OnResume, and settles.
        /// </summary>
        public void Start()
        {
            // .NET answers "" for a personal folder that does not exist, and the app keeps its
            // database and settings there.
            var personal = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify)).FullName;
            BaseUrl = Settings.BaseURL;
            if (string.IsNullOrEmpty(BaseUrl))
            {
                // The stand-in cloud keeps its data beside the app's, so that a later start continues it.
                var server = Task.Run(() => CloudServer.StartAsync(dataPath: Path.Combine(personal, "galrovexcloud.json"))).GetAwaiter().GetResult();
                cloud = server.App;
                BaseUrl = server.BaseUrl;
            }
            GalroVex.Core.Settings.BaseURL = BaseUrl;
            GalroVex.Core.Settings.SingleSignOnURL = Settings.SingleSignOnURL;
            MediaPicker.PhotoFile = Settings.CameraPhoto;
            Geolocator.CurrentPosition = Settings.Latitude.HasValue && Settings.Longitude.HasValue
                ? new XLabs.Platform.Services.Geolocation.Position { Latitude = Settings.Latitude.Value, Longitude = Settings.Longitude.Value }
                : null;
            lock (Geocoder.Places)
            {
                Geocoder.Places.Clear();
                foreach (var place in Settings.Places)
                    Geocoder.Places[place.Address] = new Xamarin.Forms.Maps.Position(place.Latitude, place.Longitude);
            }

            MainThread.Attach();
            Activity = new MainActivity();
            Activity.PerformCreate(null);
            Activity.PerformStart();
            Activity.PerformResume();
            Settle();
        }

        /// <summary>
        /// Stops the stand-in cloud server if the phone started it.
        /// </summary>
        public void Dispose()
        {
            if (cloud != null)
            {
                Task.Run(() => cloud.StopAsync()).GetAwaiter().GetResult();
                cloud = null;
            }
        }

        #endregion

        #region Waiting

        /// <summary>
        /// Pumps the main thread until the screen has stayed the same for the quiet time (300 ms
        /// unless given), or for at most ten seconds.
        /// </summary>
        public void Settle(TimeSpan? quiet = null)
        {
            var still = quiet ?? TimeSpan.FromMilliseconds(300);
            var clock = Stopwatch.StartNew();
            var last = Screen();
            var since = clock.Elapsed;
            while (clock.Elapsed < SettleAtMost)
            {
                MainThread.PumpUntil(() => false, TimeSpan.FromMilliseconds(50));
                var now = Screen();
                if (now != last)
                {
                    last = now;
                    since = clock.Elapsed;
                }
                else if (clock.Elapsed - since >= still)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Pumps the main thread until the screen shows the text (thirty seconds unless given);
        /// answers whether it does.
        /// </summary>
        public bool WaitFor(string text, TimeSpan? timeout = null)
        {
            return MainThread.PumpUntil(() => Screen().Contains(text), timeout ?? Patience);
        }

        #endregion

        #region Screen

        /// <summary>
        /// What can be used on the screen, numbered as printed.
        /// </summary>
        class Snapshot
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<InputView> Fields = new List<InputView>();
            public readonly List<Tappable> Tappables = new List<Tappable>();
            public readonly List<Picker> Pickers = new List<Picker>();
            public readonly List<ListRow> Rows = new List<ListRow>();
            public readonly List<VisualElement> Holdables = new List<VisualElement>();
            public readonly List<SignaturePadView> Pads = new List<SignaturePadView>();
        }

        class Tappable
        {
            public VisualElement Element;
            public List<string> Names = new List<string>();
        }

        class ListRow
        {
            public ListView List;
            public int Index;
            public Cell Cell;
        }

        /// <summary>
        /// The screen as text: the page title, then one line for each label, field (numbered),
        /// button ([text]), picker (numbered, the selection in brackets), list row (numbered) and
        /// image; views with a tap gesture in &lt;...&gt;, long-pressable views as {hold n: ...};
        /// then the open alerts and action sheets.
        /// </summary>
        public string Screen()
        {
            return string.Join(Environment.NewLine, Capture().Lines);
        }

        Snapshot Capture()
        {
            var shot = new Snapshot();
            var page = Host == null ? null : Host.CurrentPage;
            if (page == null)
            {
                shot.Lines.Add("(nothing shown)");
                return shot;
            }
            shot.Lines.Add("=== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ===");
            foreach (var child in ((IElementController)page).LogicalChildren)
            {
                Walk(child, shot.Lines, shot);
            }

            List<AlertArguments> alerts;
            List<ActionSheetArguments> sheets;
            lock (Host.Alerts)
            {
                alerts = Host.Alerts.ToList();
            }
            lock (Host.ActionSheets)
            {
                sheets = Host.ActionSheets.ToList();
            }
            foreach (var alert in alerts)
            {
                shot.Lines.Add("alert: " + alert.Title + ": " + Flat(alert.Message) + Buttons(alert.Accept, alert.Cancel));
            }
            foreach (var sheet in sheets)
            {
                shot.Lines.Add("sheet: " + sheet.Title + Buttons((sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray()));
            }
            return shot;
        }

        static string Buttons(params string[] buttons)
        {
            return string.Concat(buttons.Where(b => b != null).Select(b => " [" + b + "]"));
        }

        static string Hint(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : " (" + Flat(text) + ")";
        }

        static string Flat(string text)
        {
            return text == null ? "" : Regex.Replace(text, @"\s*\r?\n\s*", " / ").Trim();
        }

        /// <summary>
        /// Adds the element's tokens: each is a line at the top level, or part of the line of the
        /// row, tappable or holdable view it is in.
        /// </summary>
        void Walk(Element element, List<string> tokens, Snapshot shot)
        {
            var visual = element as VisualElement;
            if (visual != null && !visual.IsVisible)
            {
                return;
            }
            var hold = IsHoldable(element) ? shot.Holdables.Count + 1 : 0;
            if (hold > 0)
            {
                shot.Holdables.Add(visual);
            }
            var view = element as View;
            Tappable tappable = null;
            if (view != null && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                tappable = new Tappable { Element = view };
                shot.Tappables.Add(tappable);
            }
            var inner = hold > 0 || tappable != null ? new List<string>() : tokens;

            Describe(element, inner, shot);

            if (tappable != null)
            {
                tappable.Names.AddRange(view.Descendants().OfType<Label>().Where(l => l.IsVisible).Select(LabelText));
                tappable.Names.Add(string.Join(" | ", inner));
                inner = new List<string> { "<" + string.Join(" | ", inner) + ">" };
            }
            if (hold > 0)
            {
                inner = new List<string> { "{hold " + hold + ": " + string.Join(" | ", inner) + "}" };
            }
            if (inner != tokens)
            {
                tokens.AddRange(inner);
            }
        }

        void Describe(Element element, List<string> tokens, Snapshot shot)
        {
            if (element is Label label)
            {
                var text = LabelText(label);
                if (!string.IsNullOrEmpty(text))
                {
                    tokens.Add(text);
                }
            }
            else if (element is Button button)
            {
                var name = ButtonName(button);
                shot.Tappables.Add(new Tappable { Element = button, Names = { name } });
                tokens.Add("[" + name + "]" + (button.IsEnabled ? "" : " (disabled)"));
            }
            else if (element is Entry || element is Editor)
            {
                var field = (InputView)element;
                shot.Fields.Add(field);
                var text = field.Text ?? "";
                if (field is Entry entry && entry.IsPassword)
                {
                    text = new string('*', text.Length);
                }
                tokens.Add((field is Entry ? "entry " : "editor ") + shot.Fields.Count + Hint(field.Placeholder) + ": " + Flat(text) + (field.IsEnabled && !field.IsReadOnly ? "" : " (disabled)"));
            }
            else if (element is Picker picker)
            {
                shot.Pickers.Add(picker);
                var items = picker.Items.Select((item, i) => i == picker.SelectedIndex ? "[" + item + "]" : item);
                tokens.Add("picker " + shot.Pickers.Count + Hint(picker.Title) + ": " + string.Join(" | ", items) + (picker.IsEnabled ? "" : " (disabled)"));
            }
            else if (element is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (var i = 0; i < cells.Count; i++)
                {
                    var cell = cells[i];
                    var row = new List<string>();
                    if (cell is ViewCell viewCell && viewCell.View != null)
                    {
                        Walk(viewCell.View, row, shot);
                    }
                    else if (cell is TextCell textCell)
                    {
                        row.AddRange(new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                    }
                    shot.Rows.Add(new ListRow { List = list, Index = i, Cell = cell });
                    tokens.Add("row " + shot.Rows.Count + ": " + string.Join(" | ", row));
                }
                if (cells.Count == 0)
                {
                    tokens.Add("(empty list)");
                }
            }
            else if (element is SignaturePadView pad)
            {
                shot.Pads.Add(pad);
                tokens.Add("signature pad: " + pad.StrokeCount + " strokes");
            }
            else if (element is ActivityIndicator busy)
            {
                if (busy.IsRunning)
                {
                    tokens.Add("(busy)");
                }
            }
            else if (element is Image image)
            {
                tokens.Add("(image " + SourceName(image.Source) + ")");
            }
            else if (element is Map map)
            {
                tokens.Add("map: " + string.Join(" | ", map.Pins.Select(p => p.Label)));
            }
            else
            {
                foreach (var child in ((IElementController)element).LogicalChildren)
                {
                    Walk(child, tokens, shot);
                }
            }
        }

        static bool IsHoldable(Element element)
        {
            return (element is EnhancedGrid grid && grid.LongTapCommand != null)
                || (element is EnhancedLabel label && label.LongTapCommand != null)
                || (element is EnhancedImage image && image.LongTapCommand != null);
        }

        static string LabelText(Label label)
        {
            return Flat(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
        }

        /// <summary>
        /// A button's text, or for a button with only an image, the image's name.
        /// </summary>
        static string ButtonName(Button button)
        {
            if (!string.IsNullOrEmpty(button.Text))
            {
                return Flat(button.Text);
            }
            var source = button is GalroVex.Controls.ImageButton imageButton && imageButton.Source != null ? imageButton.Source : button.ImageSource;
            return SourceName(source);
        }

        static string SourceName(ImageSource source)
        {
            if (source is FileImageSource file)
            {
                return file.File;
            }
            if (source is UriImageSource uri && uri.Uri != null)
            {
                return Path.GetFileName(uri.Uri.AbsolutePath);
            }
            return source == null ? "no image" : "picture";
        }

        #endregion

        #region Input

        /// <summary>
        /// Runs one command line; answers false for quit. Commands: type n text, tap text [#k],
        /// row n, hold n, pick n item, draw x1,y1 x2,y2 ..., answer button, back, menu, sleep, wake,
        /// wait text, quit.
        /// </summary>
        public bool Run(string line)
        {
            var text = (line ?? "").Trim();
            if (text.Length == 0)
            {
                return true;
            }
            var space = text.IndexOf(' ');
            var verb = (space < 0 ? text : text.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : text.Substring(space + 1).Trim();
            switch (verb)
            {
                case "type":
                    Type(Number(First(rest)), AfterFirst(rest));
                    break;
                case "tap":
                    var which = Regex.Match(rest, @"^(.*?)\s+#(\d+)$");
                    if (which.Success)
                    {
                        Tap(which.Groups[1].Value, int.Parse(which.Groups[2].Value));
                    }
                    else
                    {
                        Tap(rest);
                    }
                    break;
                case "row":
                    Row(Number(rest));
                    break;
                case "hold":
                    Hold(Number(rest));
                    break;
                case "pick":
                    Pick(Number(First(rest)), AfterFirst(rest));
                    break;
                case "draw":
                    Draw(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ParsePoint).ToList());
                    break;
                case "answer":
                    Answer(rest);
                    break;
                case "back":
                    Back();
                    break;
                case "menu":
                    Menu();
                    break;
                case "sleep":
                    Sleep();
                    break;
                case "wake":
                    Wake();
                    break;
                case "wait":
                    if (!WaitFor(rest))
                    {
                        throw new PhoneException("the screen does not show \"" + rest + "\"");
                    }
                    break;
                case "quit":
                    return false;
                default:
                    throw new PhoneException("unknown command " + verb + " (type, tap, row, hold, pick, draw, answer, back, menu, sleep, wake, wait, quit)");
            }
            return true;
        }

        static string First(string text)
        {
            var space = text.IndexOf(' ');
            return space < 0 ? text : text.Substring(0, space);
        }

        static string AfterFirst(string text)
        {
            var space = text.IndexOf(' ');
            return space < 0 ? "" : text.Substring(space + 1);
        }

        static int Number(string text)
        {
            int number;
            if (!int.TryParse(text, out number))
            {
                throw new PhoneException("\"" + text + "\" is not a number");
            }
            return number;
        }

        static Point ParsePoint(string text)
        {
            var parts = text.Split(',');
            double x, y;
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                throw new PhoneException("\"" + text + "\" is not a point x,y");
            }
            return new Point(x, y);
        }

        static T Numbered<T>(List<T> items, int n, string what)
        {
            if (n < 1 || n > items.Count)
            {
                throw new PhoneException("there is no " + what + " " + n + " (" + items.Count + " on the screen)");
            }
            return items[n - 1];
        }

        /// <summary>
        /// Types the text into the n-th entry or editor, replacing what it held.
        /// </summary>
        public void Type(int n, string text)
        {
            var field = Numbered(Capture().Fields, n, "entry or editor");
            if (!field.IsEnabled || field.IsReadOnly)
            {
                throw new PhoneException("field " + n + " is disabled");
            }
            ((IElementController)field).SetValueFromRenderer(field is Entry ? Entry.TextProperty : Editor.TextProperty, text);
        }

        /// <summary>
        /// Taps the k-th button, or view with a tap gesture, that shows the text (a button's text or
        /// image name, or a label in the tappable view).
        /// </summary>
        public void Tap(string text, int k = 1)
        {
            var matches = Capture().Tappables.Where(t => t.Names.Any(name => string.Equals(name, text.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
            if (matches.Count == 0)
            {
                throw new PhoneException("nothing to tap shows \"" + text + "\"");
            }
            var target = Numbered(matches, k, "\"" + text + "\" #").Element;
            if (!target.IsEnabled)
            {
                throw new PhoneException("\"" + text + "\" is disabled");
            }
            if (target is Button button)
            {
                ((IButtonController)button).SendClicked();
            }
            else
            {
                foreach (var recognizer in ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    recognizer.SendTapped((View)target);
                }
            }
        }

        /// <summary>
        /// Taps list row n: the list's item tap and selection, then the tap gestures of the row's view.
        /// </summary>
        public void Row(int n)
        {
            var row = Numbered(Capture().Rows, n, "row");
            row.List.NotifyRowTapped(row.Index, row.Cell);
            var view = (row.Cell as ViewCell)?.View;
            if (view != null)
            {
                foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    recognizer.SendTapped(view);
                }
            }
        }

        /// <summary>
        /// Long-presses holdable view n: an EnhancedGrid through its renderer (a touch held 600 ms),
        /// an EnhancedLabel or EnhancedImage by running its long-tap command.
        /// </summary>
        public void Hold(int n)
        {
            var element = Numbered(Capture().Holdables, n, "holdable view");
            if (element is EnhancedGrid grid)
            {
                var renderer = renderers.GetValue(grid, g =>
                {
                    var created = new EnhancedGridRenderer();
                    created.SetElement(g);
                    return created;
                });
                var down = Environment.TickCount64;
                renderer.DispatchTouch(MotionEvent.Obtain(down, down, MotionEventActions.Down, 0, 0));
                renderer.DispatchTouch(MotionEvent.Obtain(down, down + 600, MotionEventActions.Up, 0, 0));
                return;
            }
            var command = element is EnhancedLabel label ? label.LongTapCommand : ((EnhancedImage)element).LongTapCommand;
            var parameter = element is EnhancedLabel withParameter ? withParameter.LongTapCommandParameter : ((EnhancedImage)element).LongTapCommandParameter;
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Selects the item (by its text) in picker n.
        /// </summary>
        public void Pick(int n, string item)
        {
            var picker = Numbered(Capture().Pickers, n, "picker");
            var index = picker.Items.ToList().FindIndex(i => string.Equals(i, item.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw new PhoneException("picker " + n + " has no item \"" + item + "\"");
            }
            if (!picker.IsEnabled)
            {
                throw new PhoneException("picker " + n + " is disabled");
            }
            ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
        }

        /// <summary>
        /// Draws a stroke through the points on the signature pad on the screen.
        /// </summary>
        public void Draw(IEnumerable<Point> points)
        {
            var pad = Capture().Pads.FirstOrDefault();
            if (pad == null)
            {
                throw new PhoneException("there is no signature pad on the screen");
            }
            pad.AddStroke(points);
        }

        /// <summary>
        /// Presses a button of the open alert (its accept or cancel button) or action sheet; as the
        /// app opens them after work of its own, waits (thirty seconds at most) for one to have it.
        /// </summary>
        public void Answer(string button)
        {
            button = button.Trim();
            AlertArguments alert = null;
            ActionSheetArguments sheet = null;
            string chosen = null;
            MainThread.PumpUntil(() =>
            {
                lock (Host.Alerts)
                {
                    alert = Host.Alerts.LastOrDefault(a => Same(a.Accept, button) || Same(a.Cancel, button));
                }
                lock (Host.ActionSheets)
                {
                    sheet = Host.ActionSheets.LastOrDefault(s => SheetButtons(s).Any(b => Same(b, button)));
                    chosen = sheet == null ? null : SheetButtons(sheet).First(b => Same(b, button));
                }
                return alert != null || sheet != null;
            }, Patience);
            if (alert != null)
            {
                Host.Answer(alert, Same(alert.Accept, button));
                return;
            }
            if (sheet == null)
            {
                throw new PhoneException("no open alert or action sheet has the button \"" + button + "\"");
            }
            Host.Answer(sheet, chosen);
        }

        static IEnumerable<string> SheetButtons(ActionSheetArguments sheet)
        {
            return (sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null);
        }

        static bool Same(string a, string b)
        {
            return a != null && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The back button: closes the open menu, as Android's flyout page does, or else goes back.
        /// </summary>
        public void Back()
        {
            var flyout = Host.VisibleChain().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (flyout != null)
            {
                ((IElementController)flyout).SetValueFromRenderer(FlyoutPage.IsPresentedProperty, false);
                return;
            }
            Host.Back();
        }

        /// <summary>
        /// The menu button: opens or closes the menu of the flyout (master-detail) page shown.
        /// </summary>
        public void Menu()
        {
            var flyout = Host.VisibleChain().OfType<FlyoutPage>().FirstOrDefault();
            if (flyout == null)
            {
                throw new PhoneException("there is no menu on this screen");
            }
            ((IElementController)flyout).SetValueFromRenderer(FlyoutPage.IsPresentedProperty, !flyout.IsPresented);
        }

        /// <summary>
        /// The user leaves the app: the activity is paused (the app sleeps) and stopped.
        /// </summary>
        public void Sleep()
        {
            Activity.PerformPause();
            Activity.PerformStop();
        }

        /// <summary>
        /// The user comes back: the activity is started and resumed (the app resumes).
        /// </summary>
        public void Wake()
        {
            Activity.PerformStart();
            Activity.PerformResume();
        }

        #endregion
    }
}
