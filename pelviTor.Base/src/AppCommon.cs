/*
 * Runs a stored procedure for a web-service request once the request has passed security
 * validation, and returns the procedure's XML reply as an XmlDocument. Each public Execute
 * overload first calls CheckValidation, which asks IAppSecurity.Validate and, on failure, turns
 * the IAppError.LogError reply into the returned document. Only a successful validation reaches
 * the private Execute, which picks the database, passes user id, version and the raw request XML,
 * and loads the single string result. Any exception inside that try is logged through IAppError,
 * and its error XML is returned in place of data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Xml;
using Dapper;

namespace pelviTor.Base
{
    /// <summary>
    /// Contract for callers that let the validated key choose the SQL Server.
    /// </summary>
    public interface IAppCommon
    {
        Task<XmlDocument> Execute(
            XmlDocument xml_request,
            string service_class,
            string service_method,
            string procedure_name,
            string error_code,
            string alt_database);

        Task<XmlDocument> Execute(
            XmlDocument xml_request,
            string service_class,
            string service_method,
            string procedure_name,
            string error_code,
            string alt_database,
            bool service_method_flag);
    }

    /// <summary>
    /// Contract for callers that name the SQL Server themselves; validation still runs, but its
    /// server name is not used for the connection.
    /// </summary>
    public interface IAppCommonMML
    {
        Task<XmlDocument> Execute(
            XmlDocument xml_request,
            string service_class,
            string service_method,
            string procedure_name,
            string error_code,
            string alt_database,
            string sqlServerName);
    }

    public class AppCommon : IAppCommon, IAppCommonMML
    {
        private readonly AppConfiguration config;
        private readonly IAppError error;
        private readonly IAppSecurity security;

        public AppCommon(
            AppConfiguration config,
            IAppError error,
            IAppSecurity security)
        {
            this.config = config;
            this.error = error;
            this.security = security;
        }

        /// <summary>
        /// Equivalent to the seven-argument overload with service_method_flag false, so no
        /// service_method parameter reaches the procedure.
        /// </summary>
        public async Task<XmlDocument> Execute(
            XmlDocument xml_request,
            string service_class,
            string service_method,
            string procedure_name,
            string error_code,
            string alt_database)
        {
            return await Execute(
                xml_request,
                service_class,
                service_method,
                procedure_name,
                error_code,
                alt_database,
                false);
        }

        /// <summary>
        /// On failed validation the logged error document is returned and the company database is
        /// never opened. The server is the one returned by validation, and service_method_flag adds
        /// a service_method parameter for procedures that declare it.
        /// </summary>
        public async Task<XmlDocument> Execute(
            XmlDocument xml_request,
            string service_class,
            string service_method,
            string procedure_name,
            string error_code,
            string alt_database,
            bool service_method_flag)
        {
            var (validationResult, returnDoc) = await CheckValidation(xml_request,
                service_class,
                service_method,
                alt_database);

            if (!validationResult.Success)
            {
                return returnDoc;
            }

            return await Execute(
                xml_request,
                service_class,
                service_method,
                procedure_name,
                error_code,
                alt_database,
                service_method_flag,
                validationResult,
                validationResult.SqlServerName);
        }

        /// <summary>
        /// Same validation, but the connection goes to the caller-given sqlServerName, and
        /// service_method is never sent.
        /// </summary>
        public async Task<XmlDocument> Execute(
            XmlDocument xml_request,
            string service_class,
            string service_method,
            string procedure_name,
            string error_code,
            string alt_database,
            string sqlServerName)
        {
            var (validationResult, returnDoc) = await CheckValidation(xml_request,
                service_class,
                service_method,
                alt_database);

            if (!validationResult.Success)
            {
                return returnDoc;
            }

            return await Execute(
                xml_request,
                service_class,
                service_method,
                procedure_name,
                error_code,
                alt_database,
                false,
                validationResult,
                sqlServerName);
        }

        /// <summary>
        /// Returns the validation result together with a document that has no root element when
        /// validation succeeds, so callers must check Success before using the document. The error
        /// location is "class.method", for example "Orders.Get".
        /// </summary>
        private async Task<(AppSecurityValidateResult, XmlDocument)> CheckValidation(
            XmlDocument xml_request,
            string service_class,
            string service_method,
            string alt_database)
        {
            var myDoc = new XmlDocument();

            var validationResult = await security.Validate(
                xml_request,
                service_class,
                service_method,
                alt_database);

            if (validationResult.Success == false)
            {
                var location = service_class + "." + service_method;

                myDoc.LoadXml(
                    await error.LogError(
                        validationResult.ErrorCode,
                        validationResult.ErrorMessage,
                        location,
                        validationResult.UserId,
                        xml_request.OuterXml));
            }

            return (validationResult, myDoc);
        }

        /// <summary>
        /// alt_database must not be null, because its Length is read before the try. An empty
        /// string means the validated company's own database.
        /// </summary>
        private async Task<XmlDocument> Execute(
            XmlDocument xml_request,
            string service_class,
            string service_method,
            string procedure_name,
            string error_code,
            string alt_database,
            bool service_method_flag,
            AppSecurityValidateResult validationResult,
            string sqlServerName)
        {
            var myDoc = new XmlDocument();

            var flag_no_company_db = "N";
            // For example, alt_database "" with Company "c01" connects to catalog c01 and sends no
            // company parameter. alt_database "arch" connects to arch and sends company = "c01",
            // so the procedure still knows the company.
            if (alt_database.Length == 0)
            {
                alt_database = validationResult.Company;
            }
            else
            {
                flag_no_company_db = "Y";
            }

            try
            {
                using (var cn = new SqlConnection(config.GetCompanyConnectionString(sqlServerName, alt_database)))
                {
                    var parameters = new DynamicParameters();

                    if (flag_no_company_db == "Y")
                    {
                        parameters.Add("company", validationResult.Company);
                    }

                    parameters.Add("user_id", validationResult.UserId);
                    parameters.Add("version", validationResult.Version);
                    parameters.Add("xml_request", xml_request.OuterXml);
                    if (service_method_flag)
                    {
                        parameters.Add("service_method", service_method);
                    }

                    // Dapper's QuerySingleAsync throws unless exactly one row comes back; that
                    // exception lands in the catch below and is logged.
                    var response = await cn.QuerySingleAsync<string>(procedure_name, parameters, commandType: CommandType.StoredProcedure);

                    // A null or blank result becomes an empty response element in the service
                    // namespace, so callers always get a root element.
                    if (string.IsNullOrWhiteSpace(response))
                    {
                        myDoc.LoadXml("<response xmlns=\"http://www.isalushealthcare.webservices/\"></response>");
                        return myDoc;
                    }

                    // A reply that is not well-formed XML throws here and is logged by the catch.
                    myDoc.LoadXml(response);
                    return myDoc;
                }
            }
            catch (Exception ex)
            {
                // The location names the procedure, for example "iCommon.Execute.get_orders".
                myDoc.LoadXml(
                    await error.LogError(
                        error_code,
                        ex.Message,
                        "iCommon.Execute." + procedure_name,
                        validationResult.UserId,
                        xml_request.OuterXml));
            }

            return myDoc;
        }
    }
}
