/*
 * Immutable record of server name, company and user ID; its properties keep the lowercase
 * parameter names.
 */
namespace Choice.Surescripts;

public record DirectoryLoginInfo(
    string serverName,
    string company,
    string usersId
    );
