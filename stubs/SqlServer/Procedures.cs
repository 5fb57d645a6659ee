// Stand-in for Microsoft SQL Server (see TdsServer.cs): the stored procedures that the back end
// calls, doing their work on data kept in memory, with the users of the seed file.
using System.Text.Json;
using System.Xml.Linq;

namespace SqlServerStandIn;

public sealed class User
{
    public string Name { get; set; }
    public string Password { get; set; }
    public string UserId { get; set; }
    public string Company { get; set; }

    /// <summary>
    /// The privileges (READ, WRITE) that the user holds, per screen.
    /// </summary>
    public Dictionary<string, string[]> Privileges { get; set; } = new();
}

public sealed class Seed
{
    public string GlobalDatabase { get; set; }
    public string Version { get; set; }
    public List<User> Users { get; set; }

    public static Seed Load(string path) =>
        JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
}

/// <summary>
/// The procedures of the global database (the seed's GlobalDatabase) and of every other database,
/// which stands for a company database. The xml_request of the isp_webservice_ procedures is read
/// by element name, wherever it stands: user_name, password, new_password and key. The guid and
/// key that Choice.Lib checks are keys of the sessions that isp_webservice_login opened.
/// </summary>
public sealed class Procedures
{
    static readonly XNamespace Service = "http://www.isalushealthcare.webservices/";
    readonly Seed seed;
    readonly string serverName;
    readonly Dictionary<string, Action<Call>> global, company;
    readonly Dictionary<string, User> sessions = new();
    readonly Dictionary<int, string[]> decodeTemplates = new();
    readonly Dictionary<string, List<string>> ccdDocuments = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, List<object[]>> locationResources = new(StringComparer.OrdinalIgnoreCase);
    int lastTemplateId;
    public string GlobalDatabase => seed.GlobalDatabase;

    /// <summary>
    /// The entries of isp_webservice_log_error: code, message, location, user id and inputs.
    /// </summary>
    public List<string[]> ErrorLog { get; } = new();

    /// <summary>
    /// serverName is what validation gives as a company's server: the address of this stand-in.
    /// </summary>
    public Procedures(Seed seed, string serverName)
    {
        this.seed = seed;
        this.serverName = serverName;
        global = new(StringComparer.OrdinalIgnoreCase)
        {
            ["isp_webservice_login"] = Login,
            ["isp_webservice_validate"] = Validate,
            ["isp_webservice_logout"] = Logout,
            ["isp_webservice_version"] = c => c.Select(["Version"], [seed.Version]),
            ["isp_webservice_login_reset_password"] = ResetPassword,
            ["isp_webservice_demo"] = Answer,
            ["isp_webservice_login_setup"] = Answer,
            ["isp_webservice_log_error"] = LogError,
            ["isp_check_guid"] = c => CheckSession(c, "guid", "Guid_Check"),
            ["isp_check_key"] = c => CheckSession(c, "key", "Key_Check"),
            ["sp_savedata_emr_decode"] = SaveDecode,
            ["sp_savedata_emr_decode_copy"] = CopyDecode,
            ["sp_savedata_emr_decode_delete"] = DeleteDecode,
        };
        company = new(StringComparer.OrdinalIgnoreCase)
        {
            ["isp_webservice_echo"] = Echo,
            ["isp_check_user_privilege"] = CheckPrivilege,
            ["isp_savedata_ccd_patient_attach"] = AttachCcd,
            ["isp_get_ccd_xml"] = GetCcdXml,
            ["isp_ccd_validate"] = ValidateCcd,
            ["isp_location_add_resource"] = AddLocationResource,
        };
    }

    /// <summary>
    /// Runs a procedure of the connection's database, one call at a time; a name that the database
    /// doesn't hold fails as SQL Server fails it, with error 2812.
    /// </summary>
    public void Run(string database, string procedure, Dictionary<string, object> parameters, Tokens answer)
    {
        var name = procedure.Replace("[", "").Replace("]", "");
        if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name[4..];
        var procedures = database.Equals(seed.GlobalDatabase, StringComparison.OrdinalIgnoreCase) ? global : company;
        if (!procedures.TryGetValue(name, out var run))
            throw new SqlError(2812, $"Could not find stored procedure '{procedure}'.", 62);
        lock (this) run(new Call(database, parameters, answer));
    }

    static SqlError Raise(string message) => new(50000, message);

    User Session(Call c) => sessions.GetValueOrDefault(c.Request("key") ?? "");

    User Named(Call c) => seed.Users.FirstOrDefault(u => u.Name == c.Request("user_name"));

    /// <summary>
    /// Opens a session for the user whose name and password the request carries: its Key.
    /// </summary>
    void Login(Call c)
    {
        var user = Named(c);
        if (user == null || user.Password != c.Request("password")) throw Raise("Login failed: wrong user name or password.");
        var key = Guid.NewGuid().ToString();
        sessions[key] = user;
        c.Select(["Key"], [key]);
    }

    void Validate(Call c)
    {
        string[] columns = ["Success", "UserId", "SqlServerName", "Company", "Version", "ErrorCode", "ErrorMessage"];
        var user = Session(c);
        if (user == null) c.Select(columns, [false, null, null, null, null, "1001", "The key is unknown or its session is closed."]);
        else c.Select(columns, [true, user.UserId, serverName, user.Company, seed.Version, null, null]);
    }

    void Logout(Call c)
    {
        if (!sessions.Remove(c.Request("key") ?? "")) throw Raise("Logout failed: unknown key.");
        Ok(c);
    }

    void ResetPassword(Call c)
    {
        var user = Named(c) ?? throw Raise("Password reset failed: unknown user.");
        user.Password = c.Request("new_password");
        Ok(c);
    }

    /// <summary>
    /// Answers for the user or the key that the request names.
    /// </summary>
    void Answer(Call c)
    {
        if ((c.Request("key") != null ? Session(c) : Named(c)) == null) throw Raise("Unknown user or key.");
        Ok(c);
    }

    static void Ok(Call c) => c.Select(["ErrorCode", "ErrorMessage"], ["0", ""]);

    void LogError(Call c)
    {
        ErrorLog.Add([c.Text("error_code"), c.Text("error_message"), c.Text("location"), c.Text("user_id"), c.Text("inputs")]);
        c.Select(["LogId", "Description"], [ErrorLog.Count, c.Text("error_message")]);
    }

    /// <summary>
    /// For AppCommon's callers: a response built from what it was sent.
    /// </summary>
    void Echo(Call c)
    {
        var response = new XElement(Service + "response",
            new XElement(Service + "database", c.Database),
            new XElement(Service + "user_id", c.Text("user_id")),
            new XElement(Service + "version", c.Text("version")),
            new XElement(Service + "request", XDocument.Parse(c.Text("xml_request")).Root.Name.LocalName),
            c.Has("company") ? new XElement(Service + "company", c.Text("company")) : null,
            c.Has("service_method") ? new XElement(Service + "service_method", c.Text("service_method")) : null);
        c.Select(["response"], [response.ToString(SaveOptions.DisableFormatting)]);
    }

    /// <summary>
    /// Whether the guid or key names an open session: the check ("Y" or "N"), the session's server
    /// and company database, and its user.
    /// </summary>
    void CheckSession(Call c, string parameter, string check)
    {
        var user = sessions.GetValueOrDefault(c.Text(parameter) ?? "");
        c.Select([check, "Sql_Server_Name", "Database_Name", "Users_Id"],
            user == null ? ["N", null, null, null] : ["Y", serverName, user.Company, user.UserId]);
    }

    /// <summary>
    /// "Y" when the user of this company database holds the privilege on the screen, else "N".
    /// </summary>
    void CheckPrivilege(Call c)
    {
        var user = seed.Users.FirstOrDefault(u => u.UserId == c.Text("user_id") && c.Database.Equals(u.Company, StringComparison.OrdinalIgnoreCase));
        var held = user?.Privileges.GetValueOrDefault(c.Text("screen_name") ?? "")?.Contains(c.Text("privilege")) ?? false;
        c.Select(["Privilege_Check"], [held ? "Y" : "N"]);
    }

    /// <summary>
    /// A new template when the id is empty, else over the template that it names.
    /// </summary>
    void SaveDecode(Call c)
    {
        var id = string.IsNullOrEmpty(c.Text("decode_template_id")) ? ++lastTemplateId : Template(c, "decode_template_id");
        decodeTemplates[id] = [c.Text("decode_template_name"), c.Text("decode_data"), c.Text("patserved"), c.Text("patcomp"), c.Text("user_id")];
        c.Select(["DecodeTemplateId"], [id]);
    }

    void CopyDecode(Call c)
    {
        var copy = ++lastTemplateId;
        decodeTemplates[copy] = decodeTemplates[Template(c, "TemplateId")][..3].Concat([c.Text("Company"), c.Text("UserId")]).ToArray();
        c.Select(["DecodeTemplateId"], [copy]);
    }

    void DeleteDecode(Call c)
    {
        var id = Template(c, "TemplateId");
        decodeTemplates.Remove(id);
        c.Select(["DecodeTemplateId"], [id]);
    }

    int Template(Call c, string parameter) =>
        int.TryParse(c.Text(parameter), out var id) && decodeTemplates.ContainsKey(id) ? id : throw Raise($"Decode template {c.Text(parameter)} does not exist.");

    static List<T> Of<T>(Dictionary<string, List<T>> table, Call c) =>
        table.TryGetValue(c.Database, out var rows) ? rows : table[c.Database] = new();

    /// <summary>
    /// Keeps the patient's document; its id is the new document's.
    /// </summary>
    void AttachCcd(Call c)
    {
        var documents = Of(ccdDocuments, c);
        documents.Add(c.Text("xml_text"));
        c.Select(["ccd_id"], [documents.Count.ToString()]);
    }

    /// <summary>
    /// The document in rows of 2033 characters, as FOR XML gives it.
    /// </summary>
    void GetCcdXml(Call c)
    {
        var documents = Of(ccdDocuments, c);
        var xml = int.TryParse(c.Text("ccd_id"), out var id) && id > 0 && id <= documents.Count ? documents[id - 1] : "";
        c.Select(["XML_F52E2B61-18A1-11d1-B105-00805F49916B"], xml.Chunk(2033).Select(chunk => new object[] { new string(chunk) }).ToArray());
    }

    /// <summary>
    /// Whether the XML is well formed, as {error_number, error_message}.
    /// </summary>
    void ValidateCcd(Call c)
    {
        var (number, message) = (0, "");
        try { XDocument.Parse(c.Text("xml_text") ?? ""); }
        catch (System.Xml.XmlException e) { (number, message) = (1, e.Message.Replace("\\", "\\\\").Replace("'", "\\'")); }
        c.Select(["result"], [$"{{error_number:'{number}', error_message:'{message}'}}"]);
    }

    /// <summary>
    /// A row per resource of the comma list, for the location, date and times.
    /// </summary>
    void AddLocationResource(Call c)
    {
        var resources = (c.Text("resource_csv_list") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        Of(locationResources, c).AddRange(resources.Select(r => new object[]
            { (int)c["location_eid"], r, (DateTime)c["schedule_date"], (TimeSpan)c["start_time"], (TimeSpan)c["end_time"] }));
        c.Count(resources.Count);
    }
}

/// <summary>
/// One procedure call: its database, its parameters by name, and its answer.
/// </summary>
public sealed class Call(string database, Dictionary<string, object> parameters, Tokens answer)
{
    public string Database => database;

    public object this[string name] => parameters.GetValueOrDefault(name);

    public bool Has(string name) => parameters.ContainsKey(name);

    public string Text(string name) => this[name]?.ToString();

    /// <summary>
    /// The text of the first element of xml_request with that local name, or null.
    /// </summary>
    public string Request(string element) =>
        XDocument.Parse(Text("xml_request")).Descendants().FirstOrDefault(e => e.Name.LocalName == element)?.Value;

    public void Select(string[] columns, params object[][] rows) => answer.Select(columns, rows);

    public void Count(int rows) => answer.Count(rows);
}
