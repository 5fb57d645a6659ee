/*
 * Saves a decode template posted from a browser page and answers with a script block that reports
 * the outcome to the parent frame. SaveData validates the request GUID, reads the template id,
 * name and data from the request, checks write privilege for the screen, then calls a stored
 * procedure on the global database. Every path calls parent.template_saved, with 1 and the saved
 * id on success or 0 and a fixed message on failure, along with parent.fnProcessingEnd.
 */
using Choice.Lib.Exceptions;
using Choice.Lib.Models;
using pelviTor.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Dapper;
using Newtonsoft.Json;

namespace Choice.Lib.Managers { 
    public class DecodeSetupManager : COMBase<DecodeSetupManager>, IDecodeSetupManager {
        private readonly ILogger<DecodeSetupManager> logger;
        private readonly AppConfiguration choiceConfiguration;
        private readonly IRequestValidationManager requestValidationManager;
        private readonly IUserPrivilegeManager userPrivilegeManager;
        private readonly IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// Screen key passed to the privilege check, so write access is decided for this page.
        /// </summary>
        private const string SCREEN_NAME = "EMRDecodeSetup.asp";

        public DecodeSetupManager(
            ILogger<DecodeSetupManager> logger,
            AppConfiguration choiceConfiguration,
            IRequestValidationManager requestValidationManager,
            IUserPrivilegeManager userPrivilegeManager,
            IHttpContextAccessor httpContextAccessor) : base(logger) {

            this.logger = logger;
            this.choiceConfiguration = choiceConfiguration;
            this.requestValidationManager = requestValidationManager;
            this.userPrivilegeManager = userPrivilegeManager;
            this.httpContextAccessor = httpContextAccessor;
        }

        public async Task<string> SaveData() {
            // The UserId, Server and Company from this result feed both the privilege check and
            // the stored procedure parameters, so nothing past this point runs when validation
            // fails.
            var validationResult = await this.requestValidationManager.ValidateGuid(true, true, "Unknown");

            if (!validationResult.Success) {
                this.logger.LogError("GUID Validation Failed");
                return @"
                    <script>
                        parent.fnProcessingEnd();
                        parent.template_saved(0, 'CWADecodeSetup.clsDecodeSetup.SaveData Failed');
                    </script>
                ";
            }

            try {
                // Any exception from reading these values, checking privileges or saving lands in
                // the catch below and yields the same failure script.
                string templateId = GetRequestValue(httpContextAccessor.HttpContext.Request, @"txtDecodeTemplateID", false);
                string templateName = GetRequestValue(httpContextAccessor.HttpContext.Request, @"txtDecodeTemplateName", false);
                string decodeData = GetRequestValue(httpContextAccessor.HttpContext.Request, @"txtDecodeData", false);

                await this.userPrivilegeManager.Validate(
                    SCREEN_NAME, 
                    UserPrivilegeManager.WRITE, 
                    validationResult.UserId, 
                    validationResult.Server, 
                    validationResult.Company);

                using (var cn = new SqlConnection(this.choiceConfiguration.GlobalConnectionString)) {
                    // QuerySingleAsync throws unless the procedure returns exactly one row, so a
                    // save that yields no row or several rows is reported as a failure. The row's
                    // DecodeTemplateId is the id sent back to the page.
                    var savedTemplate = await cn.QuerySingleAsync<SaveDecodeSetup>(
                        "sp_savedata_emr_decode",
                        new { 
                            decode_template_id = templateId,
                            decode_template_name = templateName,
                            decode_data = decodeData,
                            patserved = validationResult.Server,
                            patcomp = validationResult.Company,
                            user_id = validationResult.UserId
                        },
                        null,
                        null,
                        CommandType.StoredProcedure);

                    // The id is escaped with JavaScriptEncoder before it is placed inside the
                    // single-quoted argument, so its characters cannot end the string literal.
                    // Here template_saved runs before fnProcessingEnd, while the failure scripts
                    // call them in the opposite order.
                    return @"
                        <script>
                            parent.template_saved(1, '"+JavaScriptEncoder.Default.Encode(Convert.ToString(savedTemplate.DecodeTemplateId) ?? string.Empty)+@"');
                            parent.fnProcessingEnd();
                        </script>";
                }

            }
            catch (Exception e) {
                // The exception detail goes only to the log, and the page gets the generic
                // message.
                logger.LogError(e, e.Message);
                return @"
                    <script>
                        parent.fnProcessingEnd();
                        parent.template_saved(0, 'CWADecodeSetup.clsDecodeSetup.SaveData Failed');
                    </script>";
            }
        }
    }
}
