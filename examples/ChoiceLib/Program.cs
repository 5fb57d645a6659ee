// The ASP pages' host's part of Choice.Lib against the SQL Server stand-in (stubs/SqlServer) running
// on 127.0.0.1 at the port that the first argument gives (14330 when none): it registers the
// managers, gives each call a request whose form carries the session's guid and key, and prints
// what comes back.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Choice.Lib.Managers;
using Choice.Lib.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using pelviTor.Base;

// The "host,port" form is SQL Server's address syntax. ValidServers below holds this same string,
// so the guid check's server name must match it for validateServer to pass.
var server = "127.0.0.1," + (args.Length > 0 ? args[0] : "14330");
var config = new AppConfiguration
{
    GlobalConnectionString = $"Data Source={server};Initial Catalog=cw_global;User ID=office;Password=office-pw",
    OfficeUID = "office",
    OfficePWD = "office-pw",
    ValidServers = new[] { server },
};
// The managers are scoped, so each Post gets fresh instances tied to that call's HttpContext. The
// configuration, login info and connection factory are shared singletons.
var host = new ServiceCollection()
    .AddLogging()
    .AddHttpContextAccessor()
    .AddSingleton(config)
    .AddSingleton<ILoginInfoService>(new LoginInfoService("alice", "acme", "cw_global"))
    .AddSingleton<IDbConnectionFactory, DbConnectionFactory>()
    .AddScoped<IRequestValidationManager, RequestValidationManager>()
    .AddScoped<IUserPrivilegeManager, UserPrivilegeManager>()
    .AddScoped<ICOMCcdManager, COMCcdManager>()
    .AddScoped<IDecodeSetupManager, DecodeSetupManager>()
    .AddScoped<IDecodeSelectManager, DecodeSelectManager>()
    .AddScoped<ILocationManager, LocationManager>()
    .BuildServiceProvider();

var login = host.GetRequiredService<ILoginInfoService>();
var loginRequest = new XmlDocument();
loginRequest.LoadXml("<request><user_name>alice</user_name><password>alice-pw</password></request>");
// Logs in once. The returned key is then sent as both guid and key in every form below.
var key = (await new AppSecurity(config).GetKey(loginRequest)).Key;
Console.WriteLine($"Logged in as {login.Username} of {login.Account}: key {key}");

// One request of an ASP page: a scope whose HttpContext carries the form.
async Task<string> Post<TManager>(Func<TManager, Task<string>> call, params (string, string)[] form)
{
    // The scope is disposed when Post returns, so the manager's work has to finish inside the
    // awaited call.
    using var scope = host.CreateScope();
    var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
    context.Request.ContentType = "application/x-www-form-urlencoded";
    // guid and key are appended after the caller's fields. A caller that also passed either name
    // would make ToDictionary throw an ArgumentException for the duplicate key.
    context.Request.Form = new FormCollection(form.Append(("guid", key)).Append(("key", key))
        .ToDictionary(f => f.Item1, f => new StringValues(f.Item2)));
    // Managers read form values through the accessor, so this assignment is what lets them see the
    // fields.
    scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
    // Trim removes surrounding whitespace so the attach result can be passed on directly as
    // ccd_id.
    return (await call(scope.ServiceProvider.GetRequiredService<TManager>())).Trim();
}

// The XML is split over txtXML0 and txtXML1, and txtFieldCount gives how many such fields there
// are.
var ccdId = await Post<ICOMCcdManager>(m => m.PatientAttach(),
    ("txtFieldCount", "2"), ("txtXML0", "<ClinicalDocument><title>Visit"), ("txtXML1", "</title></ClinicalDocument>"), ("txtPatientID", "7"));
Console.WriteLine($"COMCcdManager.PatientAttach: {ccdId}");
Console.WriteLine($"COMCcdManager.GetXml: {await Post<ICOMCcdManager>(m => m.GetXml(), ("ccd_id", ccdId))}");
// Here b is never closed, so this XML is not well formed.
Console.WriteLine($"COMCcdManager.ValidateXml: {await Post<ICOMCcdManager>(m => m.ValidateXml(), ("txtFieldCount", "1"), ("txtXML0", "<a><b></a>"))}");

Console.WriteLine($"DecodeSetupManager.SaveData: {await Post<IDecodeSetupManager>(m => m.SaveData(), ("txtDecodeTemplateID", ""), ("txtDecodeTemplateName", "Knee"), ("txtDecodeData", "k=1"))}");
Console.WriteLine($"DecodeSelectManager.Copy: {await Post<IDecodeSelectManager>(m => m.Copy(), ("txtDecodeTemplateId", "1"))}");
Console.WriteLine($"DecodeSelectManager.Delete: {await Post<IDecodeSelectManager>(m => m.Delete(), ("txtDecodeTemplateId", "1"))}");

// AddResource takes everything as arguments and reads no form, so it is called straight from a
// scope without Post.
var added = await host.CreateScope().ServiceProvider.GetRequiredService<ILocationManager>().AddResource(new AddResourceRequest
{
    LocationEid = 5,
    ScheduleDate = DateTime.Today,
    ResourceList = new[] { 3, 7, 12 },
    StartTime = new TimeSpan(9, 0, 0),
    EndTime = new TimeSpan(17, 30, 0),
}, server, "acme");
Console.WriteLine($"LocationManager.AddResource: {added}");
