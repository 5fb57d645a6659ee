/*
 * Plain records holding connection settings: server and company login details, and an interface
 * endpoint with credentials and a token.
 */
namespace Choice.Lib.Models
{
    public record DrFirstLoginInformation
    {
        public string servername { get; set; }
        public string company { get; set; }
    }
    public record DrFirstInterfaceDetails
    {
        public string endpoint { get; init; }
        public string username { get; init; }
        public string password { get; init; }
        /// <summary>
        /// Unlike the init-only fields above, the token can be reassigned after construction.
        /// </summary>
        public string token { get; set; }
    }
}
