/*
 * Result types filled from the security stored procedures by column name. Each security result
 * implements IAppLibResult, so a generic query helper can set ErrorCode and ErrorMessage when the
 * call throws.
 */
namespace pelviTor.Base
{
    /// <summary>
    /// AppSecurity.QueryImpl sets these two on an exception, and AppResultExtensions can flatten
    /// any implementer to strings.
    /// </summary>
    public interface IAppLibResult
    {
        string ErrorCode { get; set; }
        string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Not an IAppLibResult; AppConfiguration reads its Server and Company to build a company
    /// connection string.
    /// </summary>
    public class RequestValidationResult
    {
        public bool Success { get; set; }
        public string Server { get; set; }
        public string Company { get; set; }
        public string UserId { get; set; }
    }

    public class AppSecurityGetKeyResult : IAppLibResult
    {
        public string Key { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// SqlServerName plus Company select the company database of the validated key.
    /// </summary>
    public class AppSecurityValidateResult : IAppLibResult
    {
        /// <summary>
        /// A result built after an exception leaves Success at its default false, so AppCommon
        /// treats a failed query as a failed validation.
        /// </summary>
        public bool Success { get; set; }
        public string UserId { get; set; }
        public string SqlServerName { get; set; }
        public string Company { get; set; }
        /// <summary>
        /// Sent to company procedures as the version parameter by AppCommon.
        /// </summary>
        public string Version { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class AppSecurityVersionResult : IAppLibResult
    {
        public string Version { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class AppSecurityLogoutResult : IAppLibResult
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class AppSecurityDemoResult : IAppLibResult
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class AppSecurityLoginSetupResult : IAppLibResult
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class AppSecurityResetPasswordResult : IAppLibResult
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
