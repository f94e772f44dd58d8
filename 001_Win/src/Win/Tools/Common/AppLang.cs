/*
 * Picks the interface language once, when the class is first used, and serves strings from that
 * language's JSON file. The static constructor reads the ini "Language" setting, falling back to
 * the current culture name. If that file is absent it tries zh-CN and then en-US. It writes the
 * chosen name back to the ini and loads the file into a LangHandle. Setting LangName later only
 * changes the stored name; GetString keeps reading the file loaded here.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Tools
{
    /// <summary>  
	/// 语言类.
	/// </summary>  
	public class AppLang
    {
        private static string _strLanguage;
        private static LangHandle _lhLang;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AppLang()
        {
            _strLanguage = AppIni.GetString("Language");
            if (string.IsNullOrEmpty(_strLanguage))
            {
                _strLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;
            }

            String LangFile = Path.Combine(FileHandle.LangDirectory, _strLanguage + ".json");
            // Example: culture "fr-FR" with no fr-FR.json falls to zh-CN.json, and to en-US only
            // when zh-CN.json is also absent.
            if (File.Exists(LangFile) == false)
            {
                _strLanguage = "zh-CN";
                LangFile = Path.Combine(FileHandle.LangDirectory, _strLanguage + ".json");

                if (File.Exists(LangFile) == false)
                {
                    _strLanguage = "en-US";
                    LangFile = Path.Combine(FileHandle.LangDirectory, _strLanguage + ".json");
                }
            }

            // The resolved name is saved, so the next start reads it from the ini instead of the
            // culture.
            AppIni.SetString("Language", _strLanguage);

            _lhLang = new LangHandle(LangFile);
        }

        ///<summary>语言名称（字符串类型）.</summary>
        ///<value>_strLanguage变量的值.</value>
        ///<remarks>获取语言名称.</remarks>
        ///<param name="value">向_strLanguage变量赋值.</param>
        public static string LangName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { AppLang._strLanguage = value; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return AppLang._strLanguage; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string strKey)
        {
            return _lhLang.GetString(strKey);
        }
    }
}
