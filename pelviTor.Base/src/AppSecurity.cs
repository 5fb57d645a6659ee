/*
 * Wraps the authentication stored procedures in the global database. Every public method goes
 * through QueryImpl, which runs one procedure and maps its single row onto a result type. Any
 * exception, including zero or several rows, becomes a result carrying a fixed error code and the
 * exception message rather than being thrown. All but Validate send only the request XML; Validate
 * also sends the calling class, method and alternate database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Xml;
using Dapper;

namespace pelviTor.Base
{
    public interface IAppSecurity 
    {
        Task<AppSecurityDemoResult> Demo(XmlDocument xml_request);
        Task<AppSecurityGetKeyResult> GetKey(XmlDocument xml_request);
        Task<AppSecurityLoginSetupResult> LoginSetup(XmlDocument xml_request);
        Task<AppSecurityLogoutResult> Logout(XmlDocument xml_request);
        Task<AppSecurityResetPasswordResult> ResetPassword(XmlDocument xml_request);
        Task<AppSecurityValidateResult> Validate(XmlDocument xml_request, string webservice_class, string webservice_method, string alt_database);
        Task<AppSecurityVersionResult> Version(XmlDocument xml_request);
    }

    public class AppSecurity : IAppSecurity
    {
        private readonly AppConfiguration config;
        /// <summary>
        /// GetKey and ResetPassword report LOGIN_ERROR. Validate, Version, Demo and LoginSetup
        /// report VALIDATION_ERROR, which is protected so subclasses can use it too.
        /// </summary>
        private const string LOGIN_ERROR = "1000";
        protected const string VALIDATION_ERROR = "1001";
        private const string LOGOUT_ERROR = "1017";

        public AppSecurity(AppConfiguration config)
        {
            this.config = config;
        }

        /// <summary>
        /// Property names of parameters become procedure parameter names, and result columns map
        /// onto T's properties by name.
        /// </summary>
        protected async Task<T> QueryImpl<T>(
            string procedureName,
            object parameters,
            string errorCode)
            where T : IAppLibResult, new()
        {
            try
            {
                using var cn = new SqlConnection(config.GlobalConnectionString);
                
                return await cn.QuerySingleAsync<T>(procedureName, parameters,
                    commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                // Only the two error fields are set. Other fields keep their defaults, such as
                // Success false and Key null.
                return new T
                {
                    ErrorCode = errorCode, 
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Sends the request as a single parameter named xml_request.
        /// </summary>
        private async Task<T> QueryImpl<T>(
            string procedureName,
            XmlDocument request,
            string errorCode)
            where T : IAppLibResult, new()
        {
            return await QueryImpl<T>(procedureName,
                new { xml_request = request.OuterXml },
                errorCode);
        }

        public async Task<AppSecurityGetKeyResult> GetKey(XmlDocument xml_request)
        {
            return await QueryImpl<AppSecurityGetKeyResult>("isp_webservice_login",
                xml_request, LOGIN_ERROR);
        }

        public async Task<AppSecurityValidateResult> Validate(
            XmlDocument xml_request,
            string webservice_class,
            string webservice_method,
            string alt_database)
        {
            // The procedure receives xml_request, webservice_class, webservice_method and
            // alt_database under these names.
            return await QueryImpl<AppSecurityValidateResult>("isp_webservice_validate",
                new
                {
                    xml_request = xml_request.OuterXml,
                    webservice_class,
                    webservice_method,
                    alt_database
                }, VALIDATION_ERROR);
        }

        public async Task<AppSecurityLogoutResult> Logout(XmlDocument xml_request)
        {
            return await QueryImpl<AppSecurityLogoutResult>("isp_webservice_logout",
                xml_request, LOGOUT_ERROR);
        }

        public async Task<AppSecurityVersionResult> Version(XmlDocument xml_request)
        {
            return await QueryImpl<AppSecurityVersionResult>("isp_webservice_version",
                xml_request, VALIDATION_ERROR);
        }

        public async Task<AppSecurityDemoResult> Demo(
            XmlDocument xml_request)
        {
            return await QueryImpl<AppSecurityDemoResult>("isp_webservice_demo",
                xml_request, VALIDATION_ERROR);
        }

        public async Task<AppSecurityLoginSetupResult> LoginSetup(
            XmlDocument xml_request)
        {
            return await QueryImpl<AppSecurityLoginSetupResult>("isp_webservice_login_setup",
                xml_request, VALIDATION_ERROR);
        }

        public async Task<AppSecurityResetPasswordResult> ResetPassword(
            XmlDocument xml_request)
        {
            return await QueryImpl<AppSecurityResetPasswordResult>("isp_webservice_login_reset_password",
                xml_request, LOGIN_ERROR);
        }
    }
}
