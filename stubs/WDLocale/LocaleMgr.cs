// Stand-in for the maker's locale library (WDLocale.LocaleMgr): the string table of a program,
// read from the text of a TMX file (tu tuid=ID, tuv xml:lang=culture, seg=text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace WDLocale
{
    public class LocaleMgr
    {
        private const string DefaultCulture = "en-US";
        private static readonly XNamespace XmlNs = "http://www.w3.org/XML/1998/namespace";

        /// <summary>The one string table of the program; null until CreateInstance.</summary>
        public static LocaleMgr Instance { get; private set; }

        /// <summary>Folder and name of the TMX file on disk; CreateInstance is given its text.</summary>
        public static string LocaleFolder { get; set; }
        public static string LocaleFile { get; set; }

        // id -> (culture -> text)
        private readonly Dictionary<string, Dictionary<string, string>> _Strings;
        private string _Culture;

        private LocaleMgr(Dictionary<string, Dictionary<string, string>> strings, string culture)
        {
            _Strings = strings;
            SetCulture(culture);
        }

        /// <summary>
        /// Parses the TMX text and makes the result the Instance. A null culture takes the
        /// current UI culture.
        /// </summary>
        public static LocaleMgr CreateInstance(string tmxText, string culture)
        {
            var strings = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
            XDocument doc = XDocument.Parse(tmxText);
            foreach (XElement tu in doc.Descendants("tu"))
            {
                string id = (string)tu.Attribute("tuid");
                if (id == null)
                {
                    continue;
                }
                var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XElement tuv in tu.Elements("tuv"))
                {
                    string lang = (string)tuv.Attribute(XmlNs + "lang") ?? (string)tuv.Attribute("lang") ?? DefaultCulture;
                    texts[lang] = (string)tuv.Element("seg") ?? string.Empty;
                }
                strings[id] = texts;
            }
            Instance = new LocaleMgr(strings, culture ?? CultureInfo.CurrentUICulture.Name);
            return Instance;
        }

        /// <summary>
        /// Texts are then looked up in this culture, else its language, else en-US.
        /// </summary>
        public void SetCulture(string culture)
        {
            _Culture = string.IsNullOrEmpty(culture) ? DefaultCulture : culture;
        }

        /// <summary>The program's user-interface font.</summary>
        public FontFamily Font
        {
            get { return SystemFonts.MessageFontFamily; }
        }

        /// <summary>
        /// The text of the id in the current culture; an unknown id gives the id itself.
        /// </summary>
        public string LookupString(string id)
        {
            Dictionary<string, string> texts;
            if (!_Strings.TryGetValue(id, out texts))
            {
                return id;
            }
            string text;
            string language = _Culture.Split('-')[0];
            if (texts.TryGetValue(_Culture, out text)
                || (text = texts.Where(t => t.Key.Split('-')[0].Equals(language, StringComparison.OrdinalIgnoreCase)).Select(t => t.Value).FirstOrDefault()) != null
                || texts.TryGetValue(DefaultCulture, out text))
            {
                return text;
            }
            return texts.Values.FirstOrDefault() ?? id;
        }

        /// <summary>
        /// As LookupString(id), with arg put in place of {0} when it is not null.
        /// </summary>
        public string LookupString(string id, object arg)
        {
            string text = LookupString(id);
            return arg == null ? text : string.Format(text, arg);
        }
    }
}
