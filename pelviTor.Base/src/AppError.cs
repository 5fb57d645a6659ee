/*
 * Records an error through a stored procedure in the global database and returns an XML error
 * response for the web service. The procedure's single row supplies the description and log id
 * placed in the reply. If logging itself fails, the reply carries the original message with the
 * logging failure appended, and log id -1. Either way the result is a string that AppCommon loads
 * with LoadXml.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Threading.Tasks;
using Dapper;

namespace pelviTor.Base
{
#region classes

    /// <summary>
    /// The row shape read from the logging procedure; the defaults remain when a column is missing
    /// from the row.
    /// </summary>
    class AppErrorLogErrorResult
    {
        public int LogId { get; set; } = -1;
        public string Description { get; set; } = string.Empty;
    }

#endregion classes

    public interface IAppError 
    {
        Task<string> LogError(
            string error_code,
            string error_message,
            string location,
            string user_id,
            string inputs);
    }

    public class AppError : IAppError
    {
        private readonly AppConfiguration config;

        public AppError(AppConfiguration config)
        {
            this.config = config;
        }

        public async Task<string> LogError(
            string error_code,
            string error_message,
            string location,
            string user_id,
            string inputs)
        {
            try
            {
                using var cn = new SqlConnection(config.GlobalConnectionString);

                // Dapper turns the anonymous object's property names into the procedure's
                // parameter names.
                var result = await cn.QuerySingleAsync<AppErrorLogErrorResult>(
                    "isp_webservice_log_error",
                    new
                    {
                        error_code,
                        error_message,
                        location,
                        user_id,
                        inputs
                    },
                    commandType: CommandType.StoredProcedure);
                
                // The description is XML-escaped, so one containing '<' or '&' still yields XML
                // that the callers' LoadXml reads.
                return
                    $"<response xmlns=\"http://www.isalushealthcare.webservices/\">" +
                    $"<error>" +
                    $"<code>{error_code}</code>" +
                    $"<description>{SecurityElement.Escape(result.Description)}</description>" +
                    $"<log_id>{result.LogId}</log_id>" +
                    $"</error>" +
                    $"</response>";
            }
            catch (Exception ex)
            {
                // Logging failures never propagate. For example, the caller gets a description
                // such as "timeout; LogError: login failed" and log_id -1.
                return
                    "<response xmlns=\"http://www.isalushealthcare.webservices/\">" +
                    "<error>" +
                    "<code>" + error_code + "</code>" +
                    "<description>" + SecurityElement.Escape(error_message + "; LogError: " + ex.Message) + "</description>" +
                    "<log_id>-1</log_id>" +
                    "</error>" +
                    "</response>";
            }
        }
    }
}
