/*
 * Hands out a new, unopened SqlConnection for each connection string, so the caller owns and
 * disposes every connection it gets.
 */
using System.Data;
using System.Data.SqlClient;

namespace Choice.Lib.Managers {
    public interface IDbConnectionFactory {
        IDbConnection GetDbConnection(string connectionString);
    }

    public class DbConnectionFactory : IDbConnectionFactory {
        public IDbConnection GetDbConnection(string connectionString) {
            return new SqlConnection(connectionString);
        }
    }
}
