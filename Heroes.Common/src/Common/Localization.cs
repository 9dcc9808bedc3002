/*
 * Localization loads per-language text tables and expands $id$ references inside texts. The
 * constructor asks getTextFn for five files under localization/<lang>/, parses each with
 * SmallXmlParser and adds the id and text attributes of every phrase element to one dictionary; a
 * missing or empty file is skipped. GetText looks up an id and passes the result through
 * ProcessText. ProcessText calls GetTextForce for each embedded key, so references resolve
 * recursively, and an unknown key becomes $key$.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using log4net;
using Mono.Xml;

namespace Heroes.Common {
    public class Localization {
        public Localization(string lang, Func<string, string> getTextFn) {
            _texts = new Dictionary<string, string>();
            _lang = lang;

            // Every file fills the same dictionary through Dictionary.Add, so an id repeated
            // within or across these files throws and aborts construction.
            LoadTexts("strings", getTextFn);
            LoadTexts("buildings", getTextFn);
            LoadTexts("pve", getTextFn);
            LoadTexts("units", getTextFn);
            LoadTexts("eula", getTextFn);
        }

        #region Members
        private Dictionary<string, string> _texts;

        public Dictionary<string, string> Texts {
            get { return _texts; }
        }

        private string _lang;

        public static string DefaultLang {
            get { return "ru"; }
        }
        #endregion

        #region Methods
        public string GetText(string id) {
            // A null or empty id returns an empty string, just as an unknown id does.
            if (string.IsNullOrEmpty(id)) {
                return string.Empty;
            }

            string result;
            if (_texts.TryGetValue(id, out result)) {
                return ProcessText(result);
            }
            return string.Empty;
        }

        public string GetTextForce(string id) {
            string str = GetText(id);
            if (string.IsNullOrEmpty(str)) {
                // Missing or empty text is shown as the id between dollar signs, for example
                // "title" becomes "$title$", which IsTextValid rejects.
                str = '$' + id + '$';
            } else {
                // GetText has already expanded references, so this runs ProcessText again over the
                // expanded text.
                str = ProcessText(str);
            }
            return str;
        }

        public bool HasTextId(string textId) {
            return _texts.ContainsKey(textId);
        }

        public bool IsTextValid(string text) {
            // Text is valid when it is non-empty and not wrapped in dollars at both ends: "$x$"
            // and "$" fail, while "$x" passes.
            return !(string.IsNullOrEmpty(text) || (text.StartsWith(@"$") && text.EndsWith(@"$")));
        }

        public string GetLang() {
            return _lang;
        }

        /// <summary>
        /// Copies the text while replacing each pair of dollar signs and the key between them with
        /// GetTextForce(key). For "Hi $name$!": start is 3 and end is 8, so "Hi " is copied, the
        /// key "name" is resolved, startPos becomes 9, and "!" is copied after the loop. A dollar
        /// sign with no partner ends the loop, and the rest is copied unchanged.
        /// </summary>
        public string ProcessText(string text) {
            int startPos = 0;
            StringBuilder result = new StringBuilder();
            while (true) {
                int start = text.IndexOf('$', startPos);
                if (start == -1)
                    break;

                int end = text.IndexOf('$', start + 1);
                if (end == -1)
                    break;

                result.Append(text, startPos, start - startPos);

                int textStart = start + 1;
                int textLength = end - 1 - textStart;
                // textLength + 1 equals end - textStart, the characters strictly between the two
                // dollars. "$$" gives an empty key, which GetTextForce turns back into "$$".
                var key = text.Substring(textStart, textLength + 1);
                result.Append(GetTextForce(key));
                startPos = end + 1;
            }
            if (startPos < text.Length) {
                result.Append(text, startPos, text.Length - startPos);
            }
            return result.ToString();
        }

        private void LoadTexts(string filename, Func<string, string> getTextFn) {
            // For the default language the path is localization/ru/strings; no file extension is
            // added.
            string str = getTextFn("localization/" + this._lang + "/" + filename);
            if (!string.IsNullOrEmpty(str)) {

                SmallXmlParser xmlParser = new SmallXmlParser();
                xmlParser.Parse(new StringReader(str), new XmlContentHandler(_texts));
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof (Localization));

        class XmlContentHandler : SmallXmlParser.IContentHandler {
            public XmlContentHandler(Dictionary<string, string> outDict) {
                _dict = outDict;
            }

            public void OnStartParsing(SmallXmlParser parser) {
            }

            public void OnProcessingInstruction(string name, string text) {
            }

            public void OnIgnorableWhitespace(string s) {
            }

            public void OnStartElement(string name, SmallXmlParser.IAttrList attrs) {
                if (name == "phrase") {
                    string str = attrs.GetValue("text");
                    // Only leading newlines are trimmed; trailing whitespace is kept.
                    str = str.TrimStart('\n');
                    _dict.Add(attrs.GetValue("id"), str);
                }
            }

            public void OnEndElement(string name) {
            }

            public void OnChars(string ch) {
            }

            public void OnEndParsing(SmallXmlParser parser) {
            }

            private Dictionary<string, string> _dict;
        }
    }
}

#endregion
