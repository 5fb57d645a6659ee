using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System.Runtime.Versioning;

namespace Choice.AppCenter.Options
{
    /// <summary>
    /// The user name and password that callers must send, bound from the "AuthOptions" section of
    /// appsettings.json.
    /// </summary>
    public class AuthOptions
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
