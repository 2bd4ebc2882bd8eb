// Stand-in for the Android phone that runs the app: it creates the app's Application, launches
// the activity marked MainLauncher as the launcher does, shows the screen as text (the top
// activity's widgets, or the dialog above it) and turns lines of input into touches and device
// events: tap, type, check, row, choose, menu, back, scan, say, sign, show, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidStub;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Views;

namespace AndroidHost
{
    public class Phone
    {
        private readonly TextWriter _out;
        private int _toastsShown;

        public Phone(TextWriter output)
        {
            _out = output;
        }

        public static Assembly AppAssembly => typeof(DeliveryPlus.Droid.Setup).Assembly;

        /// <summary>Starts the app as the launcher does: its Application, then its MainLauncher activity.</summary>
        public void Launch()
        {
            // The culture is fixed to en-US on every thread, while an Android device uses the
            // locale its user has set.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            var appType = AppAssembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            var app = (Application)Activator.CreateInstance(appType, IntPtr.Zero, null);
            app.OnCreate();
            var launcherType = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var launcher = (Activity)Activator.CreateInstance(launcherType);
            launcher.PerformCreate(null);
            launcher.PerformStart();
            launcher.PerformResume();
            if (launcher.IsFinishing)
            {
                launcher.PerformPause();
                launcher.PerformStop();
                launcher.PerformDestroy();
            }
            Settle();
        }

        /// <summary>The top activity once it has resumed: as on Android, a screen still being created shows nothing and takes no touch.</summary>
        public MvxActivity Top => MvxAndroidViewPresenter.Current.Stack.LastOrDefault().Value is MvxActivity top && top.IsResumed ? top : null;

        /// <summary>
        /// Waits until the screen has stopped changing, as a user waits before the next touch: a
        /// tone that is sounding counts as a change, and a busy indicator keeps the wait going
        /// until a dialog opens above it or the busy screen has been still for busyQuietMs.
        /// </summary>
        public void Settle(int quietMs = 600, int busyQuietMs = 3000, int maxMs = 60000)
        {
            var last = Render();
            var quietSince = DateTime.Now;
            var end = DateTime.Now.AddMilliseconds(maxMs);
            while (DateTime.Now < end)
            {
                Thread.Sleep(50);
                var now = Render();
                if (now != last || DateTime.Now < Screen.ToneEnds)
                {
                    last = now;
                    quietSince = DateTime.Now;
                }
                else if ((DateTime.Now - quietSince).TotalMilliseconds >= (now.Contains("(busy)") && !now.Contains("-- dialog") ? busyQuietMs : quietMs))
                    return;
            }
        }

        public void Show() => _out.Write(Render(true));

        /// <summary>The screen as text; printing, its menu is prepared and the toasts shown since the last time are added.</summary>
        public string Render(bool printing = false)
        {
            lock (MvvmCross.Binding.BindingContext.MvxBinding.UiThread)
                return RenderOnUiThread(printing);
        }

        private string RenderOnUiThread(bool printing)
        {
            var text = new StringBuilder();
            var top = Top;
            if (top != null)
            {
                var label = top.GetType() == typeof(MvxActivity) ? top.ViewModel?.GetType().Name + " (no view)"
                    : top.GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? top.GetType().Name;
                text.AppendLine("== " + label + " ==");
                // Android prepares the options menu each time it opens: a printed screen shows it as prepared now.
                if (printing) top.InvalidateOptionsMenu();
                var menu = top.OptionsMenu?.Items.Where(i => i.IsVisible).Select(i => AndroidStub.Resources.NameOf("Id", i.ItemId) + " (" + i.TitleFormatted
                    + (i.IconId > 0 ? ", " + AndroidStub.Resources.NameOf("Drawable", i.IconId) : "") + ")");
                if (menu != null && menu.Any())
                    text.AppendLine("menu: " + string.Join(", ", menu));
                if (top.ContentView != null)
                    RenderView(top.ContentView, text, "");
            }
            else
                text.AppendLine("== (no screen) ==");

            object dialog;
            lock (Screen.Dialogs) dialog = Screen.Dialogs.LastOrDefault();
            if (dialog is AlertDialog alert)
            {
                text.AppendLine("-- dialog: " + alert.Title + " --");
                if (!string.IsNullOrEmpty(alert.Message)) text.AppendLine(alert.Message);
                text.AppendLine("buttons: " + string.Join(" | ", alert.Buttons.Select(b => b.Key)));
            }
            else if (dialog is DialogFragment fragment && fragment.View != null)
            {
                text.AppendLine("-- dialog --");
                RenderView(fragment.View, text, "");
            }

            if (printing)
            {
                lock (Screen.Toasts)
                {
                    foreach (var t in Screen.Toasts.Skip(_toastsShown)) text.AppendLine("toast: " + t);
                    _toastsShown = Screen.Toasts.Count;
                }
            }
            return text.ToString();
        }

        private static void RenderView(View view, StringBuilder text, string indent)
        {
            if (view.Visibility != ViewStates.Visible) return;
            var id = view.IdName == null ? "" : "[" + view.IdName + "] ";
            var disabled = view.Enabled ? "" : " (disabled)";
            switch (view)
            {
                case CompoundButton check:
                    text.AppendLine(indent + id + (check.Checked ? "[x] " : "[ ] ") + check.Text + disabled);
                    return;
                case EditText edit:
                    text.AppendLine(indent + id + "<" + edit.Text + ">" + disabled);
                    return;
                case Button button:
                    text.AppendLine(indent + id + "(" + button.Text + ")" + disabled);
                    return;
                case TextView label:
                    if (label.Text.Length > 0 || id.Length > 0) text.AppendLine(indent + id + label.Text);
                    return;
                case ProgressBar _:
                    text.AppendLine(indent + id + "(busy)");
                    return;
                case ImageButton image:
                    text.AppendLine(indent + id + "(" + (image.Attributes?.GetAttributeValue("contentDescription") ?? "image") + ")" + disabled);
                    return;
                case MvxListView list:
                    // A list of groups shows each group's header above its rows.
                    text.AppendLine(indent + id + "list of " + list.Rows.Count);
                    var rows = list.Rows.ToList();
                    foreach (var child in list.Children)
                        text.AppendLine(indent + "  " + (rows.Contains(child) ? "row " + rows.IndexOf(child) : "group") + ": " + RowText(child));
                    return;
            }
            foreach (var child in view.Children)
                RenderView(child, text, view.IdName == null ? indent : indent + "  ");
        }

        private static string RowText(View row)
        {
            var parts = new[] { row }.Concat(row.Descendants()).Where(v => v.Visibility == ViewStates.Visible).Select(v =>
                v is CompoundButton c ? (c.Checked ? "[x] " : "[ ] ") + c.Text :
                v is EditText e ? "<" + e.Text + ">" :
                v is Button b ? "(" + b.Text + ")" :
                v is TextView t ? t.Text :
                v is ImageButton i && v.IdName != null ? "(" + v.IdName + ")" : null).Where(p => !string.IsNullOrWhiteSpace(p));
            return string.Join(" | ", parts);
        }

        /// <summary>Carries out one line of input; false at quit.</summary>
        public bool Do(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            var rest = line.Trim().Length > words[0].Length ? line.Trim().Substring(words[0].Length).Trim() : string.Empty;
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "show":
                        break;
                    case "tap":
                        Tap(words.Length >= 4 ? InRow(words[2], int.Parse(words[3]), words[1]) : Find(words[1]));
                        break;
                    case "row":
                        RowOf(words[1], int.Parse(words[2])).PerformClick();
                        break;
                    case "type":
                        // type <id> <listId> <index> <text> types into a row's field.
                        var inRow = words.Length >= 4 && int.TryParse(words[3], out _) && OwnViews(Surface()).Any(v => v.IdName == words[2] && v is MvxListView);
                        var edit = (TextView)(inRow ? InRow(words[2], int.Parse(words[3]), words[1]) : Find(words[1]));
                        var typed = string.Join(" ", words.Skip(inRow ? 4 : 2));
                        edit.Text = typed;
                        break;
                    // Check, like type, changes the widget even when it is disabled, while on
                    // Android a touch leaves a disabled check box or text field unchanged.
                    case "check":
                        var check = (CompoundButton)Find(words[1]);
                        check.Checked = !check.Checked;
                        break;
                    case "choose":
                        Choose(rest);
                        break;
                    case "menu":
                        IMenuItem item;
                        lock (MvvmCross.Binding.BindingContext.MvxBinding.UiThread)
                        {
                            Top.InvalidateOptionsMenu();
                            item = Top.OptionsMenu?.FindItem(AndroidStub.Resources.IdOf("Id", words[1]));
                        }
                        if (item == null || !item.IsVisible) throw new InvalidOperationException("No menu item " + words[1]);
                        Top.OnOptionsItemSelected(item);
                        break;
                    case "back":
                        Back();
                        break;
                    case "scan":
                        // The trigger is held for up to two seconds, until a scanner reads.
                        var until = DateTime.Now.AddSeconds(2);
                        while (!Symbol.XamarinEMDK.Barcode.ScannerHardware.Scan(rest) && !AndroidStub.Bluetooth.Connected.Any(a => AndroidStub.Bluetooth.Send(a, rest + "\r\n")))
                        {
                            if (DateTime.Now > until)
                            {
                                _out.WriteLine("(no scanner is reading)");
                                break;
                            }
                            Thread.Sleep(50);
                        }
                        break;
                    case "say":
                        if (!AndroidStub.Speech.Say(rest))
                            _out.WriteLine("(nothing is listening)");
                        break;
                    case "sign":
                        Sign(Find(words[1]));
                        break;
                    default:
                        _out.WriteLine("(unknown action " + words[0] + ")");
                        return true;
                }
            }
            catch (Exception e)
            {
                _out.WriteLine("(" + e.Message + ")");
                return true;
            }
            Settle();
            Show();
            return true;
        }

        /// <summary>
        /// Tapping a disabled view raises an error here, while on Android a touch on a disabled
        /// view is ignored and produces no click.
        /// </summary>
        private static void Tap(View view)
        {
            if (view is Android.Support.V4.Widget.SwipeRefreshLayout pull)
                pull.PullToRefresh();
            else if (!view.Enabled)
                throw new InvalidOperationException(view.IdName + " is disabled");
            else
                view.PerformClick();
        }

        /// <summary>Signs the pad with a stroke across it.</summary>
        private static void Sign(View view)
        {
            var sign = view.GetType().GetMethod("AddStroke") ?? throw new InvalidOperationException(view.IdName + " is not a signature pad");
            sign.Invoke(view, new object[] { new[] { new System.Drawing.PointF(10, 60), new System.Drawing.PointF(120, 20), new System.Drawing.PointF(240, 90), new System.Drawing.PointF(400, 40) } });
        }

        private View Surface()
        {
            object dialog;
            lock (Screen.Dialogs) dialog = Screen.Dialogs.LastOrDefault();
            if (dialog is DialogFragment fragment) return fragment.View;
            if (dialog != null) throw new InvalidOperationException("A dialog is open: choose one of its buttons");
            return Top?.ContentView ?? throw new InvalidOperationException("No screen");
        }

        private View Find(string idName)
        {
            return OwnViews(Surface()).FirstOrDefault(v => v.IdName == idName)
                   ?? throw new InvalidOperationException("No " + idName + " on the screen");
        }

        /// <summary>The shown view and the shown widgets under it, outside the rows of its lists.</summary>
        private static IEnumerable<View> OwnViews(View view)
        {
            if (view.Visibility != ViewStates.Visible) return Enumerable.Empty<View>();
            return new[] { view }.Concat(view is MvxListView ? Enumerable.Empty<View>() : view.Children.SelectMany(OwnViews));
        }

        private View RowOf(string listId, int index)
        {
            var list = Find(listId) as MvxListView ?? throw new InvalidOperationException(listId + " is not a list");
            if (index < 0 || index >= list.Rows.Count) throw new InvalidOperationException(listId + " has no row " + index);
            return list.Rows[index];
        }

        private View InRow(string listId, int index, string idName)
        {
            var row = RowOf(listId, index);
            return new[] { row }.Concat(row.Descendants()).FirstOrDefault(v => v.IdName == idName)
                   ?? throw new InvalidOperationException("No " + idName + " in row " + index);
        }

        private void Choose(string text)
        {
            object dialog;
            lock (Screen.Dialogs) dialog = Screen.Dialogs.LastOrDefault();
            if (dialog is AlertDialog alert)
                alert.Choose(text);
            else if (dialog is DialogFragment fragment)
            {
                var button = fragment.View.Descendants().OfType<Button>().FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase))
                             ?? throw new InvalidOperationException("No button " + text);
                Tap(button);
            }
            else
                throw new InvalidOperationException("No dialog is open");
        }

        private void Back()
        {
            object dialog;
            lock (Screen.Dialogs) dialog = Screen.Dialogs.LastOrDefault();
            // Back cancels an open DialogFragment without checking whether it is cancelable, while
            // on Android back leaves a non-cancelable DialogFragment open.
            if (dialog is DialogFragment fragment)
                fragment.Cancel();
            else if (dialog is AlertDialog alert)
            {
                if (alert.Cancelable) alert.Dismiss();
            }
            else
                Top?.OnBackPressed();
        }
    }
}
