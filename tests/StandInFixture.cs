using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using pelviTor.Base;
using SqlServerStandIn;

namespace BackEnd.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free loopback port, with the seed's users, for one test class.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public TdsServer Server { get; } = new(0, Path.Combine(AppContext.BaseDirectory, "seed.json"));

        public AppConfiguration Config => new()
        {
            GlobalConnectionString = $"Data Source={Server.Address};Initial Catalog=cw_global;User ID=office;Password=office-pw",
            OfficeUID = "office",
            OfficePWD = "office-pw",
            ValidServers = new[] { Server.Address },
        };

        /// <summary>
        /// The key of a new session for the user, or null when the login fails.
        /// </summary>
        public async Task<string> Login(string user, string password) =>
            (await new AppSecurity(Config).GetKey(Xml($"<request><user_name>{user}</user_name><password>{password}</password></request>"))).Key;

        public static XmlDocument Xml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        public void Dispose() => Server.Dispose();
    }
}
