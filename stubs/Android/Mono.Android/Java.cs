// Stand-in for Mono.Android: the Java.Lang, Java.Util and Java.IO types the app uses, plain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Java.Lang
{
    public interface ICharSequence { }
    public interface IIterable : IEnumerable { }

    public class Object : IDisposable
    {
        public Class Class => new Class(GetType());
        public virtual void Dispose() { }
        public static implicit operator Object(string s) => s == null ? null : new String(s);
    }

    public class Class : Object
    {
        readonly Type type;
        public Class(Type type) { this.type = type; }
        public override string ToString() => "class " + type.FullName;
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public static class Integer
    {
        public static string ToHexString(int i) => ((uint)i).ToString("x", CultureInfo.InvariantCulture);
    }
}

namespace Java.Util
{
    public class ArrayList : Java.Lang.Object, Java.Lang.IIterable
    {
        readonly List<object> items = new List<object>();
        public ArrayList() { }
        public ArrayList(ICollection c) { foreach (var o in c) items.Add(o); }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public sealed class Locale : Java.Lang.Object
    {
        public string Language { get; private set; }
        public static Locale Default
        {
            get
            {
                // Taken from the process culture, with the invariant culture's "iv" reported as
                // "en".
                var lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                return new Locale { Language = lang == "iv" ? "en" : lang };
            }
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
    }
}
