/*
 * Reads version details from an assembly's metadata: a build timestamp stored after "+build" in
 * the informational version, and the assembly version number. The App variants apply both readers
 * to the executing assembly.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Choice.AppCenter.Helpers
{
    public class AppVersionHelper
    {
        public static DateTime AssemblyBuildDate(Assembly assembly)
        {
            AssemblyInformationalVersionAttribute attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (attribute?.InformationalVersion != null)
            {
                string value = attribute.InformationalVersion;
                int index = value.IndexOf("+build");
                // A "+build" marker at position 0 is ignored. The text after the marker must match
                // yyyyMMddHHmmss exactly, so a 14-digit stamp parses but any trailing text makes
                // the parse fail.
                if (index > 0)
                {
                    value = value.Substring(index + "+build".Length);
                    if (DateTime.TryParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                        return result;
                }
            }
            // A missing attribute, a missing marker or an unparseable stamp all give
            // DateTime.MinValue instead of an error.
            return default;
        }

        public static string AssemblyVersionNumber(Assembly assembly)
        {
            // Returns null when the assembly name carries no version.
            return assembly.GetName().Version?.ToString();
        }

        public static DateTime AppBuildDate()
        {
            return AssemblyBuildDate(Assembly.GetExecutingAssembly());
        }

        public static string AppVersionNumber()
        {
            return AssemblyVersionNumber(Assembly.GetExecutingAssembly());
        }
    }
}
