/*
 * Turns error details into JavaScript that reports the error to an ASP page through its com_error
 * function, and reads named values from an HTTP request. BuildError fills in a default message,
 * cleans the text, logs every detail and returns the com_error call. HandleErrorWithScriptTags
 * wraps that call in a script block aimed at the parent frame, while HandleError emits bare
 * statements aimed at the current window. Both wrappers call fnProcessingEnd before com_error, so
 * the page leaves its processing state before the error shows.
 */
using System;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Choice.Lib.Managers
{
    /// <summary>
    /// Base class to hold common code between ASP and COM managers and contains methods meant to create the response of scripts for the ASP clients
    /// </summary>
    public class COMBase<T>
    {
        /// <summary>
        /// Private, so a derived class that logs on its own needs its own reference.
        /// </summary>
        private readonly ILogger<T> logger;

        public COMBase(ILogger<T> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Helper method to handle the response for errors 
        /// </summary>
        /// <param name="err_type">is 1 if reading and 0 if saving</param>
        /// <param name="err_number">0 means no error</param>
        /// <param name="err_message">The error message</param>
        /// <param name="err_location">the location of the error, must be a named location</param>
        /// <param name="sql_message">the sql error message if the exception was produced by a call to the db</param>
        /// <param name="company">the client making the call</param>
        /// <param name="user_id">user id making the call</param>
        /// <returns>The String of the response for clients to decide what to do</returns>
        protected string HandleErrorWithScriptTags(int err_type, long err_number, string err_message, string err_location, string sql_message, string company, string user_id)
        {
            string script = this.BuildError(err_type, err_number, err_message, err_location, sql_message, company, user_id);
            // Produces four lines: an opening script tag, parent.fnProcessingEnd(),
            // parent.com_error(...) and a closing tag, for a response loaded into a child frame.
            return string.Join(Environment.NewLine, "<script language=javascript>", "parent.fnProcessingEnd()", "parent." + script, "</script>");
        }

        /// <summary>
        /// Builds and logs the error
        /// </summary>
        /// <param name="err_type">is 1 if reading and 0 if saving</param>
        /// <param name="err_number">0 means no error</param>
        /// <param name="err_message">The error message</param>
        /// <param name="err_location">the location of the error, must be a named location</param>
        /// <param name="sql_message">the sql error message if the exception was produced by a call to the db</param>
        /// <param name="company">the client making the call</param>
        /// <param name="user_id">user id making the call</param>
        /// <returns>The String of the response for clients to decide what to do</returns>
        protected string BuildError(int err_type, long err_number, string err_message, string err_location, string sql_message, string company, string user_id)
        {
            // A null, empty or whitespace message is replaced: err_type 1 gives "Error while
            // retrieving data.", and any other value, such as 0 or 2, gives the saving text; the
            // number becomes -1.
            if (!this.StringHasValue(err_message))
            {
                string typeName = err_type == 1 ? "retrieving" : "saving";
                err_message = "Error while " + typeName + " data.";
                err_number = -1;
            }

            if (!this.StringHasValue(sql_message))
            {
                sql_message = "";
            }

            // Double quotes are stripped, and every comma in the SQL text gets a line break tag
            // after it.
            sql_message = sql_message.Replace("\"", "");
            sql_message = sql_message.Replace(",", ",<br>");
            err_message = err_message.Replace("\"", "");

            this.logger.LogError("Error logged from BuildError. Type {ErrType}, number {ErrNumber}, message {ErrMessage}, location {ErrLocation}, SQL message {SqlMessage}, company {Company}, user {UserId}, machine {MachineName}.", err_type, err_number, err_message, err_location, sql_message, company, user_id,  Environment.MachineName);

            // Each text value is JavaScript-encoded so quotes, backslashes or line breaks cannot
            // end its single-quoted literal, and a null company or user becomes an empty string.
            // The timestamp is server local time in the current culture's format.
            return "com_error(-1, '" + JavaScriptEncoder.Default.Encode(err_message) + "', '', '" + JavaScriptEncoder.Default.Encode(company ?? string.Empty) + "', '" + JavaScriptEncoder.Default.Encode(user_id ?? string.Empty) + "', '" + DateTime.Now.ToString() + "', '', '')";
        }

        protected string HandleError(int err_type, long err_number, string err_message, string err_location, string sql_message, string company, string user_id)
        {
            string script = this.BuildError(err_type, err_number, err_message, err_location, sql_message, company, user_id);

            // Same script without tags or the parent prefix, for callers that run it in the
            // current window.
            return ("window.fnProcessingEnd();" + Environment.NewLine + "window." + script);
        }

        protected bool StringHasValue(string value)
        {
            // False for null, empty and whitespace-only text, so "  " counts as no value.
            return !string.IsNullOrEmpty(value) && !string.IsNullOrWhiteSpace(value);
        }
        
        protected string GetRequestValue(IHttpContextAccessor httpContextAccessor, string parameterToFind, bool returnEmptyString = false)
        {
            // Reads the request from the current HttpContext, so there must be one.
            return this.GetRequestValue(httpContextAccessor.HttpContext.Request, parameterToFind, returnEmptyString);
        }
        
        protected string GetRequestValue(HttpRequest request, string parameterToFind, bool returnEmptyString = false)
        {
            // The query string is checked first, so a key present in both the query and the form
            // yields the query value.
            if (request.Query.ContainsKey(parameterToFind))
            {
                return request.Query[parameterToFind];
            }

            // The form is read only for form content types, which avoids the exception
            // Request.Form raises for other bodies.
            if(request.HasFormContentType && request.Form.ContainsKey(parameterToFind))
            {
                return request.Form[parameterToFind];
            }

            // A missing key gives null unless the caller asked for an empty string.
            if (returnEmptyString)
            {
                return string.Empty;
            }

            return null;
        }
    }
}
