/*
 * Declares adding resources to a location on a named server and company, answering with a
 * Response.
 */
using System.Threading.Tasks;
using Choice.Lib.Models;

namespace Choice.Lib.Managers {
    public interface ILocationManager {
        Task<Response> AddResource(AddResourceRequest request, string server, string company);
    }
}
