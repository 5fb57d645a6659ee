/*
 * Holds a user name, account and database key that are set once at construction and exposed as
 * read-only properties.
 */
namespace Choice.Lib.Managers { 
    public class LoginInfoService : ILoginInfoService {
        public string Username { get; }

        public string Account { get; }

        public string DbKey { get; }

        public LoginInfoService(string username, string account, string dbKey) {
            Username = username;
            Account = account;
            DbKey = dbKey;
        }
    }
}
