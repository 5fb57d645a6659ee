/*
 * Flattens a result into a string array of its public instance property values, with null and
 * empty values becoming "".
 */
using System.Reflection;

namespace pelviTor.Base
{
    public static class AppResultExtensions
    {
        public static string[] AppResultToStringArray(this IAppLibResult obj)
        {
            var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var values = new string[properties.Length];

            for (var i = 0; i < properties.Length; i++)
            {
                var o = properties[i].GetValue(obj);
                // A bool such as Success becomes "True" or "False".
                values[i] = string.IsNullOrEmpty(o?.ToString()) ? string.Empty : o.ToString();
            }

            return values;
        }
    }
}
