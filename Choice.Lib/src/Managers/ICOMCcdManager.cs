/*
 * Declares the three asynchronous CCD operations, each answering with a string.
 */
using System.Threading.Tasks;

namespace Choice.Lib.Managers
{
    public interface ICOMCcdManager
    {
        Task<string> PatientAttach();
        Task<string> GetXml();
        Task<string> ValidateXml();
    }
}
