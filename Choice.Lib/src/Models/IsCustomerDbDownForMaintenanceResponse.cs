/*
 * Converts a raw SQL row about a customer database's maintenance state into a typed response,
 * turning text flags into booleans and working out whether the database is down.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public record IsCustomerDbDownForMaintenanceResponse(
        string DatabaseAlias,
        string DatabaseName,
        string SqlServerName,
        int VarId,
        bool Active,
        bool MaintenanceIndicator,
        bool ShutdownIndicator,
        bool IsDown
        ) { }

    public class IsCustomerDbDownForMaintenanceSqlResponse {
        public string database_alias { get; set; }
        public string database_name { get; set; }
        public string sql_server_name { get; set; }
        public int var_id { get; set; }
        public string active { get; set; }
        public string maintenance_indr { get; set; }
        public string shutdown_indr { get; set; }

        /// <summary>
        /// Active is true only for exactly "Y". Maintenance and shutdown count as set for any value
        /// other than exactly "N", including null and "n".
        /// </summary>
        public IsCustomerDbDownForMaintenanceResponse ToIsCustomerDbDownForMaintenanceResponse() {
            // IsDown is true when the database is inactive, in maintenance or shut down; for
            // example, active "Y", maintenance "N" and shutdown "X" give true.
            return new IsCustomerDbDownForMaintenanceResponse(
                database_alias, 
                database_name,
                sql_server_name,
                var_id,
                active == "Y",
                maintenance_indr != "N",
                shutdown_indr != "N",
                active != "Y" || maintenance_indr != "N" || shutdown_indr != "N"
            );
        }
    }
}
