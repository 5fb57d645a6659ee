/*
 * Converts between an HTTP Basic Authorization header and "user:password" text, using ISO-8859-1
 * in both directions.
 */
using System;
using System.Text;

namespace pelviTor.Base.Helpers
{
    public static class CredentialsHelper
    {
        public static string GetUserNamePasswordFromAuthHeader(string authHeader)
        {
            // Stays "" when the header is null or not Basic. For example, "Basic dTpw" decodes to
            // "u:p".
            var userNamePassword = "";

            if (authHeader != null && authHeader.StartsWith("Basic"))
            {
                var encodedCredentials = authHeader.Substring("Basic ".Length).Trim();
                userNamePassword = Encoding.GetEncoding("iso-8859-1").GetString(Convert.FromBase64String(encodedCredentials));
            }

            return userNamePassword;
        }

        /// <summary>
        /// The inverse of the method above: "u:p" gives "Basic dTpw".
        /// </summary>
        public static string GetAuthHeaderFromUsernamePassword(string usernamePassword)
        {
            var toEncodeAsBytes = Encoding.GetEncoding("iso-8859-1").GetBytes(usernamePassword);

            return "Basic " + Convert.ToBase64String(toEncodeAsBytes);
        }
    }
}
