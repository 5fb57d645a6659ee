/*
 * Carries a key check result with the SQL server, database and user id returned with it, all
 * defaulting to empty strings.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public class KeyValidationResult {
        public string Key_Check { get; set; } = string.Empty;
        public string Sql_Server_Name { get; set; } = string.Empty;
        public string Database_Name { get; set; } = string.Empty;
        public string Users_Id { get; set; } = string.Empty;
    }
}
