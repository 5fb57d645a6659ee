namespace pelviTor.Base
{
    /// <summary>
    /// Implemented by result rows so that a failed query can still be returned as an object holding
    /// just the error code and message.
    /// </summary>
    public interface IAppLibResult
    {
        string ErrorCode { get; set; }
        string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Server plus Company select the company database, as used by
    /// AppConfiguration.GetCompanyConnectionString.
    /// </summary>
    public class RequestValidationResult
    {
        public bool Success { get; set; }
        public string Server { get; set; }
        public string Company { get; set; }
        public string UserId { get; set; }
    }
}
