/*
 * Handles copy and delete actions for decode templates and answers each request with a short
 * script that reports the outcome to the parent page. Both actions follow the same path. They
 * validate the request GUID, read the template id from the request and check write privilege on
 * this screen. They then call a stored procedure on the global connection with the template id
 * plus the server, company and user taken from validation. A failed validation returns a failure
 * script at once, and any exception after that is logged and turned into the same kind of failure
 * script.
 */
using Choice.Lib.Models;
using pelviTor.Base;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Choice.Lib.Managers
{
    public class DecodeSelectManager : COMBase<DecodeSelectManager>, IDecodeSelectManager
    {
        private readonly ILogger<DecodeSelectManager> logger;
        private readonly AppConfiguration choiceConfiguration;
        private readonly IRequestValidationManager requestValidationManager;
        private readonly IUserPrivilegeManager userPrivilegeManager;
        private readonly IHttpContextAccessor httpContextAccessor;

        /// <summary>
        /// Screen key passed to the privilege check for both actions, so changing it changes which
        /// privilege entry controls copy and delete.
        /// </summary>
        private const string SCREEN_NAME = "EMRDecodeSelect.asp";

        public DecodeSelectManager
        (
            ILogger<DecodeSelectManager> logger,
            AppConfiguration choiceConfiguration,
            IRequestValidationManager requestValidationManager,
            IUserPrivilegeManager userPrivilegeManager,
            IHttpContextAccessor httpContextAccessor
        ) : base(logger)
        {
            this.logger = logger;
            this.choiceConfiguration = choiceConfiguration;
            this.requestValidationManager = requestValidationManager;
            this.userPrivilegeManager = userPrivilegeManager;
            this.httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Copies the template named by txtDecodeTemplateId. On success it passes the
        /// DecodeTemplateId from the returned row to parent.template_saved with status 1. Both
        /// failure paths pass status 0 and a fixed message instead.
        /// </summary>
        public async Task<string> Copy()
        {
            // Validation runs first because its UserId, Server and Company feed both the privilege
            // check and the procedure parameters.
            RequestValidationResult validationResult = await requestValidationManager.ValidateGuid(true, true);
            if (!validationResult.Success)
            {
                logger.LogError("GUID Validation Failed");
                return $@"
                    <script>
                        parent.fnProcessingEnd();
                        parent.template_saved(0, 'CWADecodeSelect.clsDecodeSelect.Copy Failed');
                    </script>
                ";
            }

            try
            {
                string templateId = GetRequestValue(httpContextAccessor.HttpContext.Request, "txtDecodeTemplateId");
                // This call sits inside the try, so if the privilege check throws, the catch below
                // returns the failure script and the procedure never runs.
                await userPrivilegeManager.Validate(SCREEN_NAME, UserPrivilegeManager.WRITE, validationResult.UserId, validationResult.Server, validationResult.Company);

                using SqlConnection cn = new SqlConnection(choiceConfiguration.GlobalConnectionString);
                // QuerySingleAsync expects exactly one row, so zero or several rows throw and end
                // in the catch. The connection is disposed when execution leaves this scope.
                var data = await cn.QuerySingleAsync<SaveDecodeCopy>(
                        "sp_savedata_emr_decode_copy",
                        new { TemplateId = templateId, validationResult.Server, validationResult.Company, validationResult.UserId },
                        commandType: CommandType.StoredProcedure);

                // On success template_saved is called before fnProcessingEnd, which is the reverse
                // of the order in both failure scripts.
                return $@"
                        <script>
                            parent.template_saved(1, '{data.DecodeTemplateId}');
                            parent.fnProcessingEnd();
                        </script>";
            }
            catch (Exception e)
            {
                // The exception message is only logged, and the page always receives the same
                // fixed failure text.
                logger.LogError(e, e.Message);
                return $@"
                    <script>
                        parent.fnProcessingEnd();
                        parent.template_saved(0, 'CWADecodeSelect.clsDecodeSelect.Copy Failed');
                    </script>";
            }
        }

        /// <summary>
        /// Follows the same flow as Copy but runs the delete procedure. Its success script still
        /// reports the DecodeTemplateId read from the row that procedure returns.
        /// </summary>
        public async Task<string> Delete()
        {
            RequestValidationResult validationResult = await requestValidationManager.ValidateGuid(true, true);
            if (!validationResult.Success)
            {
                logger.LogError("GUID Validation Failed");
                return $@"
                    <script>
                        parent.fnProcessingEnd();
                        parent.template_saved(0, 'CWADecodeSelect.clsDecodeSelect.Delete Failed');
                    </script>
                ";
            }

            try
            {
                string templateId = GetRequestValue(httpContextAccessor.HttpContext.Request, "txtDecodeTemplateId");
                await userPrivilegeManager.Validate(SCREEN_NAME, UserPrivilegeManager.WRITE, validationResult.UserId, validationResult.Server, validationResult.Company);

                using SqlConnection cn = new SqlConnection(choiceConfiguration.GlobalConnectionString);
                // As in Copy, anything other than exactly one returned row throws and produces the
                // failure script.
                var data = await cn.QuerySingleAsync<SaveDecodeDelete>(
                        "sp_savedata_emr_decode_delete",
                        new { TemplateId = templateId, validationResult.Server, validationResult.Company, validationResult.UserId },
                        commandType: CommandType.StoredProcedure);

                return $@"
                        <script>
                            parent.template_saved(1, '{data.DecodeTemplateId}');
                            parent.fnProcessingEnd();
                        </script>";
            }
            catch (Exception e)
            {
                logger.LogError(e, e.Message);
                return $@"
                    <script>
                        parent.fnProcessingEnd();
                        parent.template_saved(0, 'CWADecodeSelect.clsDecodeSelect.Delete Failed');
                    </script>";
            }
        }
    }
}
