/*
 * Reads single typed properties straight from JSON text. Each method parses the text with TryParse
 * and then calls the JObject method of the same name and type. On a parse failure, the Try methods
 * set their out value to the type's default and return false. The Get methods without a default
 * return null, 0 or false. The Get methods with a default return that default. The text is parsed
 * again on every call, so callers reading many properties should call TryParse once and query the
 * returned JObject.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

namespace Tools
{
    public static class JsonHandle
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetString(string strJson, string strProperty, out string strValue)
        {
            // The parse failure and the property lookup both report through the same bool, so
            // false does not say which one failed.
            if (TryParse(strJson, out JObject joJson))
            {
                return joJson.TryGetString(strProperty, out strValue);
            }
            else
            {
                strValue = null;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string strJson, string strProperty)
        {
            // Returns null for unparsable text, e.g. GetString("not json", "a") gives null.
            if (TryParse(strJson, out JObject joJson))
            {
                return joJson.GetString(strProperty);

            }
            else
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string strJson, string strProperty, string strDefault)
        {
            // GetString("not json", "a", "x") returns "x" without looking for any property.
            if (TryParse(strJson, out JObject joJson))
            {
                return joJson.GetString(strProperty, strDefault);
            }
            else
            {
                return strDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetInt(string strJson, string strProperty, out int inValue)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // With unparsable text inValue is 0 and the result false, which separates failure
                // from a real 0.
                return joJson.TryGetInt(strProperty, out inValue);
            }
            else
            {
                inValue = 0;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetInt(string strJson, string strProperty)
        {
            // Unparsable text gives 0, the same as a stored 0; use TryGetInt when that difference
            // matters.
            if (TryParse(strJson, out JObject joJson))
            {
                return joJson.GetInt(strProperty);

            }
            else
            {
                return 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetInt(string strJson, string strProperty, int inDefault)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // GetInt("[1]", "a", 7) returns 7, because a root array is not an object and fails
                // TryParse.
                return joJson.GetInt(strProperty, inDefault);
            }
            else
            {
                return inDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetLong(string strJson, string strProperty, out long lonValue)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // Same contract as TryGetInt, with 0L on parse failure.
                return joJson.TryGetLong(strProperty, out lonValue);
            }
            else
            {
                lonValue = 0L;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetLong(string strJson, string strProperty)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // Unparsable text gives 0L.
                return joJson.GetLong(strProperty);

            }
            else
            {
                return 0L;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetLong(string strJson, string strProperty, long lonDefault)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                return joJson.GetLong(strProperty, lonDefault);
            }
            else
            {
                return lonDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetFloat(string strJson, string strProperty, out float ftValue)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // On parse failure ftValue is 0 and the result false.
                return joJson.TryGetFloat(strProperty, out ftValue);
            }
            else
            {
                ftValue = 0;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetFloat(string strJson, string strProperty)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // Unparsable text gives 0, the same as a stored 0.
                return joJson.GetFloat(strProperty);

            }
            else
            {
                return 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetFloat(string strJson, string strProperty, float ftDefault)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                return joJson.GetFloat(strProperty, ftDefault);
            }
            else
            {
                return ftDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetDouble(string strJson, string strProperty, out double dbValue)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // On parse failure dbValue is 0 and the result false.
                return joJson.TryGetDouble(strProperty, out dbValue);
            }
            else
            {
                dbValue = 0;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetDouble(string strJson, string strProperty)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // Unparsable text gives 0, the same as a stored 0.
                return joJson.GetDouble(strProperty);

            }
            else
            {
                return 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetDouble(string strJson, string strProperty, double dbDefault)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                return joJson.GetDouble(strProperty, dbDefault);
            }
            else
            {
                return dbDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetBool(string strJson, string strProperty, out bool blnValue)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // On parse failure blnValue is false and so is the result.
                return joJson.TryGetBool(strProperty, out blnValue);
            }
            else
            {
                blnValue = false;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetBool(string strJson, string strProperty)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // Unparsable text gives false, which cannot be told apart from a stored false.
                return joJson.GetBool(strProperty);

            }
            else
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetBool(string strJson, string strProperty, bool blnDefault)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // GetBool("oops", "a", true) returns true without any lookup.
                return joJson.GetBool(strProperty, blnDefault);
            }
            else
            {
                return blnDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JObject GetJObject(string strJson, string strProperty)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // Returns null for unparsable text, so callers must check for null before using
                // the result.
                return joJson.GetJObject(strProperty);
            }
            else
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JArray GetJArray(string strJson, string strProperty)
        {
            if (TryParse(strJson, out JObject joJson))
            {
                // Returns null for unparsable text, so callers must check for null before using
                // the result.
                return joJson.GetJArray(strProperty);
            }
            else
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParse(string strJson, out JObject joJson)
        {
            try
            {
                // JObject.Parse accepts only a JSON object at the root; arrays, bare values and
                // null input throw and are reported as false.
                joJson = JObject.Parse(strJson);

                return true;
            }
            catch
            {
                // The catch takes every exception type, so any parse failure ends here with a null
                // object.
                joJson = null;

                return false;
            }
        }
    }
}
