/*
 * Serves HTTP GET endpoints over the certificates that ClientCertificateHelper.GetAllCerts yields.
 * It lists those marked for digital signature, optionally filtered by issuer, and builds
 * credential data for one certificate chosen by serial number and a caller-supplied message. Every
 * endpoint except the version query requires an authorized caller. Certificate requests read
 * GetAllCerts afresh each time, so nothing is cached between calls. Errors come back as problem
 * responses carrying a message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Choice.AppCenter.Services;
using Microsoft.Extensions.Configuration;
using Choice.AppCenter.Helpers;
using Choice.AppCenter.Models;
using System.Security.Cryptography;

namespace Choice.AppCenter.Controllers
{
    [ApiController]
    [Authorize]
    [Route("UsbCertificateDongle")]
    public class UsbCertificateDongleController : ControllerBase
    {
        public record AppInfoModel(string versionNumber, DateTime buildDate, string name);

        private readonly IConfiguration _configuration;
        private readonly IWebHostEnvironment _environment;
        private readonly ITrayIconService _trayIconService;
        public UsbCertificateDongleController(IConfiguration configuration, IWebHostEnvironment environment, ITrayIconService trayIconService)
        {
            _configuration = configuration;
            _environment = environment;
            _trayIconService = trayIconService;

            // ASP.NET Core creates a controller per request by default, so the tray status is
            // reset to "Running" on every request routed here.
            _trayIconService.UpdateStatus("Running");
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level Authorize, so callers can read version data
        /// without credentials.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        public AppInfoModel Get()
        {
            return new AppInfoModel(
                AppVersionHelper.AppVersionNumber(),
                AppVersionHelper.AppBuildDate(),
                "UsbCertificateDongleController");
        }

        [HttpGet("List/SignatureCertificates/{IssuerCommonName}/{IssuerOrganizationName}")]
        public ActionResult<IEnumerable<CertificateData>> ListSignatureCertificates(string issuerCommonName, string issuerOrganizationName)
        {
            try
            {
                Console.WriteLine("List certs for " + issuerOrganizationName);
                // Both issuer fields must match exactly as strings, so any case or spacing
                // difference drops a certificate. The query stays deferred, so Count and the
                // response each enumerate it.
                var result = SignatureCertData.Where(certData =>
                    certData.issuer.CommonName == issuerCommonName &&
                    certData.issuer.Organization == issuerOrganizationName
                );
                Console.WriteLine($"There are {result.Count()} certs");
                return Ok(result);
            }
            catch (Exception ex)
            {
                return Problem(
                    ex.Message);
            }
        }

        [HttpGet("List/SignatureCertificates")]
        public ActionResult<IEnumerable<CertificateData>> ListSignatureCertificates()
        {
            try
            {
                return Ok(SignatureCertData);
            }
            catch (Exception ex)
            {
                return Problem(
                    ex.Message);
            }
        }

        /// <summary>
        /// This property is rebuilt on each access. Every certificate is mapped to CertificateData,
        /// and any whose digital-signature flag is not exactly true is dropped.
        /// </summary>
        private IEnumerable<CertificateData> SignatureCertData => 
            from cert in ClientCertificateHelper.GetAllCerts() select CertificateData.Map(cert) into certData
            where certData.usage_DigitalSignature == true
            select certData;

        // Returns credentials
        [HttpGet("GetCertificateCredentialData/{certSerialNumber}/{msgToSign}")]
        public ActionResult<ClientCertificateHelper.CertificateCredentialDataModel> GetCertificateCredentialData(string certSerialNumber, string msgToSign)
        {
            // retrieve cert

            Console.WriteLine("Get cert data for " + certSerialNumber);
            // Serial numbers are compared with == as ordinal strings, so the caller must send the
            // same form and letter case the certificate reports. The first match wins.
            var certOrNull = ClientCertificateHelper
                .GetAllCerts()
                .FirstOrDefault(cert => cert.SerialNumber == certSerialNumber);

            // A missing certificate yields a problem response, status 500 by default, naming the
            // requested serial number.
            if (certOrNull == null)
            {
                return Problem("Unable to get specified certificate.  SN: " + certSerialNumber);
            }

            try
            {
                var certificateCredentialDataModel =
                    ClientCertificateHelper.GetCertificateCredentialData(certOrNull, msgToSign);

                Console.WriteLine("Returning credential data for " + certSerialNumber);
                return certificateCredentialDataModel;
            }
            catch (Exception ex)
            {
                return Problem("Unable to verify credential data: " + ex.Message);
            }
        }
    }
}
