/*
 * Declares asynchronous copy and delete operations that each answer with a string.
 */
using System.Threading.Tasks;

namespace Choice.Lib.Managers
{
    public interface IDecodeSelectManager
    {
        Task<string> Copy();
        Task<string> Delete();
    }
}
