/*
 * Tests the AppCenter web host end to end through WebApplicationFactory. A class fixture puts a
 * freshly issued signing certificate and a non-signing one into the current user's My store. Each
 * test calls the UsbCertificateDongle endpoints over an in-memory client, with or without basic
 * credentials, covering service info, authentication, listing, issuer filtering, SHA-1 signing,
 * the certificate helper and tray output. The fixture is shared by every test in the class and
 * removes both certificates when disposed, so tests must leave them in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Choice.AppCenter.Helpers;
using Choice.AppCenter.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Puts a signing certificate issued by CN=IGC CA 1, O=IdenTrust, and one that can't sign, in
    /// the current user's My store, and takes them out again.
    /// </summary>
    public sealed class DongleFixture : IDisposable
    {
        public X509Certificate2 Signing { get; }
        public X509Certificate2 NotSigning { get; }
        /// <summary>
        /// One test server for the whole class. It starts on first use of CreateClient or Services
        /// and is disposed with the fixture.
        /// </summary>
        public WebApplicationFactory<Program> App { get; } = new();

        public DongleFixture()
        {
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=IGC CA 1, OU=IdenTrust Global Common, O=IdenTrust, C=US", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Marks the self-signed root as a CA, with no path length limit, in a critical
            // extension.
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            // Validity starts a day back, so the certificate is already valid when the issued
            // certificates are made at once.
            using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            // Signing gets DigitalSignature and NonRepudiation. NotSigning gets only
            // KeyEncipherment, which the listing test expects to be left out.
            Signing = Issue(ca, "CN=Test Signer", X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation);
            NotSigning = Issue(ca, "CN=Test Encipherer", X509KeyUsageFlags.KeyEncipherment);
            // The store is closed when disposed at the end of the constructor; the certificates
            // stay in it until Dispose.
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(Signing);
            store.Add(NotSigning);
        }

        /// <summary>
        /// Issues an end-entity certificate signed by ca, with a critical key usage extension and
        /// an e-mail subject alternative name. It returns a new copy that holds the private key.
        /// </summary>
        private static X509Certificate2 Issue(X509Certificate2 ca, string subject, X509KeyUsageFlags usage)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(usage, true));
            var alternativeName = new SubjectAlternativeNameBuilder();
            alternativeName.AddEmailAddress("signer@example.org");
            request.CertificateExtensions.Add(alternativeName.Build());
            // The 16 random bytes become the serial number, so every run gets new serials, which
            // the tests use to find these certificates.
            using var issued = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(16));
            using var withKey = issued.CopyWithPrivateKey(key);
            // Reloading from PFX with PersistKeySet keeps the private key in a persisted container
            // after the local key objects are disposed; Exportable lets it be exported again.
            return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        }

        public void Dispose()
        {
            // The app is disposed first, then both certificates are taken out of the store.
            App.Dispose();
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(Signing);
            store.Remove(NotSigning);
        }
    }

    public class AppCenterTests : IClassFixture<DongleFixture>
    {
        private readonly DongleFixture dongle;

        public AppCenterTests(DongleFixture dongle)
        {
            this.dongle = dongle;
        }

        /// <summary>
        /// The default pair is the one the authentication test accepts. null sends no Authorization
        /// header. The header value is Base64 of the UTF-8 user:password text, as the Basic scheme
        /// requires.
        /// </summary>
        private HttpClient Client(string userNamePassword = "appcenter:change-me")
        {
            var client = dongle.App.CreateClient();
            if (userNamePassword != null)
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userNamePassword)));
            }
            return client;
        }

        /// <summary>
        /// GetStringAsync throws on a non-success status, so Get only ever parses successful JSON.
        /// </summary>
        private async Task<JsonElement> Get(string path) =>
            JsonDocument.Parse(await Client().GetStringAsync(path)).RootElement;

        [Fact]
        public async Task ServiceInfo_WithoutCredentials()
        {
            // The service info route answers without credentials. buildDate must fall within the
            // last 30 days.
            var info = JsonDocument.Parse(await Client(null).GetStringAsync("/UsbCertificateDongle")).RootElement;

            Assert.Equal("1.0.0.0", info.GetProperty("versionNumber").GetString());
            Assert.InRange(info.GetProperty("buildDate").GetDateTime(), DateTime.UtcNow.AddDays(-30), DateTime.UtcNow);
            Assert.Equal("UsbCertificateDongleController", info.GetProperty("name").GetString());
        }

        [Fact]
        public async Task BasicAuthentication_NeedsConfiguredUser()
        {
            const string path = "/UsbCertificateDongle/List/SignatureCertificates";
            // A missing header, a wrong password and a value with no colon all get 401; only the
            // configured pair gets 200.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Client(null).GetAsync(path)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Client("appcenter:wrong").GetAsync(path)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Client("appcenter").GetAsync(path)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Client().GetAsync(path)).StatusCode);
        }

        [Fact]
        public async Task ListSignatureCertificates_AllAndByIssuer()
        {
            var listed = (await Get("/UsbCertificateDongle/List/SignatureCertificates")).EnumerateArray().ToList();
            // Single requires the signing certificate to appear exactly once. Its issuer fields
            // come from the CA subject built in the fixture.
            var signing = Assert.Single(listed, c => c.GetProperty("serialNumber").GetString() == dongle.Signing.SerialNumber);
            Assert.True(signing.GetProperty("usage_DigitalSignature").GetBoolean());
            Assert.Equal("signer@example.org", signing.GetProperty("rfc822Name").GetString());
            Assert.Equal("IGC CA 1", signing.GetProperty("issuer").GetProperty("commonName").GetString());
            Assert.Equal("US", signing.GetProperty("issuer").GetProperty("countryCode").GetString());
            Assert.DoesNotContain(listed, c => c.GetProperty("serialNumber").GetString() == dongle.NotSigning.SerialNumber);

            // The two segments after the route filter by issuer common name and organization. A
            // mismatch in either gives an empty array.
            var byIssuer = await Get("/UsbCertificateDongle/List/SignatureCertificates/IGC CA 1/IdenTrust");
            Assert.Contains(byIssuer.EnumerateArray(), c => c.GetProperty("thumbprint").GetString() == dongle.Signing.Thumbprint);
            Assert.Empty((await Get("/UsbCertificateDongle/List/SignatureCertificates/IGC CA 1/Other")).EnumerateArray());
            Assert.Empty((await Get("/UsbCertificateDongle/List/SignatureCertificates/Other CA/IdenTrust")).EnumerateArray());
        }

        [Fact]
        public async Task GetCertificateCredentialData_SignsWithSha1()
        {
            // Something is the data to sign. The response carries its hash, the certificate and
            // the signature, each in Base64.
            var data = await Get($"/UsbCertificateDongle/GetCertificateCredentialData/{dongle.Signing.SerialNumber}/Something");

            var hash = Convert.FromBase64String(data.GetProperty("base64Hash").GetString());
            // The hash is SHA-1 over the ASCII bytes of the route's last segment.
            Assert.Equal(SHA1.HashData(Encoding.ASCII.GetBytes("Something")), hash);
            var cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(data.GetProperty("base64Cert").GetString()));
            Assert.Equal(dongle.Signing.Thumbprint, cert.Thumbprint);
            // Verifying with SHA-1 and PKCS#1 padding against the returned certificate's public
            // key proves the signing certificate's private key signed that hash.
            Assert.True(cert.GetRSAPublicKey().VerifyHash(hash, Convert.FromBase64String(data.GetProperty("base64Signature").GetString()),
                HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

            // Serial 00 matches no certificate, so the call ends in 500 with a message that
            // includes the serial.
            var unknown = await Client().GetAsync("/UsbCertificateDongle/GetCertificateCredentialData/00/Something");
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
            Assert.Contains("Unable to get specified certificate.  SN: 00", await unknown.Content.ReadAsStringAsync());
        }

        [Fact]
        public void ClientCertificateHelper_VerifyRoundTripsPrivateKey()
        {
            // Verify looks up by thumbprint and returns a tuple carrying serialNumber; an unknown
            // thumbprint throws UnauthorizedAccessException.
            Assert.Equal(dongle.Signing.SerialNumber, ClientCertificateHelper.Verify(dongle.Signing.Thumbprint).serialNumber);
            Assert.Throws<UnauthorizedAccessException>(() => ClientCertificateHelper.Verify("00"));
        }

        [Fact]
        public async Task TrayIcon_ShowsStatusAndNotifications()
        {
            // The tray service's text is read from console output, so Console.Out is swapped for a
            // StringWriter. The finally restores it even if a call throws.
            var console = Console.Out;
            var shown = new StringWriter();
            Console.SetOut(shown);
            try
            {
                await Client(null).GetStringAsync("/UsbCertificateDongle");
                // App.Services is the running host's container, so this is the same tray service
                // singleton the host uses.
                dongle.App.Services.GetRequiredService<ITrayIconService>().ShowNotification("Dongle removed");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("[tray] Running", shown.ToString());
            // A notification is written as a balloon line with Info type and 3000 ms, prefixed
            // with UsbCertificateDongle.
            Assert.Contains("[tray balloon, Info, 3000 ms] UsbCertificateDongle: Dongle removed", shown.ToString());
        }
    }
}
