/*
 * Declares one asynchronous save operation whose answer comes back as a string.
 */
using System.Threading.Tasks;

namespace Choice.Lib.Managers {
    public interface IDecodeSetupManager {
        Task<string> SaveData();
    }
}
