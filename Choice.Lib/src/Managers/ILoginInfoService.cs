/*
 * Exposes the logged-in user's name, account and database key as read-only values.
 */
namespace Choice.Lib.Managers {
    public interface ILoginInfoService {
        string Username { get; }
        string Account { get; }
        string DbKey { get; }
    }
}
