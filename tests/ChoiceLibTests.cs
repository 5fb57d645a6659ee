/*
 * Tests the Choice.Lib managers against a database fixture that logs users in and supplies a
 * configuration and server address. Each test builds a container like the page host's and drives a
 * manager through Post, which gives every call its own scope and an HttpContext whose form holds
 * the given fields. The session guid and key come from a login. The tests cover CCD attach, fetch
 * and validation; decode template save, copy and delete, including read-only denial; adding
 * location resources; guid, key and server validation; privilege checks; and two model mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Choice.Lib.Exceptions;
using Choice.Lib.Managers;
using Choice.Lib.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Testing;
using Microsoft.Extensions.Primitives;
using pelviTor.Base;
using Xunit;

namespace BackEnd.Tests
{
    public class ChoiceLibTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture standIn;
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own provider
        /// while sharing the one fixture.
        /// </summary>
        private readonly ServiceProvider host;

        /// <summary>
        /// Registers the managers as the ASP pages' host does.
        /// </summary>
        public ChoiceLibTests(StandInFixture standIn)
        {
            this.standIn = standIn;
            // AddFakeLogging records log entries, so a test can read the latest one through
            // GetFakeLogCollector.
            host = new ServiceCollection()
                .AddFakeLogging()
                .AddHttpContextAccessor()
                .AddSingleton(standIn.Config)
                .AddSingleton<IDbConnectionFactory, DbConnectionFactory>()
                .AddScoped<IRequestValidationManager, RequestValidationManager>()
                .AddScoped<IUserPrivilegeManager, UserPrivilegeManager>()
                .AddScoped<ICOMCcdManager, COMCcdManager>()
                .AddScoped<IDecodeSetupManager, DecodeSetupManager>()
                .AddScoped<IDecodeSelectManager, DecodeSelectManager>()
                .AddScoped<ILocationManager, LocationManager>()
                .BuildServiceProvider();
        }

        /// <summary>
        /// Runs a call in a request scope whose HttpContext carries the form.
        /// </summary>
        private async Task<T> Post<TManager, T>(Func<TManager, Task<T>> call, params (string, string)[] form)
        {
            using var scope = host.CreateScope();
            var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            context.Request.ContentType = "application/x-www-form-urlencoded";
            // Nothing is appended to the form here, so each test passes guid and key itself and
            // can leave them out to test failures.
            context.Request.Form = new FormCollection(form.ToDictionary(f => f.Item1, f => new StringValues(f.Item2)));
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
            // The manager is resolved from the same scope whose accessor now carries the context.
            return await call(scope.ServiceProvider.GetRequiredService<TManager>());
        }

        [Fact]
        public async Task Ccd_AttachGetAndValidate()
        {
            var guid = ("guid", await standIn.Login("alice", "alice-pw"));
            // The document is 5061 characters (18+7+9+8+5000+19). Chunk(1200) splits it into five
            // fields, txtXML0 to txtXML4, with the last holding 261 characters, so txtFieldCount
            // is "5".
            var xml = "<ClinicalDocument><title>Visit \"A\"</title>" + new string('x', 5000) + "</ClinicalDocument>";
            var parts = xml.Chunk(1200).Select((part, i) => ($"txtXML{i}", new string(part))).ToArray();

            var ccdId = await Post<ICOMCcdManager, string>(m => m.PatientAttach(),
                parts.Concat(new[] { guid, ("txtFieldCount", parts.Length.ToString()), ("txtPatientID", "7"), ("txtAppointmentID", "TN") }).ToArray());
            Assert.Equal("1", ccdId);

            var script = await Post<ICOMCcdManager, string>(m => m.GetXml(), guid, ("ccd_id", ccdId));
            // The expected script is built the same way as the answer: each double quote in the
            // stored XML becomes {~1}, and the result is then JavaScript-encoded.
            Assert.Contains("parent.load_search_xml('" + JavaScriptEncoder.Default.Encode(xml.Replace("\"", "{~1}")) + "');", script);

            var wellFormed = await Post<ICOMCcdManager, string>(m => m.ValidateXml(), guid, ("txtFieldCount", "1"), ("txtXML0", "<a><b/></a>"));
            Assert.Contains("parent.load_validation_json({error_number:'0', error_message:''})", wellFormed);
            var broken = await Post<ICOMCcdManager, string>(m => m.ValidateXml(), guid, ("txtFieldCount", "1"), ("txtXML0", "<a><b></a>"));
            // For broken XML only the prefix up to the message is checked, because the parser's
            // error text itself isn't fixed here.
            Assert.Contains("parent.load_validation_json({error_number:'1', error_message:'", broken);

            // A bad guid gives a com_error script instead of an exception, with "Unknown" in the
            // user position, and logs the failure with location ccd.asp.
            var noGuid = await Post<ICOMCcdManager, string>(m => m.PatientAttach(), ("guid", "not-a-session"));
            Assert.Contains("parent.com_error(-1, 'GUID Validation Failed', '', '', 'Unknown'", noGuid);
            Assert.Contains("message GUID Validation Failed, location ccd.asp", host.GetFakeLogCollector().LatestRecord.Message);

            // hq's company is the global database, which holds no company procedures.
            var hq = ("guid", await standIn.Login("hq", "hq-pw"));
            const string notFound = @"Could not find stored procedure \u0027isp_check_user_privilege\u0027.";
            // hq's guid passes, so the failure comes from the privilege procedure. cw_global
            // appears as the company in the error script.
            Assert.Contains($"parent.com_error(-1, '{notFound}', '', 'cw_global', 'Unknown'", await Post<ICOMCcdManager, string>(m => m.GetXml(), hq));
            Assert.Contains($"error_message:'{notFound}'", await Post<ICOMCcdManager, string>(m => m.ValidateXml(), hq));
        }

        [Fact]
        public async Task DecodeTemplates_SaveCopyDelete()
        {
            var key = await standIn.Login("alice", "alice-pw");
            (string, string)[] session = { ("guid", key), ("key", key) };

            // An empty template ID creates a template, and the first one gets 1. Saving again with
            // ID 1 updates it and answers with the same ID.
            var created = await Post<IDecodeSetupManager, string>(m => m.SaveData(),
                session.Concat(new[] { ("txtDecodeTemplateID", ""), ("txtDecodeTemplateName", "Knee"), ("txtDecodeData", "k=1") }).ToArray());
            Assert.Contains("parent.template_saved(1, '1');", created);
            var saved = await Post<IDecodeSetupManager, string>(m => m.SaveData(),
                session.Concat(new[] { ("txtDecodeTemplateID", "1"), ("txtDecodeTemplateName", "Knee"), ("txtDecodeData", "k=2") }).ToArray());
            Assert.Contains("parent.template_saved(1, '1');", saved);

            // Copying 1 creates 2. Deleting 2 answers with 2, and a second delete of the
            // now-missing 2 fails with the Delete Failed text.
            var copied = await Post<IDecodeSelectManager, string>(m => m.Copy(), session.Append(("txtDecodeTemplateId", "1")).ToArray());
            Assert.Contains("parent.template_saved(1, '2');", copied);
            var deleted = await Post<IDecodeSelectManager, string>(m => m.Delete(), session.Append(("txtDecodeTemplateId", "2")).ToArray());
            Assert.Contains("parent.template_saved(1, '2');", deleted);
            var gone = await Post<IDecodeSelectManager, string>(m => m.Delete(), session.Append(("txtDecodeTemplateId", "2")).ToArray());
            Assert.Contains("parent.template_saved(0, 'CWADecodeSelect.clsDecodeSelect.Delete Failed');", gone);

            // bob may read but not write. Save, copy and delete all answer with flag 0 and the
            // operation's failure text rather than throwing.
            var bobKey = await standIn.Login("bob", "bob-pw");
            (string, string)[] readOnly = { ("guid", bobKey), ("key", bobKey) };
            var denied = await Post<IDecodeSetupManager, string>(m => m.SaveData(),
                readOnly.Concat(new[] { ("txtDecodeTemplateID", ""), ("txtDecodeTemplateName", "Hip") }).ToArray());
            Assert.Contains("parent.template_saved(0, 'CWADecodeSetup.clsDecodeSetup.SaveData Failed');", denied);
            var notCopied = await Post<IDecodeSelectManager, string>(m => m.Copy(), readOnly.Append(("txtDecodeTemplateId", "1")).ToArray());
            Assert.Contains("parent.template_saved(0, 'CWADecodeSelect.clsDecodeSelect.Copy Failed');", notCopied);
            var notDeleted = await Post<IDecodeSelectManager, string>(m => m.Delete(), readOnly.Append(("txtDecodeTemplateId", "1")).ToArray());
            Assert.Contains("parent.template_saved(0, 'CWADecodeSelect.clsDecodeSelect.Delete Failed');", notDeleted);
        }

        [Fact]
        public async Task Location_AddResource()
        {
            var request = new AddResourceRequest
            {
                LocationEid = 5,
                ScheduleDate = new DateTime(2026, 12, 14),
                ResourceList = new[] { 3, 7, 12 },
                StartTime = new TimeSpan(9, 0, 0),
                EndTime = new TimeSpan(17, 30, 0),
            };
            var location = host.CreateScope().ServiceProvider.GetRequiredService<ILocationManager>();

            // The request lists three resources and the success Message is "3". Status is Ok and
            // no exception is reported.
            var added = await location.AddResource(request, standIn.Server.Address, "acme");
            Assert.Equal((true, "3", ResponseStatus.Ok, false), (added.IsSuccess, added.Message, added.Status, added.HasException));

            // cw_global holds no company procedures, so the manager returns a failed Response
            // whose Message names the procedure, without throwing.
            var failed = await location.AddResource(request, standIn.Server.Address, "cw_global");
            Assert.Equal((false, ResponseStatus.Exception, true), (failed.IsSuccess, failed.Status, failed.HasException));
            Assert.Contains("isp_location_add_resource", failed.Message);
        }

        [Fact]
        public async Task RequestValidation_GuidKeyAndServerChecks()
        {
            var key = await standIn.Login("alice", "alice-pw");

            // With a good guid and key, UserId comes from the key (alice is 101), and server and
            // company come from the guid.
            var full = await Post<IRequestValidationManager, RequestValidationResult>(m => m.ValidateGuid(true, true), ("guid", key), ("key", key));
            Assert.Equal((true, "101", standIn.Server.Address, "acme"), (full.Success, full.UserId, full.Server, full.Company));

            var badKey = await Post<IRequestValidationManager, RequestValidationResult>(m => m.ValidateGuid(true, true, "Unknown"), ("guid", key), ("key", "nope"));
            Assert.Equal((false, "Unknown"), (badKey.Success, badKey.UserId));

            // This configuration's only valid server is sql01, so the fixture's server fails the
            // server check. The guid is read from the query string here, not the form, and no key
            // is sent because validateKey is false.
            var otherServers = new AppConfiguration { GlobalConnectionString = standIn.Config.GlobalConnectionString, ValidServers = new List<string> { "sql01" } };
            var validation = new RequestValidationManager(host.GetRequiredService<Microsoft.Extensions.Logging.ILogger<RequestValidationManager>>(), otherServers,
                new HttpContextAccessor { HttpContext = new DefaultHttpContext { Request = { QueryString = new QueryString("?guid=" + key) } } });
            Assert.False((await validation.ValidateGuid(false, true)).Success);
            Assert.True((await validation.ValidateGuid(false, false)).Success);
        }

        [Fact]
        public async Task UserPrivileges_ReadAndWrite()
        {
            // The manager needs only the configuration. bob (102) may read EMRDecodeSelect.asp but
            // not write it, and may not read ccd.asp.
            var privileges = new UserPrivilegeManager(standIn.Config);
            var bob = new RequestValidationResult { UserId = "102", Server = standIn.Server.Address, Company = "acme" };

            await privileges.ValidateReadAccess("EMRDecodeSelect.asp", bob);
            await Assert.ThrowsAsync<PrivilegeDeniedException>(() => privileges.ValidateWriteAccess("EMRDecodeSelect.asp", bob));
            await Assert.ThrowsAsync<PrivilegeDeniedException>(() => privileges.ValidateReadAccess("ccd.asp", bob));
        }

        [Fact]
        public void Models_ImageServerAndMaintenanceRules()
        {
            var request = new RequestValidationResult { Server = "sql01", Company = "C1" };
            // A named image server replaces the request's server, and the extension is appended to
            // the company: C1 + _img gives C1_img.
            var image = new ImageServer(new GetImageServerResult { Img_Server_Name = "img01", Img_Database_Extension = "_img" }, request);
            Assert.Equal(("img01", "C1_img", true), (image.Server, image.Database, image.ImageServerUsed));
            // An empty image server name falls back to the request's own server and company, with
            // ImageServerUsed false.
            var own = new ImageServer(new GetImageServerResult { Img_Server_Name = "" }, request);
            Assert.Equal(("sql01", "C1", false), (own.Server, own.Database, own.ImageServerUsed));

            // Only active "Y" with both indicators "N" counts as up. A null maintenance indicator
            // reads as true and makes IsDown true, and inactive "N" is down as well.
            var up = new IsCustomerDbDownForMaintenanceSqlResponse { active = "Y", maintenance_indr = "N", shutdown_indr = "N" }.ToIsCustomerDbDownForMaintenanceResponse();
            Assert.Equal((true, false, false, false), (up.Active, up.MaintenanceIndicator, up.ShutdownIndicator, up.IsDown));
            var unset = new IsCustomerDbDownForMaintenanceSqlResponse { active = "Y", maintenance_indr = null, shutdown_indr = "N" }.ToIsCustomerDbDownForMaintenanceResponse();
            Assert.Equal((true, true), (unset.MaintenanceIndicator, unset.IsDown));
            var inactive = new IsCustomerDbDownForMaintenanceSqlResponse { active = "N", maintenance_indr = "N", shutdown_indr = "N" }.ToIsCustomerDbDownForMaintenanceResponse();
            Assert.Equal((false, true), (inactive.Active, inactive.IsDown));
        }
    }
}
