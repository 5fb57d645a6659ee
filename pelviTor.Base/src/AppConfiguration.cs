/*
 * Holds settings bound from configuration and derives connection strings from them. The lookup
 * connection string and the server name are computed from GlobalConnectionString on every read,
 * and both are empty when it is blank. Company connection strings join a server, a company
 * database name and the OfficeUID/OfficePWD login, and two overloads take the server and company
 * from either validation result type.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace pelviTor.Base
{
    public class AppConfiguration
    {
        public string GlobalConnectionString { get; set; } = string.Empty;
        /// <summary>
        /// Keeps the global string's server and credentials and replaces only the catalog. For
        /// example, "Data Source=s1;Initial Catalog=g" becomes the same string with Initial
        /// Catalog=cw_lookup.
        /// </summary>
        public string CwLookupConnectionString =>
            !string.IsNullOrWhiteSpace(GlobalConnectionString)
                ? new SqlConnectionStringBuilder(GlobalConnectionString)
                    {
                        InitialCatalog = "cw_lookup"
                    }
                    .ToString()
                : string.Empty;

        public string ChartExchangeGlobalConnectionString { get; set; } = string.Empty;
        public string MyFaxConnectionString { get; set; } = string.Empty;

        /// <summary>
        /// The DataSource of the global string, for example "s1" from the example above.
        /// </summary>
        public string SqlServerName =>
            !string.IsNullOrWhiteSpace(GlobalConnectionString)
                ? new SqlConnectionStringBuilder(GlobalConnectionString).DataSource
                : string.Empty;

        public string OfficeUID { get; set; } = string.Empty;
        public string OfficePWD { get; set; } = string.Empty;
        public string OfficeEmrPath { get; set; } = string.Empty;
        public string SurescriptsPath { get; set; } = string.Empty;
        public string pelviTorAccountId { get; set; } = string.Empty;
        public int DrFirstRxToProcess { get; set; }
        
        public int DrFirstPendingHours { get; set; }
        
        public int DrFirstProcessLimit { get; set; }

        /// <summary>
        /// Values are inserted as given. For example, server "s1" and company "c01" give "Data
        /// Source=s1;User ID=…;Password=…;Initial Catalog=c01".
        /// </summary>
        public string GetCompanyConnectionString(string server, string company)
        {
            return
                $"Data Source={server};User ID={OfficeUID};Password={OfficePWD};Initial Catalog={company}";
        }

        /// <summary>
        /// RequestValidationResult names its server Server, while AppSecurityValidateResult below
        /// names it SqlServerName.
        /// </summary>
        public string GetCompanyConnectionString(RequestValidationResult validationResult)
        {
            return GetCompanyConnectionString(validationResult.Server, validationResult.Company);
        }

        public string GetCompanyConnectionString(AppSecurityValidateResult validationResult)
        {
            return GetCompanyConnectionString(validationResult.SqlServerName, validationResult.Company);
        }

        public IList<string> ValidServers { get; set; }

        public object SurescriptsCertificateSubjectName { get; set; }
        public string SurescriptsCertificateThumbprint { get; set; }
        public string SurescriptsCallbackApiUsernamePassword { get; set; }
        public string SurescriptsMiddleManPath { get; set; }
        public string SurescriptsConnectionTest { get; set; }
    }
}
