/*
 * Checks screen privileges for a user in the company database named by a validated request.
 * ValidateReadAccess and ValidateWriteAccess pass READ or WRITE, plus the user, server and company
 * from a RequestValidationResult, to Validate. Validate calls one stored procedure and throws
 * unless it answers "Y", so success is silent and denial is an exception.
 */
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Choice.Lib.Exceptions;
using Dapper;
using pelviTor.Base;

namespace Choice.Lib.Managers
{
    public interface IUserPrivilegeManager
    {
        Task Validate(string screenName, string privilege, string userId, string server, string company);
        Task ValidateReadAccess(string screenName, RequestValidationResult validationResult);
        Task ValidateWriteAccess(string screenName, RequestValidationResult validationResult);
    }

    /// <summary>
    /// Asks the company database whether a user holds a privilege on a screen, and throws a
    /// PrivilegeDeniedException when not.
    /// </summary>
    public class UserPrivilegeManager : IUserPrivilegeManager
    {
        public const string READ = "READ";
        public const string WRITE = "WRITE";

        private readonly AppConfiguration choiceConfiguration;

        public UserPrivilegeManager(AppConfiguration choiceConfiguration)
        {
            this.choiceConfiguration = choiceConfiguration;
        }

        public async Task Validate(string screenName, string privilege, string userId, string server, string company)
        {
            using SqlConnection cn = new(this.choiceConfiguration.GetCompanyConnectionString(server, company));
            string privilegeCheck = await cn.QuerySingleOrDefaultAsync<string>("isp_check_user_privilege",
                new { screen_name = screenName, privilege, user_id = userId },
                commandType: CommandType.StoredProcedure);

            // A missing row (null) counts as denied, as does any answer other than an exact "Y".
            if (privilegeCheck != "Y")
            {
                throw new PrivilegeDeniedException(screenName, privilege, userId);
            }
        }

        /// <summary>
        /// Meant for a result whose Success is true; a failed guid check leaves Server and Company
        /// unset, so the connection string is built from nulls.
        /// </summary>
        public Task ValidateReadAccess(string screenName, RequestValidationResult validationResult)
        {
            return this.Validate(screenName, READ, validationResult.UserId, validationResult.Server, validationResult.Company);
        }

        public Task ValidateWriteAccess(string screenName, RequestValidationResult validationResult)
        {
            return this.Validate(screenName, WRITE, validationResult.UserId, validationResult.Server, validationResult.Company);
        }
    }
}
