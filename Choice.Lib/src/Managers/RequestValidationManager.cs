/*
 * Validates a request's session against the global database in up to three stages: guid, allowed
 * server, then key. The result carries Success true only when every requested stage passes. Server
 * and Company are filled as soon as the guid passes, so a result that fails later still names
 * them.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Choice.Lib.Models;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using pelviTor.Base;

namespace Choice.Lib.Managers
{
    public interface IRequestValidationManager
    {
        Task<RequestValidationResult> ValidateGuid(bool validateKey, bool validateServer, string defaultUserId = "");
    }

    /// <summary>
    /// Checks the request's guid, and with validateKey its key, in the global database. The guid
    /// gives the server and company; the key gives the user, who is otherwise defaultUserId.
    /// </summary>
    public class RequestValidationManager : COMBase<RequestValidationManager>, IRequestValidationManager
    {
        private readonly AppConfiguration choiceConfiguration;
        private readonly IHttpContextAccessor httpContextAccessor;

        public RequestValidationManager(ILogger<RequestValidationManager> logger, AppConfiguration choiceConfiguration, IHttpContextAccessor httpContextAccessor) : base(logger)
        {
            this.choiceConfiguration = choiceConfiguration;
            this.httpContextAccessor = httpContextAccessor;
        }

        public async Task<RequestValidationResult> ValidateGuid(bool validateKey, bool validateServer, string defaultUserId = "")
        {
            // Every early return below hands back this same object with Success false, so callers
            // must test Success, not null.
            RequestValidationResult validationResult = new() { UserId = defaultUserId };

            using SqlConnection cn = new(this.choiceConfiguration.GlobalConnectionString);
            // A guid with no matching row gives null, which the null-conditional check below
            // treats as a failure, just like any flag other than an exact "Y".
            GuidValidationResult guidResult = await cn.QuerySingleOrDefaultAsync<GuidValidationResult>("isp_check_guid",
                new { guid = this.GetRequestValue(this.httpContextAccessor, "guid", returnEmptyString: true) },
                commandType: CommandType.StoredProcedure);
            if (guidResult?.Guid_Check != "Y")
            {
                return validationResult;
            }

            validationResult.Server = guidResult.Sql_Server_Name;
            validationResult.Company = guidResult.Database_Name;
            // If ValidServers is null, the ?? false makes this condition true, so with
            // validateServer set and no list configured every request fails. The test with
            // ValidServers holding only sql01 fails here and passes once validateServer is false.
            if (validateServer && !(this.choiceConfiguration.ValidServers?.Contains(validationResult.Server) ?? false))
            {
                return validationResult;
            }

            if (validateKey)
            {
                KeyValidationResult keyResult = await cn.QuerySingleOrDefaultAsync<KeyValidationResult>("isp_check_key",
                    new { key = this.GetRequestValue(this.httpContextAccessor, "key", returnEmptyString: true) },
                    commandType: CommandType.StoredProcedure);
                // On failure UserId keeps defaultUserId: the test passes "Unknown" with a bad key
                // and gets Success false with UserId "Unknown".
                if (keyResult?.Key_Check != "Y")
                {
                    return validationResult;
                }

                validationResult.UserId = keyResult.Users_Id;
            }

            // Reached only when the guid passed, the server passed or wasn't checked, and the key
            // passed or wasn't checked.
            validationResult.Success = true;
            return validationResult;
        }
    }
}
