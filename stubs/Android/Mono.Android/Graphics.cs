// Stand-in for Mono.Android: Android.Graphics and Android.Graphics.Drawables. Colours are real
// ARGB values; typefaces, drawables and bitmaps only remember what they are.
using System;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        int argb;
        public Color(int argb) { this.argb = argb; }

        public byte A { get => (byte)(argb >> 24); set => argb = (argb & 0x00FFFFFF) | (value << 24); }
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;

        public static implicit operator int(Color c) => c.argb;

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Aqua => new Color(unchecked((int)0xFF00FFFF));

        /// <summary>
        /// Only "#" with six or eight hex digits is accepted, six getting full alpha, while Android
        /// also accepts colour names such as red or gray.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var s = colorString ?? "";
            if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9) &&
                uint.TryParse(s.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var v))
                return new Color(unchecked((int)(s.Length == 7 ? v | 0xFF000000 : v)));
            throw new ArgumentException("Unknown color");
        }

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, UnderlineText = 8 }

    public class Typeface : Java.Lang.Object
    {
        public string FamilyName { get; private set; }
        public TypefaceStyle Style { get; private set; }
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface { FamilyName = familyName ?? "sans-serif", Style = style };
        public static Typeface Default { get; } = Create("sans-serif", TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = Create("sans-serif", TypefaceStyle.Bold);
        public override string ToString() => FamilyName + (Style == TypefaceStyle.Normal ? "" : "-" + Style.ToString().ToLowerInvariant());
    }

    public class Paint : Java.Lang.Object
    {
        public PaintFlags Flags { get; set; }
        public bool UnderlineText { get => (Flags & PaintFlags.UnderlineText) != 0; set => Flags = value ? Flags | PaintFlags.UnderlineText : Flags & ~PaintFlags.UnderlineText; }
        public bool AntiAlias { get => (Flags & PaintFlags.AntiAlias) != 0; set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
        public Color Color { get; set; }
        public Xfermode Xfermode { get; private set; }
        public Xfermode SetXfermode(Xfermode xfermode) { Xfermode = xfermode; return xfermode; }
    }

    public class Xfermode : Java.Lang.Object { }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode) { Mode = mode; }
        public PorterDuff.Mode Mode { get; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcIn = 5 }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; } public int Top { get; } public int Right { get; } public int Bottom { get; }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(Rect r) { Left = r.Left; Top = r.Top; Right = r.Right; Bottom = r.Bottom; }
        public float Left { get; } public float Top { get; } public float Right { get; } public float Bottom { get; }
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Png = 1 }
        public enum Config { Argb8888 = 3 }

        internal byte[] Data;
        public int Width { get; internal set; }
        public int Height { get; internal set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };

        /// <summary>
        /// Only the undecoded file bytes kept from decoding or drawing are written, whatever the
        /// format and quality, and a bitmap without them writes nothing and returns false, while
        /// Android encodes its pixels.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (Data != null) stream.Write(Data, 0, Data.Length);
            return Data != null;
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var bytes = ms.ToArray();
            return Decode(bytes, opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes, null);
        }

        static Bitmap Decode(byte[] b, Options opts)
        {
            int w = 0, h = 0;
            // Only the size is read, from a PNG header or a JPEG frame marker, and other formats
            // give null, while Android decodes them into pixels.
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
            }
            else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                for (int i = 2; i + 9 < b.Length;)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    int marker = b[i + 1], len = (b[i + 2] << 8) | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    { h = (b[i + 5] << 8) | b[i + 6]; w = (b[i + 7] << 8) | b[i + 8]; break; }
                    i += 2 + len;
                }
            }
            if (w == 0 || h == 0) return null;
            // Any sample size divides directly, so 1000x600 with 3 gives 333x200, while Android
            // rounds the size down to a power of two and gives 500x300.
            int scale = Math.Max(1, opts?.InSampleSize ?? 1);
            if (opts != null) { opts.OutWidth = w / scale; opts.OutHeight = h / scale; if (opts.InJustDecodeBounds) return null; }
            return new Bitmap { Data = b, Width = w / scale, Height = h / scale };
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public void DrawARGB(int a, int r, int g, int b) { }
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
        /// <summary>
        /// Drawing ignores the rectangles and paint and only copies the source's file bytes into a
        /// target that has none.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { if (Bitmap.Data == null) Bitmap.Data = bitmap.Data; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal string Name;
        public int Alpha { get; set; } = 255;
        public override string ToString() => Name ?? GetType().Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public enum Orientation { TopBottom = 0 }

        public Orientation GradientOrientation { get; private set; }
        public int[] Colors { get; private set; }
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }
        public float CornerRadius { get; private set; }
        public float[] CornerRadii { get; private set; }

        public void SetOrientation(Orientation orientation) => GradientOrientation = orientation;
        public void SetColors(int[] colors) => Colors = colors;
        public void SetColor(int argb) => Colors = new[] { argb };
        public void SetStroke(int width, int color) { StrokeWidth = width; StrokeColor = color; }
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetCornerRadii(float[] radii) => CornerRadii = radii;
    }
}
