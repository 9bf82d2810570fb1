// Stand-in for the phone's touch screen and display: the typed commands (screen, tap, type, back,
// dialog, map, maptap, marker, gps, launch) and the text form of the screen. Every command runs on
// the UI thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;

namespace Device
{
    public static partial class Phone
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static Action typing;

        static void Command(string line)
        {
            var cut = line.IndexOf(' ');
            var cmd = cut < 0 ? line : line.Substring(0, cut);
            var rest = cut < 0 ? "" : line.Substring(cut + 1).Trim();
            var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (cmd == "launch") { Launch(words); return; }
            if (cmd == "gps")
            {
                if (rest == "off") { GpsOn = false; return; }
                GpsOn = true;
                Fix = new Android.Locations.Location("gps") { Latitude = Number(words, 0), Longitude = Number(words, 1) };
                foreach (var m in Maps()) m.Located(Fix);
                return;
            }
            var top = Top ?? throw new Refused("the app is not running (use launch)");
            var dialog = Dialog(top);
            switch (cmd)
            {
                case "screen": Screen(top); break;
                case "tap": Tap(top, dialog, words); break;
                case "type": Type(top, dialog, rest); break;
                case "back":
                    if (dialog == null) top.OnBackPressed();
                    else if (dialog.Cancelable) dialog.Cancel();
                    break;
                case "dialog":
                    if (dialog == null) throw new Refused("no dialog is open");
                    if (rest == "positive") dialog.Press(-1);
                    else if (rest == "negative") dialog.Press(-2);
                    else dialog.Choose(int.TryParse(rest, out var n) ? n : throw new Refused("dialog positive|negative|N"));
                    break;
                case "map": Map().MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(Number(words, 0), Number(words, 1)), (float)Number(words, 2))); break;
                case "maptap": Map().Tap(new LatLng(Number(words, 0), Number(words, 1))); break;
                case "marker":
                    var map = Map();
                    map.Tap(map.Markers.LastOrDefault(m => m.Title == rest) ?? throw new Refused("no marker titled \"" + rest + "\""));
                    break;
                default: throw new Refused("unknown command " + cmd);
            }
        }

        static double Number(string[] words, int i) =>
            i < words.Length && double.TryParse(words[i], NumberStyles.Float, Inv, out var d) ? d : throw new Refused("expected a number at word " + (i + 1));

        static void Launch(string[] words)
        {
            var type = launcher;
            var intent = new Intent(Intent.ActionMain);
            foreach (var w in words)
            {
                var eq = w.IndexOf('=');
                if (eq < 0)
                {
                    type = app.GetTypes().FirstOrDefault(t => t.Name == w && typeof(Activity).IsAssignableFrom(t)) ?? throw new Refused("no activity " + w);
                    var attr = type.GetCustomAttribute<ActivityAttribute>();
                    if (attr == null || !attr.Exported && !attr.MainLauncher) throw new Refused("activity " + w + " is not exported");
                    continue;
                }
                string key = w.Substring(0, eq), value = w.Substring(eq + 1);
                if (value == "true" || value == "false") intent.PutExtra(key, value == "true");
                else if (double.TryParse(value, NumberStyles.Float, Inv, out var d)) intent.PutExtra(key, d);
                else intent.PutExtra(key, value);
            }
            if (type == launcher) intent.AddCategory(Intent.CategoryLauncher);
            intent.Component = type;
            Looper.Post(() => Show(intent, null, -1));
        }

        static AlertDialog Dialog(Activity a)
        {
            lock (a.Dialogs) return a.Dialogs.OfType<AlertDialog>().LastOrDefault(d => d.IsShowing);
        }

        static IEnumerable<View> Visible(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            if (v is ViewGroup g)
                foreach (var c in g.Children.ToArray())
                    foreach (var d in Visible(c)) yield return d;
        }

        static IEnumerable<View> Roots(Activity top, AlertDialog dialog) => dialog != null ? new[] { dialog.View } : new[] { top.Content };

        static List<View> Named(Activity top, AlertDialog dialog, string id)
        {
            var found = Roots(top, dialog).SelectMany(Visible).Where(v => v.Id != -1 && Res.NameOf(v.Id) == id).ToList();
            if (found.Count == 0)
                throw new Refused("no visible view " + id + (dialog != null ? " in the open dialog" : ""));
            return found;
        }

        static void Tap(Activity top, AlertDialog dialog, string[] words)
        {
            if (words.Length == 0) throw new Refused("tap ID [ROW]");
            int row = words.Length > 1 ? int.Parse(words[1], Inv) : -1;
            var views = Named(top, dialog, words[0]);
            if (views[0] is ListView list)
            {
                var adapter = list.Adapter;
                if (row < 0 || adapter == null || row >= adapter.Count) throw new Refused("list " + words[0] + " has no row " + row);
                // The row view handed to PerformItemClick is a new one from the adapter's GetView
                // with no recycled view, and any adapter row can be tapped; a real Android
                // ListView passes the row's on-screen child view and only has the rows that are
                // laid out.
                list.PerformItemClick(adapter.GetView(row, null, list), row, adapter.GetItemId(row));
                return;
            }
            if (row >= views.Count) throw new Refused("there are only " + views.Count + " views " + words[0]);
            var target = views[Math.Max(row, 0)];
            while (target != null && !target.Clickable) target = target.Parent;
            if (target == null) throw new Refused("nothing clickable at " + words[0]);
            if (target is EditText) Focus(top, target);
            target.PerformClick();
        }

        static void Type(Activity top, AlertDialog dialog, string rest)
        {
            var cut = rest.IndexOf(' ');
            var id = cut < 0 ? rest : rest.Substring(0, cut);
            var text = cut < 0 ? "" : rest.Substring(cut + 1);
            var field = id == "input" && dialog != null
                ? Visible(dialog.View).FirstOrDefault(v => v is EditText && v.Id == -1) ?? Named(top, dialog, id)[0]
                : Named(top, dialog, id)[0];
            if (!(field is EditText edit)) throw new Refused(id + " is not an edit field");
            // As a user does: the tap into the field first, the text once the app is idle again.
            Focus(top, edit);
            // The typed text replaces the field's whole content in one assignment, where an
            // Android keyboard edits the field key by key.
            typing = () => edit.Text = text;
        }

        static void Focus(Activity top, View view)
        {
            if (top.Focused == view) return;
            top.Focused?.SetFocus(false);
            top.Focused = view;
            view.SetFocus(true);
        }

        static IEnumerable<GoogleMap> Maps() =>
            Top == null ? Enumerable.Empty<GoogleMap>() : Visible(Top.Content).OfType<MapView>().Where(m => m.Map != null).Select(m => m.Map);

        static GoogleMap Map() => Maps().FirstOrDefault() ?? throw new Refused("no map on the screen");

        static string Q(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";

        static string At(LatLng p) => p == null ? "" : p.Latitude.ToString("F5", Inv) + "," + p.Longitude.ToString("F5", Inv);

        static string Argb(int c) => "#" + ((uint)c).ToString("X8", Inv);

        static void Screen(Activity top)
        {
            var sb = new StringBuilder();
            sb.Append("activity: ").Append(top.GetType().Name).Append(" title=").Append(Q(top.Title)).Append('\n');
            Views(sb, top.Content, false);
            foreach (var map in Maps())
            {
                var cam = map.CameraPosition;
                sb.Append($"map camera={At(cam.Target)} zoom={cam.Zoom.ToString("0.###", Inv)} type={map.MapType}\n");
                int i = 0;
                foreach (var p in map.Polygons)
                    sb.Append($"polygon {i++} points={p.Points.Count} holes={p.Holes.Count} stroke={Argb(p.StrokeColor)} fill={Argb(p.FillColor)}\n");
                foreach (var m in map.Markers)
                    sb.Append($"marker title={Q(m.Title)} snippet={Q(m.Snippet)} at={At(m.Position)}" + (m.Icon?.Name != null ? " icon=" + m.Icon.Name : "") + "\n");
            }
            List<AlertDialog> dialogs;
            lock (top.Dialogs) dialogs = top.Dialogs.OfType<AlertDialog>().Where(d => d.IsShowing).ToList();
            foreach (var d in dialogs)
            {
                sb.Append("dialog title=").Append(Q(d.Title)).Append(" message=").Append(Q(d.Message));
                if (d.Items != null) sb.Append(" items=[").Append(string.Join(",", d.Items.Select(Q))).Append("] checked=").Append(d.CheckedItem);
                var buttons = new List<string>();
                if (d.ButtonText[0] != null) buttons.Add("positive:" + Q(d.ButtonText[0]));
                if (d.ButtonText[1] != null) buttons.Add("negative:" + Q(d.ButtonText[1]));
                sb.Append(" buttons=[").Append(string.Join(",", buttons)).Append("]\n");
                Views(sb, d.View, true);
            }
            var toast = LastToast;
            LastToast = null;
            if (toast != null) sb.Append("toast ").Append(Q(toast)).Append('\n');
            lock (OutGate) output.Write(sb.ToString());
        }

        static void Views(StringBuilder sb, View root, bool inDialog)
        {
            foreach (var v in Visible(root))
            {
                if (v.Id == -1)
                {
                    if (inDialog && v is EditText e) sb.Append("dialog input text=").Append(Q(e.Text)).Append('\n');
                    continue;
                }
                var name = Res.NameOf(v.Id);
                sb.Append("view ").Append(name).Append(' ').Append(v.GetType().Name);
                if (v is TextView t)
                {
                    sb.Append(" text=").Append(Q(t.Text));
                    if (!string.IsNullOrEmpty(t.Hint)) sb.Append(" hint=").Append(Q(t.Hint));
                }
                if (v is CompoundButton c) sb.Append(" checked=").Append(c.Checked ? "true" : "false");
                if (v is ImageView i && i.Image != null) sb.Append(" image=").Append(i.Image);
                sb.Append('\n');
                if (v is ListView list && list.Adapter != null)
                    for (int r = 0; r < list.Adapter.Count; r++)
                    {
                        var texts = Visible(list.Adapter.GetView(r, null, list)).OfType<TextView>().Select(x => x.Text.Replace("\n", "\\n"));
                        sb.Append("row ").Append(name).Append(' ').Append(r).Append(": ").Append(string.Join(" | ", texts)).Append('\n');
                    }
            }
        }
    }
}
