// Stand-in for the phone's resource system (what aapt and Resources do): reads the app's Resource
// class (found by its ResourceDesigner attribute), the files in Resources/ beside the app assembly
// and the manifest, answers lookups by id and by name, and inflates layouts into views.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Device
{
    internal sealed class AppResources
    {
        internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        readonly Dictionary<string, Dictionary<string, int>> fields = new Dictionary<string, Dictionary<string, int>>();
        readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();
        readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> colors = new Dictionary<string, string>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly Dictionary<string, List<string>> arrays = new Dictionary<string, List<string>>();
        readonly HashSet<string> styles = new HashSet<string>();
        readonly HashSet<string> ids = new HashSet<string>();

        public string Package = "", VersionName = "";
        public int VersionCode;

        public static AppResources Load(Assembly app, List<string> problems)
        {
            var r = new AppResources();
            var attr = app.GetCustomAttribute<ResourceDesignerAttribute>();
            var designer = attr == null ? null : app.GetType(attr.FullName);
            if (designer == null) { problems.Add("the app has no Resource class named by a ResourceDesigner attribute"); return r; }
            foreach (var kind in designer.GetNestedTypes())
            {
                var map = r.fields[kind.Name] = new Dictionary<string, int>();
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)f.GetValue(null);
                    map[f.Name] = id;
                    r.names[id] = (kind.Name, f.Name);
                }
            }
            var baseDir = Path.GetDirectoryName(app.Location);
            var dir = Path.Combine(baseDir, "Resources");
            if (Directory.Exists(dir))
                foreach (var folder in Directory.GetDirectories(dir))
                {
                    // Only the part of the folder name before the first hyphen is kept, so folders
                    // such as values-night or layout-land merge into one set. A name defined twice
                    // keeps whichever file was read last, in directory-listing order, whereas
                    // Android picks among the folders by the device's configuration.
                    var type = Path.GetFileName(folder).Split('-')[0];
                    foreach (var file in Directory.GetFiles(folder))
                    {
                        var name = Path.GetFileName(file);
                        name = name.Substring(0, name.IndexOf('.') < 0 ? name.Length : name.IndexOf('.'));
                        r.files[type + "/" + name] = file;
                        if (type == "values" && file.EndsWith(".xml")) r.ReadValues(XDocument.Load(file).Root);
                        if (type == "layout" && file.EndsWith(".xml"))
                            foreach (var a in XDocument.Load(file).Descendants().Attributes(A + "id"))
                                r.ids.Add(a.Value.Substring(a.Value.IndexOf('/') + 1));
                    }
                }
            var manifest = new[] { Path.Combine(baseDir, "Properties", "AndroidManifest.xml"), Path.Combine(baseDir, "AndroidManifest.xml") }.FirstOrDefault(File.Exists);
            if (manifest == null) problems.Add("no AndroidManifest.xml beside the app");
            else
            {
                var m = XDocument.Load(manifest).Root;
                r.Package = (string)m.Attribute("package") ?? "";
                r.VersionName = (string)m.Attribute(A + "versionName") ?? "";
                int.TryParse((string)m.Attribute(A + "versionCode"), out r.VersionCode);
            }
            foreach (var kind in r.fields)
                foreach (var name in kind.Value.Keys)
                    if (!r.Exists(kind.Key, name)) problems.Add("no resource for Resource." + kind.Key + "." + name);
            return r;
        }

        void ReadValues(XElement root)
        {
            foreach (var e in root.Elements())
            {
                var name = (string)e.Attribute("name");
                if (name == null) continue;
                switch (e.Name.LocalName)
                {
                    case "color": colors[name] = e.Value.Trim(); break;
                    case "string": strings[name] = e.Value; break;
                    case "style": styles.Add(name.Replace('.', '_')); break;
                    case "string-array": case "array": case "integer-array": arrays[name] = e.Elements("item").Select(i => i.Value).ToList(); break;
                    case "item": if ((string)e.Attribute("type") == "id") ids.Add(name); break;
                }
            }
        }

        bool Exists(string kind, string name)
        {
            switch (kind)
            {
                case "Layout": return files.ContainsKey("layout/" + name);
                case "Drawable": return files.ContainsKey("drawable/" + name);
                case "Animation": return files.ContainsKey("anim/" + name);
                case "Id": return ids.Contains(name);
                case "Color": return colors.ContainsKey(name);
                case "Array": return arrays.ContainsKey(name);
                case "Style": return styles.Contains(name);
                case "String": return strings.ContainsKey(name);
                default: return true;
            }
        }

        static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            ["drawable"] = "Drawable", ["layout"] = "Layout", ["id"] = "Id", ["color"] = "Color", ["string"] = "String",
            ["array"] = "Array", ["anim"] = "Animation", ["style"] = "Style",
        };

        public int Identifier(string name, string defType)
        {
            var m = Regex.Match(name ?? "", @"^(?:[\w.]+:)?(?:(\w+)/)?([\w.]+)$");
            if (!m.Success) return 0;
            var type = m.Groups[1].Success ? m.Groups[1].Value : defType;
            // Only the eight kinds listed in Kinds can be found. Names of other kinds, such as
            // dimen or mipmap, give 0 in this stub even when the Resource class has them, where
            // Android's getIdentifier would return their id.
            return type != null && Kinds.TryGetValue(type, out var kind) && fields.TryGetValue(kind, out var map) && map.TryGetValue(m.Groups[2].Value, out var id) ? id : 0;
        }

        public int IdOf(string kind, string name) =>
            fields.TryGetValue(kind, out var map) && map.TryGetValue(name, out var id) ? id : throw new Resources.NotFoundException("Resource." + kind + "." + name);

        /// <summary>
        /// An unknown id yields its hex text here, whereas Android's getResourceEntryName throws
        /// Resources.NotFoundException.
        /// </summary>
        public string NameOf(int id) => names.TryGetValue(id, out var n) ? n.Name : "0x" + id.ToString("x");

        public string FileName(string kind, int id) =>
            names.TryGetValue(id, out var n) && n.Kind == kind ? n.Name : throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));

        public XElement Layout(int id) => XDocument.Load(files["layout/" + FileName("Layout", id)]).Root;

        public int Color(int id) => ColorValue("@color/" + FileName("Color", id));

        int ColorValue(string v)
        {
            if (v.StartsWith("@color/")) return colors.TryGetValue(v.Substring(7), out var c) ? ColorValue(c) : throw new Resources.NotFoundException(v);
            if (v == "@android:color/white") return -1;
            if (v == "@android:color/black") return unchecked((int)0xFF000000);
            if (v == "@android:color/transparent") return 0;
            var h = v.TrimStart('#');
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(ch => new string(ch, 2)));
            if (h.Length == 6) h = "FF" + h;
            return h.Length == 8 && uint.TryParse(h, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var u)
                ? unchecked((int)u) : throw new Resources.NotFoundException("not a colour: " + v);
        }

        public string[] StringArray(int id) => arrays[FileName("Array", id)].Select(Text).ToArray();

        public string Text(string v)
        {
            if (v == null) return null;
            if (v.StartsWith("@string/")) return strings.TryGetValue(v.Substring(8), out var s) ? Text(s) : throw new Resources.NotFoundException(v);
            if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"') v = v.Substring(1, v.Length - 2);
            return Regex.Replace(v, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        public Drawable Drawable(string v)
        {
            if (v.StartsWith("@drawable/")) return new Drawable { Name = FileName("Drawable", IdOf("Drawable", v.Substring(10))) };
            return new ColorDrawable(new Color(ColorValue(v)));
        }
    }

    internal static class Inflater
    {
        static readonly XNamespace A = AppResources.A;
        static readonly Dictionary<string, Type> Types = typeof(View).Assembly.GetTypes()
            .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic).ToDictionary(t => t.Name);

        public static View Inflate(Context context, int layoutId) => Build(context, Phone.Res.Layout(layoutId));

        static View Build(Context context, XElement e)
        {
            View v;
            if (e.Name.LocalName == "include")
            {
                var layout = (string)e.Attribute("layout") ?? "";
                v = Build(context, Phone.Res.Layout(Phone.Res.IdOf("Layout", layout.Substring(layout.IndexOf('/') + 1))));
            }
            else
            {
                var tag = e.Name.LocalName;
                if (!Types.TryGetValue(tag.Substring(tag.LastIndexOf('.') + 1), out var type))
                    throw new InvalidOperationException("Binary XML file: Error inflating class " + tag);
                v = (View)Activator.CreateInstance(type, context);
            }
            string Attr(string n) => (string)e.Attribute(A + n);
            var id = Attr("id");
            if (id != null) v.Id = Phone.Res.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            var vis = Attr("visibility");
            if (vis != null) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (Attr("clickable") != null) v.Clickable = Attr("clickable") == "true";
            if (Attr("contentDescription") != null) v.ContentDescription = Phone.Res.Text(Attr("contentDescription"));
            if (Attr("background") != null) v.Background = Phone.Res.Drawable(Attr("background"));
            if (v is TextView tv)
            {
                if (Attr("text") != null) tv.Text = Phone.Res.Text(Attr("text"));
                if (Attr("hint") != null) tv.Hint = Phone.Res.Text(Attr("hint"));
            }
            if (v is CompoundButton cb) cb.Checked = Attr("checked") == "true";
            if (v is ImageView iv && Attr("src") != null) iv.SetImageDrawable(Phone.Res.Drawable(Attr("src")));
            if (v is ProgressBar pb) pb.Indeterminate = Attr("indeterminate") != "false";
            if (v is LinearLayout ll) ll.Orientation = Attr("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            foreach (var child in e.Elements())
            {
                if (!(v is ViewGroup g)) throw new InvalidOperationException(e.Name.LocalName + " cannot hold child views");
                g.AddView(Build(context, child));
            }
            return v;
        }
    }
}
