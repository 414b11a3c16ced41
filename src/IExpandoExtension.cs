/*
 * Reads named values from an IExpando by looking for a property first and then a field with
 * BindingFlags.Instance. Each getter converts the value and returns a default when the name is
 * missing.
 */
using System;
using System.Runtime.InteropServices.Expando;


namespace AutoRobo.ClientLib.PageHooks
{
    public static class IExpandoExtension
    {
        /// <summary>
        /// True when either a property or a field with that name is found.
        /// </summary>
        public static bool Contain(this IExpando expando, string key)
        {
            var pi = expando.GetProperty(key, System.Reflection.BindingFlags.Instance);
            if (pi == null)
            {
                var fi = expando.GetField(key, System.Reflection.BindingFlags.Instance);
                if (fi == null)
                {
                    return false;
                }
            }
            return true;
        }


        public static int GetInt(this IExpando expando, string key)
        {
            var value = GetValue(expando, key);
            // A missing value gives 0. A present one goes through Convert.ToInt32, so "12" gives
            // 12 and "abc" throws FormatException.
            if (value != null)
                return Convert.ToInt32(value);
            else
                return 0;
        }

        public static bool GetBoolean(this IExpando expando, string key)
        {
            var value = GetValue(expando, key);
            // A missing value gives false; "True" or "false" convert as usual, and any other text
            // throws FormatException.
            return value == null ? false : Convert.ToBoolean(value);
        }
        public static string GetString(this IExpando expando, string key)
        {
            var value = GetValue(expando, key);
            // A missing name and a null value both give an empty string, so callers comparing the
            // result never get null.
            if (value != null)
                return value.ToString();
            return string.Empty;
        }

        public static DateTime GetDate(this IExpando expando, string key)
        {
            var value = GetValue(expando, key);
            if (value != null)
                return Convert.ToDateTime(value );
            return DateTime.MinValue;
        }

        public static object GetValue(this IExpando expando, string key)
        {
            // The property is read with no index arguments. The field is tried only when no
            // property with that name exists.
            var pi = expando.GetProperty(key, System.Reflection.BindingFlags.Instance);
            if (pi == null)
            {
                var fi = expando.GetField(key, System.Reflection.BindingFlags.Instance);
                if (fi == null)
                {
                    return null;
                }
                return fi.GetValue(expando);

            }
            return pi.GetValue(expando, null);
        }
    }
}
