/*
 * Carries one database name per row; it defaults to an empty string rather than null.
 */
namespace Choice.Lib.Models {
    public class GetCustomerDbsDownForMaintenanceResult {
        public string database_name { get; set; } = string.Empty;
    }
}
