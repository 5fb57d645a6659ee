/*
 * Carries a guid check result along with the SQL server and database names returned with it.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GuidValidationResult {
        public string Guid_Check { get; set; }
        public string Sql_Server_Name { get; set; }
        public string Database_Name { get; set; }
    }
}
