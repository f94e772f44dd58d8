/*
 * Extension methods that read typed values from Json.NET objects and report a missing property as
 * false instead of throwing. Each TryGet method checks the property with ExistProperty, converts
 * the value and returns whether that worked. The Get overloads call the matching TryGet and return
 * either its out value (0, false or null on failure) or a caller-supplied default. String tokens
 * are parsed as text and other scalars are converted directly, so "5" and 5 both read as the
 * integer 5. ExistString and ExistVersion search arrays for a matching item.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace Tools
{
    public static class JObjectExtend
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetString(this JObject joJson, string strProperty, out string strValue)
        {
            // Accepts any scalar, including a JSON null literal, which is a JValue of type Null
            // and reads as an empty string with a true result. Objects and arrays are not JValue,
            // so they give false.
            if (joJson.ExistProperty(strProperty) && joJson.Property(strProperty).Value is JValue jvProperty)
            {

                if (jvProperty.Type == JTokenType.String)
                {
                    strValue = (string)jvProperty.Value;
                }
                else
                {
                    // A non-string scalar uses its text form, so the number 12 reads as "12".
                    strValue = jvProperty.ToString();

                }

                return true;
            }
            else
            {
                strValue = null;

                return false;
            }
        }

        /// <summary>
        /// Returns null when the property is missing or holds an object or array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(this JObject joJson, string strProperty)
        {
            TryGetString(joJson, strProperty, out string strValue);
            return strValue;
        }

        /// <summary>
        /// Where the overload above would return null, this one returns strDefault.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(this JObject joJson, string strProperty, string strDefault)
        {
            if (joJson.TryGetString(strProperty, out string strValue))
            {
                return strValue;

            }
            else
            {
                return strDefault;
            }
        }

        /// <summary>
        /// Fails when the property is missing, is a JSON null, is an object or array, or holds text
        /// that neither enum nor integer parsing accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetInt(this JObject joJson, string strProperty, out int inValue)
        {
            // The Value != null test makes a JSON null fail here, unlike TryGetString.
            if (joJson.ExistProperty(strProperty) && joJson.Property(strProperty).Value is JValue jvProperty && jvProperty.Value != null)
            {
                if (jvProperty.Type == JTokenType.String)
                {
                    string strValue = (string)jvProperty.Value;
                    // String values go through EnumHandle.TryParse first. Only if that fails are
                    // they parsed as a plain integer using the current culture's number format.
                    if (EnumHandle.TryParse(strValue, out inValue))
                    {
                        return true;
                    }
                    else
                    {
                        return int.TryParse(strValue, NumberStyles.Integer, NumberFormatInfo.CurrentInfo, out inValue);
                    }
                }
                else
                {
                    // Non-string values go through IConvertible. Fractions round to the nearest
                    // integer with ties to even, so 2.5 gives 2 and 3.5 gives 4. A JSON true gives
                    // 1. A number outside the int range throws OverflowException instead of
                    // returning false.
                    IConvertible ictValue = (IConvertible)jvProperty.Value;
                    inValue = ictValue.ToInt32(null);

                    return true;
                }
            }
            else
            {
                inValue = 0;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetInt(this JObject joJson, string strProperty)
        {
            // Returns 0 on failure, so a missing property and a stored 0 look the same here.
            joJson.TryGetInt(strProperty, out int inValue);
            return inValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetInt(this JObject joJson, string strProperty, int inDefault)
        {
            if (joJson.TryGetInt(strProperty, out int inValue))
            {
                return inValue;

            }
            else
            {
                return inDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetLong(this JObject joJson, string strProperty, out long lonValue)
        {
            if (joJson.ExistProperty(strProperty) && joJson.Property(strProperty).Value is JValue jvProperty && jvProperty.Value != null)
            {
                if (jvProperty.Type == JTokenType.String)
                {
                    string strValue = (string)jvProperty.Value;
                    // String values are parsed with the current culture and no enum lookup. Text
                    // that only EnumHandle.TryParse would accept fails here.
                    return long.TryParse(strValue, NumberStyles.Integer, NumberFormatInfo.CurrentInfo, out lonValue);
                }
                else
                {
                    // Convert.ToInt64 rounds fractions the same way as the int path and throws
                    // when the value is out of range.
                    lonValue = Convert.ToInt64(jvProperty.Value);

                    return true;
                }
            }
            else
            {
                lonValue = 0L;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetLong(this JObject joJson, string strProperty)
        {
            joJson.TryGetLong(strProperty, out long lonValue);
            // Returns 0 on failure, as GetInt does.
            return lonValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static long GetLong(this JObject joJson, string strProperty, long lonDefault)
        {
            if (joJson.TryGetLong(strProperty, out long lonValue))
            {
                return lonValue;

            }
            else
            {
                return lonDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetFloat(this JObject joJson, string strProperty, out float ftValue)
        {
            if (joJson.ExistProperty(strProperty) && joJson.Property(strProperty).Value is JValue jvProperty && jvProperty.Value != null)
            {
                if (jvProperty.Type == JTokenType.String)
                {
                    string strValue = (string)jvProperty.Value;
                    // String values are parsed with the invariant culture and thousands separators
                    // allowed, so "1,234.5" gives 1234.5 on any machine locale. The int and long
                    // readers use the current culture instead.
                    return float.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out ftValue);
                }
                else
                {
                    // Numbers convert directly, and a double beyond float range becomes infinity
                    // rather than failing.
                    ftValue = Convert.ToSingle(jvProperty.Value);

                    return true;
                }
            }
            else
            {
                ftValue = 0.0f;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetFloat(this JObject joJson, string strProperty)
        {
            joJson.TryGetFloat(strProperty, out float ftValue);
            return ftValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetFloat(this JObject joJson, string strProperty, float ftDefault)
        {
            if (joJson.TryGetFloat(strProperty, out float ftValue))
            {
                return ftValue;

            }
            else
            {
                return ftDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetDouble(this JObject joJson, string strProperty, out double dbValue)
        {
            if (joJson.ExistProperty(strProperty) && joJson.Property(strProperty).Value is JValue jvProperty && jvProperty.Value != null)
            {
                if (jvProperty.Type == JTokenType.String)
                {
                    string strValue = (string)jvProperty.Value;
                    // Uses the same invariant-culture parsing as TryGetFloat.
                    return double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo, out dbValue);
                }
                else
                {
                    dbValue = Convert.ToDouble(jvProperty.Value);

                    return true;
                }
            }
            else
            {
                dbValue = 0.0;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetDouble(this JObject joJson, string strProperty)
        {
            joJson.TryGetDouble(strProperty, out double dbValue);
            return dbValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetDouble(this JObject joJson, string strProperty, double dbDefault)
        {
            if (joJson.TryGetDouble(strProperty, out double dbValue))
            {
                return dbValue;

            }
            else
            {
                return dbDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetBool(this JObject joJson, string strProperty, out bool blnValue)
        {
            if (joJson.ExistProperty(strProperty) && joJson.Property(strProperty).Value is JValue jvProperty && jvProperty.Value != null)
            {
                if (jvProperty.Type == JTokenType.String)
                {
                    string strValue = (string)jvProperty.Value;
                    // Only "true" or "false", in any letter case, parse. Text such as "1" or "yes"
                    // gives a false value and a false result.
                    return bool.TryParse(strValue, out blnValue);
                }
                else
                {
                    // Non-string values convert directly, so any nonzero number reads as true.
                    blnValue = Convert.ToBoolean(jvProperty.Value);

                    return true;
                }
            }
            else
            {
                blnValue = false;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetBool(this JObject joJson, string strProperty)
        {
            joJson.TryGetBool(strProperty, out bool blnValue);
            return blnValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetBool(this JObject joJson, string strProperty, bool blnDefault)
        {
            if (joJson.TryGetBool(strProperty, out bool blnValue))
            {
                return blnValue;

            }
            else
            {
                return blnDefault;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetJObject(this JObject joJson, string strProperty, out JObject joValue)
        {
            if (joJson.ExistProperty(strProperty))
            {
                // Returns true whenever the property exists, even when its value is not an object,
                // in which case joValue is null. For {"a": 5}, TryGetJObject("a") gives true and
                // null, so a true result alone does not promise a usable object.
                joValue = joJson.Property(strProperty).Value as JObject;

                return true;
            }
            else
            {
                joValue = null;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JObject GetJObject(this JObject joJson, string strProperty)
        {
            TryGetJObject(joJson, strProperty, out JObject joValue);
            return joValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetJArray(this JObject joJson, string strProperty, out JArray jaValue)
        {
            if (joJson.ExistProperty(strProperty))
            {
                // Follows the same rule as TryGetJObject: the result is true with a null jaValue
                // when the property holds something other than an array.
                jaValue = joJson.Property(strProperty).Value as JArray;

                return true;
            }
            else
            {
                jaValue = null;

                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JArray GetJArray(this JObject joJson, string strProperty)
        {
            TryGetJArray(joJson, strProperty, out JArray jaValue);
            return jaValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ExistString(this JArray jaDomain, string strValue, StringComparison sc)
        {
            // Matches items that are objects whose "value" property equals strValue under the
            // given comparison. Other items, and objects without "value", contribute a null text,
            // so a null strValue matches them.
            var result = jaDomain.Where(jo =>
            {
                string strText = null;
                if (jo is JObject joItem)
                {
                    joItem.TryGetString("value", out strText);
                }

                return String.Equals(strText, strValue, sc);
            }).ToList();

            return result.Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ExistVersion(this JArray jaVersions, Version vVersions)
        {
            var result = jaVersions.Where(o =>
            {
                // Each item is one rule written as text. "1.2" matches exactly, "-,2.0" means at
                // most 2.0, "1.0,-" means at least 1.0, and "1.0,2.0" is a range. Any other shape,
                // or a part that does not parse, matches nothing.
                string[] arVersions = o.ToString().Split(',');
                if (arVersions.Length == 1)
                {
                    if (Version.TryParse(arVersions[0], out Version versionMin))
                    {
                        // Version equality compares every component, including missing ones, so a
                        // rule of "1.2" does not match version 1.2.0.
                        return vVersions == versionMin;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (arVersions.Length == 2)
                {
                    // A leading dash means no lower bound and a trailing dash means no upper
                    // bound. Both comparisons are inclusive, so "-,2.0" matches 2.0 itself.
                    if ("-" == arVersions[0])
                    {
                        if (Version.TryParse(arVersions[1], out Version versionMax))
                        {
                            return vVersions <= versionMax;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if ("-" == arVersions[1])
                    {
                        if (Version.TryParse(arVersions[0], out Version versionMin))
                        {
                            if (versionMin > vVersions)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (Version.TryParse(arVersions[0], out Version versionLeft) && Version.TryParse(arVersions[1], out Version versionRight))
                    {
                        // The range ends may come in either order. With "2.0,1.0", the else branch
                        // uses 1.0 as the lower and 2.0 as the upper bound, so 1.5 matches.
                        if (versionRight >= versionLeft)
                        {
                            if (versionLeft > vVersions)
                            {
                                return false;
                            }
                            else if (vVersions > versionRight)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (versionRight > vVersions)
                            {
                                return false;
                            }
                            else if (vVersions > versionLeft)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }).ToList();

            // The whole array is filtered before counting, so every rule is evaluated even after
            // an earlier match.
            return result.Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ExistProperty(this JObject joJson, string strProperty)
        {
            // Returns true for a present property whose token is not null. A JSON null literal is
            // a non-null JValue, so it still counts as present.
            return joJson.Property(strProperty) != null && joJson.Property(strProperty).Value != null;
        }
    }
}
