// The caller's part of pelviTor.Base against the SQL Server stand-in (stubs/SqlServer) running on
// 127.0.0.1 at the port that the first argument gives (14330 when none): log in, validate the key,
// run a stored procedure in the key's company database through AppCommon.Execute.
using System;
using System.Xml;
using pelviTor.Base;

var port = args.Length > 0 ? args[0] : "14330";
var config = new AppConfiguration
{
    GlobalConnectionString = $"Data Source=127.0.0.1,{port};Initial Catalog=cw_global;User ID=office;Password=office-pw",
    OfficeUID = "office",
    OfficePWD = "office-pw",
};
var security = new AppSecurity(config);
var common = new AppCommon(config, new AppError(config), security);

XmlDocument Request(string xml)
{
    var doc = new XmlDocument();
    doc.LoadXml(xml);
    return doc;
}

var login = await security.GetKey(Request("<request><user_name>alice</user_name><password>alice-pw</password></request>"));
Console.WriteLine($"GetKey: Key={login.Key} ErrorCode={login.ErrorCode} ErrorMessage={login.ErrorMessage}");

var request = Request($"<patient_get><key>{login.Key}</key></patient_get>");
var validation = await security.Validate(request, "Patient", "Get", "");
Console.WriteLine($"Validate: Success={validation.Success} UserId={validation.UserId} Company={validation.Company} SqlServerName={validation.SqlServerName} Version={validation.Version}");

var response = await common.Execute(request, "Patient", "Get", "isp_webservice_echo", "2000", "", true);
Console.WriteLine($"AppCommon.Execute: {response.OuterXml}");
