/*
 * Loads a flat JSON object of key-to-text pairs once, at construction, and answers lookups that
 * fall back to the key itself. When the file is missing or empty, the table stays empty and every
 * lookup returns its key. Text that is not a valid JSON object makes the constructor throw,
 * because JObject.Parse is not wrapped in a catch.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Tools
{
    public class LangHandle
    {
        private string _LangFile;
        /// <summary>
        /// Maps a key to null when its value text was empty, and GetString treats such a key as
        /// untranslated.
        /// </summary>
        private Dictionary<string, string> _KeyLangs = new Dictionary<string, string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LangHandle(string strLangFile)
        {
            _LangFile = strLangFile;

            LoadLangFile();
        }

        public String LangFile
        {
            get
            {
                return _LangFile;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadLangFile()
        {
            String Langs = null;
            if (File.Exists(_LangFile))
            {
                Langs = File.ReadAllText(_LangFile);
            }

            if (string.IsNullOrEmpty(Langs))
            {
                return;
            }

            JObject joLang = JObject.Parse(Langs);
            if (joLang == null)
            {
                return;
            }

            _KeyLangs = new Dictionary<string, string>();
            String Lang = null;
            var kvpLangs = from l in joLang.Children<JProperty>() select l;
            foreach (JProperty kvpLang in kvpLangs)
            {
                // For string values, Value.ToString() gives the raw text. A value whose text is
                // empty is stored as null.
                if (kvpLang.Value.ToString().Length == 0)
                {
                    Lang = null;
                }
                else
                {
                    Lang = kvpLang.Value.ToString();
                }
                _KeyLangs.Add(kvpLang.Name, Lang);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetString(String strKey)
        {
            try
            {
                if (strKey == null)
                {
                    return null;
                }

                // An unknown key, or a key stored with empty text, comes back unchanged:
                // GetString("Save") returns "Save" when that key is absent.
                if (_KeyLangs.TryGetValue(strKey, out string strLang))
                {
                    if (strLang == null)
                    {
                        strLang = strKey;
                    }
                    else
                    {
                        // Turns the two-character escapes stored in the file, such as backslash
                        // followed by n, into real control characters. The numeric entities &#13;,
                        // &#10; and &#09; likewise become carriage return, line feed and tab.
                        strLang = strLang.Replace("\\r", "\r");
                        strLang = strLang.Replace("\\n", "\n");
                        strLang = strLang.Replace("\\t", "\t");
                        strLang = strLang.Replace("&#13;", "\r");
                        strLang = strLang.Replace("&#10;", "\n");
                        strLang = strLang.Replace("&#09;", "\t");
                    }
                    return strLang;
                }
                return strKey;
            }
            catch (Exception ex)
            {
                // Reports any failure through AppLog and returns the key, so the caller still gets
                // text it can display.
                Tools.AppLog.Exception("LangHandle", "GetString", ex);
                return strKey;
            }
        }
    }
}
