using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxvaZo.Core;
using Newtonsoft.Json;

namespace IxvaZo
{
    /// <summary>
    /// Texts in the user's language: nl is the text in the code, en and de come from the
    /// translations file; a missing translation falls back to the text in the code.
    /// </summary>
    public static class TranslateExtensions
    {
        private static Dictionary<string, Dictionary<string, string>> _translations;

        private static Dictionary<string, Dictionary<string, string>> Translations
        {
            get
            {
                if (_translations == null)
                {
                    var assembly = typeof(TranslateExtensions).Assembly;
                    var name = assembly.GetManifestResourceNames().First(n => n.EndsWith("translations.json"));
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                    {
                        _translations = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd());
                    }
                }
                return _translations;
            }
        }

        public static string Translate(this string key, string text)
        {
            return Translate(key, text, null);
        }

        public static string Translate(string key, string text, string language = null)
        {
            language = language ?? UserInfo.Language;
            if (Translations.TryGetValue(key, out var texts) && texts.TryGetValue(language ?? "", out var translated))
            {
                return translated;
            }
            return text;
        }
    }
}
