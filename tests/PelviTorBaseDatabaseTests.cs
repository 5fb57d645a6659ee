/*
 * Exercises AppSecurity, AppCommon and AppError against the SQL server that the shared class
 * fixture runs, whose Config supplies the global connection string. The constructor builds one
 * AppSecurity and passes it, with an AppError on the same config, to AppCommon, so the key checks
 * inside Execute go through the same security object the tests call directly. Keys come from the
 * fixture's Login, requests are parsed with its Xml helper, and the XML that Execute returns is
 * read back through Text.
 */
using System.Threading.Tasks;
using System.Xml;
using pelviTor.Base;
using Xunit;
using static BackEnd.Tests.StandInFixture;

namespace BackEnd.Tests
{
    public class PelviTorBaseDatabaseTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture standIn;
        private readonly AppSecurity security;
        private readonly AppCommon common;

        public PelviTorBaseDatabaseTests(StandInFixture standIn)
        {
            this.standIn = standIn;
            security = new AppSecurity(standIn.Config);
            common = new AppCommon(standIn.Config, new AppError(standIn.Config), security);
        }

        /// <summary>
        /// Returns the inner text of the first element with that tag anywhere in the document, or
        /// null when there is none, so tests can assert that an element is absent.
        /// </summary>
        private static string Text(XmlDocument doc, string element) =>
            doc.GetElementsByTagName(element) is { Count: > 0 } found ? found[0].InnerText : null;

        [Fact]
        public async Task AppSecurity_KeyValidatesUntilLogout()
        {
            var key = Xml($"<request><key>{await standIn.Login("alice", "alice-pw")}</key></request>");

            var valid = await security.Validate(key, "Patient", "Get", "");
            Assert.True(valid.Success);
            Assert.Equal(("101", "acme", standIn.Server.Address, "1.0"), (valid.UserId, valid.Company, valid.SqlServerName, valid.Version));
            Assert.Equal("1.0", (await security.Version(key)).Version);

            // After logout the same key fails validation, and a second logout returns 1017 instead
            // of 0, so a repeated logout is reported, not ignored.
            Assert.Equal("0", (await security.Logout(key)).ErrorCode);
            var closed = await security.Validate(key, "Patient", "Get", "");
            Assert.False(closed.Success);
            Assert.Equal("1001", closed.ErrorCode);
            Assert.Equal("1017", (await security.Logout(key)).ErrorCode);
        }

        [Fact]
        public async Task AppSecurity_WrongPasswordAndReset()
        {
            // A failed GetKey returns no key at all, only an error code and a readable message.
            var wrong = await security.GetKey(Xml("<request><user_name>bob</user_name><password>nope</password></request>"));
            Assert.Null(wrong.Key);
            Assert.Equal("1000", wrong.ErrorCode);
            Assert.Contains("wrong user name or password", wrong.ErrorMessage);

            // ResetPassword takes only the user name and the new password, and the old password
            // stops working right away.
            await security.ResetPassword(Xml("<request><user_name>bob</user_name><new_password>bob-new</new_password></request>"));
            Assert.NotNull(await standIn.Login("bob", "bob-new"));
            Assert.Null(await standIn.Login("bob", "bob-pw"));
        }

        [Fact]
        public async Task AppCommon_RunsProcedureInCompanyDatabase()
        {
            var request = Xml($"<patient_get><key>{await standIn.Login("alice", "alice-pw")}</key></patient_get>");

            // The plain call reports the company's own database under database and leaves out
            // company and service_method. Passing true adds service_method, and naming another
            // database in the sixth argument moves database there and reports the company
            // separately.
            var plain = await common.Execute(request, "Patient", "Get", "isp_webservice_echo", "2000", "");
            Assert.Equal(("acme", "101", "1.0", "patient_get"), (Text(plain, "database"), Text(plain, "user_id"), Text(plain, "version"), Text(plain, "request")));
            Assert.Null(Text(plain, "company"));
            Assert.Null(Text(plain, "service_method"));

            var flagged = await common.Execute(request, "Patient", "Get", "isp_webservice_echo", "2000", "", true);
            Assert.Equal("Get", Text(flagged, "service_method"));

            var alt = await common.Execute(request, "Patient", "Get", "isp_webservice_echo", "2000", "cw_archive");
            Assert.Equal(("cw_archive", "acme"), (Text(alt, "database"), Text(alt, "company")));

            // The cast reaches the overload that takes a server address as its last argument. The
            // Connect Timeout suffix makes the unreachable server fail within a second, and that
            // failure comes back with the code passed in, 2000.
            IAppCommonMML mml = common;
            var callersServer = await mml.Execute(request, "Patient", "Get", "isp_webservice_echo", "2000", "", standIn.Server.Address);
            Assert.Equal("acme", Text(callersServer, "database"));
            var deadServer = await mml.Execute(request, "Patient", "Get", "isp_webservice_echo", "2000", "", "127.0.0.1,1;Connect Timeout=1");
            Assert.Equal("2000", Text(deadServer, "code"));
        }

        [Fact]
        public async Task AppCommon_ReturnsLoggedErrors()
        {
            var invalid = await common.Execute(Xml("<patient_get><key>no-such-key</key></patient_get>"), "Patient", "Get", "isp_webservice_echo", "2000", "");
            Assert.Equal("1001", Text(invalid, "code"));
            Assert.Contains("unknown", Text(invalid, "description"));

            var request = Xml($"<patient_get><key>{await standIn.Login("alice", "alice-pw")}</key></patient_get>");
            var unknown = await common.Execute(request, "Patient", "Get", "isp_no_such_procedure", "2000", "");
            Assert.Equal("2000", Text(unknown, "code"));
            Assert.Contains("Could not find stored procedure 'isp_no_such_procedure'", Text(unknown, "description"));
            // log_id is a one-based position in the fixture's error log, so 1 is subtracted to
            // index it. Fields 2 and 3 hold the source label, built from the procedure name, and
            // the user id.
            var entry = standIn.Server.Procedures.ErrorLog[int.Parse(Text(unknown, "log_id")) - 1];
            Assert.Equal(("iCommon.Execute.isp_no_such_procedure", "101"), (entry[2], entry[3]));
        }

        [Fact]
        public async Task AppError_LogsOrAnswersWithoutLogId()
        {
            // The description contains '<' and '&'. The returned string must still parse as XML
            // and give back the same text, so LogError has to escape them.
            var logged = Xml(await new AppError(standIn.Config).LogError("3000", "disk full: free < 1 GB & falling", "Patient.Save", "101", "<r/>"));
            Assert.Equal(standIn.Server.Procedures.ErrorLog.Count.ToString(), Text(logged, "log_id"));
            Assert.Equal("disk full: free < 1 GB & falling", Text(logged, "description"));

            // When the global database cannot be reached, LogError still answers. It returns
            // log_id -1 and appends its own failure after the original description.
            var unreachable = new AppConfiguration { GlobalConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=cw_global;Connect Timeout=1" };
            var unlogged = Xml(await new AppError(unreachable).LogError("3000", "disk full: free < 1 GB & falling", "Patient.Save", "101", "<r/>"));
            Assert.Equal("-1", Text(unlogged, "log_id"));
            Assert.StartsWith("disk full: free < 1 GB & falling; LogError: ", Text(unlogged, "description"));
        }
    }
}
