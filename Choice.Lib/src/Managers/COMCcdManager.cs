/*
 * Serves three requests for the ccd.asp screen and answers each with an HTML script block that
 * calls functions on the parent frame. Every method first validates the request GUID and returns
 * an error script at once if that fails. Inside a try it then checks read or write privilege,
 * reads request values and calls a stored procedure through the connection string for the
 * validated company. PatientAttach and ValidateXml rebuild XML that the page posts in numbered
 * pieces, and GetXml returns stored XML. PatientAttach and GetXml report failures as com_error
 * scripts, while ValidateXml always answers through load_validation_json.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Dapper;
using pelviTor.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Choice.Lib.Managers
{
    public class COMCcdManager : COMBase<COMCcdManager>, ICOMCcdManager
    {
        /// <summary>
        /// Kept here because the base class field is private; used to log exceptions in
        /// ValidateXml.
        /// </summary>
        private readonly ILogger<COMCcdManager> logger;
        private readonly AppConfiguration choiceConfiguration;
        private readonly IRequestValidationManager requestValidationManager;
        private readonly IUserPrivilegeManager userPrivilegeManager;
        private readonly IHttpContextAccessor httpContextAccessor;

        /// <summary>
        /// Serves both as the screen name for privilege checks and as the error location.
        /// </summary>
        private const string SCREEN_NAME = "ccd.asp";

        public COMCcdManager(ILogger<COMCcdManager> logger, AppConfiguration choiceConfiguration, IRequestValidationManager requestValidationManager, IUserPrivilegeManager userPrivilegeManager, IHttpContextAccessor httpContextAccessor) : base(logger)
        {
            this.logger = logger;
            this.choiceConfiguration = choiceConfiguration;
            this.requestValidationManager = requestValidationManager;
            this.userPrivilegeManager = userPrivilegeManager;
            this.httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Patient Attach saves the posted XML for a patient
        /// </summary>
        /// <returns></returns>
        public async Task<string> PatientAttach()
        {
            RequestValidationResult validationResult = await this.requestValidationManager.ValidateGuid(false, true, "Unknown");
            if (!validationResult.Success)
            {
                return this.HandleErrorWithScriptTags(1, -1, "GUID Validation Failed", SCREEN_NAME, string.Empty, validationResult.Company, validationResult.UserId);
            }

            try
            {
                // Inside the try, so any exception from the privilege check becomes an error
                // script instead of escaping.
                await this.userPrivilegeManager.ValidateWriteAccess(SCREEN_NAME, validationResult);

                HttpRequest request = this.httpContextAccessor.HttpContext.Request;
                // A missing or non-numeric txtFieldCount leaves the count at 0, so no pieces are
                // read and an empty XML string is saved.
                int.TryParse(this.GetRequestValue(request, "txtFieldCount", returnEmptyString: false), out int fldCount);
                string patient_id = this.GetRequestValue(request, "txtPatientID", returnEmptyString: false);
                string jValue = this.GetRequestValue(request, "txtAppointmentID", returnEmptyString: false);
                StringBuilder xmlBuilder = new();

                // The XML arrives split over txtXML0 to txtXML{n-1} and is joined in order: with
                // txtFieldCount 3 the text is txtXML0 + txtXML1 + txtXML2, and a missing piece
                // adds nothing.
                for (int i = 0; i < fldCount; i++)
                {
                    xmlBuilder.Append(this.GetRequestValue(request, $"txtXML{i}", returnEmptyString: false));
                }

                
                string xmlOrig = xmlBuilder.ToString();
                
                using SqlConnection cn = new(this.choiceConfiguration.GetCompanyConnectionString(validationResult));
                // Every row the procedure returns is joined with line breaks and sent back
                // unchanged as the response.
                return string.Join(Environment.NewLine,
                    await cn.QueryAsync<string>("dbo.isp_savedata_ccd_patient_attach", new { patient_id, xml_text = xmlOrig, user_id = validationResult.UserId, jurisdiction_value = jValue },
                            commandType: CommandType.StoredProcedure));
            }
            catch (Exception ex)
            {                
                // The procedure name is passed as the SQL message, so the log shows which call
                // failed.
                return this.HandleErrorWithScriptTags(1, -1, ex.Message, SCREEN_NAME, "dbo.isp_savedata_ccd_patient_attach", validationResult.Company, validationResult.UserId);
            }
        }
        
        public async Task<string> GetXml()
        {
            RequestValidationResult validationResult = await this.requestValidationManager.ValidateGuid(false, true, "Unknown");
            if (!validationResult.Success)
            {
                return this.HandleErrorWithScriptTags(1, -1, "GUID Validation Failed", SCREEN_NAME, string.Empty, validationResult.Company, validationResult.UserId);
            }

            try
            {
                await this.userPrivilegeManager.ValidateReadAccess(SCREEN_NAME, validationResult);

                string ccd_id = this.GetRequestValue(this.httpContextAccessor.HttpContext.Request, "ccd_id", returnEmptyString: false);
                using SqlConnection cn = new(this.choiceConfiguration.GetCompanyConnectionString(validationResult));
                var result = await cn.QueryAsync<string>("dbo.isp_get_ccd_xml", new { ccd_id }, 
                    commandType: CommandType.StoredProcedure);

                // Rows are concatenated with no separator, so XML returned over several rows
                // becomes one string.
                string strXml = string.Join(string.Empty, result);
                // Double and single quotes become {~1} and {~2} before encoding, so
                // load_search_xml receives these markers in their place.
                strXml = strXml.Replace("\"", "{~1}").Replace("'", "{~2}");
                strXml = JavaScriptEncoder.Default.Encode(strXml);

                return string.Join(Environment.NewLine, "<script>",
                "parent.fnProcessingEnd();", "parent.load_search_xml('" + strXml + "');", "</script>");
            }
            catch (Exception ex)
            {                
                return this.HandleErrorWithScriptTags(1, -1, ex.Message, SCREEN_NAME, "dbo.isp_get_ccd_xml", validationResult.Company, validationResult.UserId);
            }
        }

        public async Task<string> ValidateXml()
        {
            RequestValidationResult validationResult = await this.requestValidationManager.ValidateGuid(false, true, "Unknown");
            if (!validationResult.Success)
            {
                return ValidationErrorScript(-1, "GUID Validation Failed");
            }

            try
            {
                await this.userPrivilegeManager.ValidateWriteAccess(SCREEN_NAME, validationResult);
                
                HttpRequest request = this.httpContextAccessor.HttpContext.Request;
                int.TryParse(this.GetRequestValue(request, "txtFieldCount", returnEmptyString: false), out int fldCount);
                StringBuilder xmlBuilder = new StringBuilder();

                for (int i = 0; i < fldCount; i++)
                {
                    xmlBuilder.Append(this.GetRequestValue(request, $"txtXML{i}", returnEmptyString: false));
                }

                string xmlOrig = xmlBuilder.ToString();
                using SqlConnection cn = new(this.choiceConfiguration.GetCompanyConnectionString(validationResult));
                // QuerySingleAsync throws unless exactly one row comes back, and the catch turns
                // that into a validation error script.
                string jsonResponse = await cn.QuerySingleAsync<string>("dbo.isp_ccd_validate", new { xml_text = xmlOrig, user_id = validationResult.UserId },
                    commandType: CommandType.StoredProcedure);
                // The JSON goes in as a script expression, not a string, so every "</" becomes
                // "<\/" to keep a "</script>" inside it from closing the block; a null result
                // gives a call with no argument.
                jsonResponse = jsonResponse?.Replace("</", "<\\/");

                return string.Join(Environment.NewLine, "<script>",
                    "parent.fnProcessingEnd();", "parent.load_validation_json(" + jsonResponse + ")", "</script>");
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, ex.Message);
                return ValidationErrorScript(-1, ex.Message);
            }
        }

        internal static string ValidationErrorScript(int errorNo, string errorDesc)
        {
            // Doubled braces are literal braces, so (-1, "GUID Validation Failed") gives
            // {error_number:'-1', error_message:'GUID Validation Failed'}, which the page receives
            // through the same callback as a successful validation.
            string jsonError = string.Format("{{error_number:'{0}', error_message:'{1}'}}", errorNo, JavaScriptEncoder.Default.Encode(errorDesc));
            return string.Join(Environment.NewLine, "<script>", "parent.fnProcessingEnd();", "parent.load_validation_json(" + jsonError + ");", "</script>");
        }
    }
}
