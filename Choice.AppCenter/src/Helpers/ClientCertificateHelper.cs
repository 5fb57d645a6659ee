/*
 * Finds certificates in the current user's personal store, proves that the holder can use the RSA
 * private key, and builds base64 signing credentials. Verify first obtains the private key, then
 * runs an encrypt/decrypt round trip with it so that any key-store or card prompt happens now, and
 * only then maps the certificate to CertificateData. GetCertificateCredentialData hashes a message
 * with SHA-1, signs that hash with the private key using PKCS#1 padding, and packages the hash,
 * signature, raw certificate and validity window. Lookup and verification errors surface as
 * UnauthorizedAccessException, and signing errors as CryptographicException.
 */
using Choice.AppCenter.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Choice.AppCenter.Helpers
{
    public class ClientCertificateHelper
    {
        /// <summary>
        /// Holds, in this order, the base64 SHA-1 hash, the base64 signature, the base64
        /// certificate bytes and the certificate's NotBefore and NotAfter values, as
        /// GetCertificateCredentialData fills them.
        /// </summary>
        public record CertificateCredentialDataModel(string base64Hash, string base64Signature, string base64Cert, DateTime validFrom, DateTime validTo);

        public static CertificateData Verify(X509Certificate2 cert)
        {
            // The key is disposed when Verify returns, after the round trip has used it. The
            // certificate itself stays owned by the caller.
            using var rsaKey = PromptForSmartCardForRSAKey(cert);
            PromptForPassword(rsaKey);

            return CertificateData.Map(cert);
        }

        public static CertificateData Verify(string thumbprint)
        {
            // The certificate is disposed after Verify returns, so CertificateData.Map runs on it
            // before disposal.
            using var cert = GetCertificateWithRSASupport(thumbprint);
            return Verify(cert);
        }

        public static IEnumerable<X509Certificate2> GetAllCerts()
        {
            return GetAllCerts(StoreLocation.CurrentUser);
        }

        public static IEnumerable<X509Certificate2> GetAllCerts(StoreLocation storeLocation)
        {
            using var store = new X509Store(StoreName.My, storeLocation);
            // Any failure to open the store is rethrown as UnauthorizedAccessException, keeping
            // only the original message.
            try { store.Open(OpenFlags.ReadOnly); }
            catch (Exception e) { throw new UnauthorizedAccessException("Unable to open certificate store: " + e.Message); }
            // The certificates are copied out of the store, which is closed on return.
            return store.Certificates;
        }

        public static X509Certificate2 GetCertificateWithRSASupport(string thumbprint)
        {
            var allCerts = GetAllCerts();
            // SingleOrDefault throws InvalidOperationException if two store entries share the
            // thumbprint. The match is an exact, case-sensitive string comparison against
            // X509Certificate2.Thumbprint, which is uppercase hex without spaces.
            var cert = allCerts.SingleOrDefault(c => c.Thumbprint == thumbprint);
            if (cert == null) throw new UnauthorizedAccessException("No cert matching thumbprint");

            var oidType = cert.PublicKey.Oid.Value;
            // Only certificates whose public-key algorithm OID equals this exact value are
            // accepted. Anything else throws, with the actual OID in the message.
            if ("1.2.840.113549.1.1.1" != oidType) throw new UnauthorizedAccessException("Invalid Oid type.  Expected 1.2.840.113549.1.1.1 but got " + oidType);

            return cert;
        }

        private static string IssuerCommonName(X509Certificate2 cert)
        {
            var asnd = new AsnEncodedData("CN", cert.IssuerName.RawData);
            return asnd.Format(false);
        }

        public static RSA PromptForSmartCardForRSAKey(X509Certificate2 cert)
        {
            // GetRSAPrivateKey returns null when no RSA private key is available, and that case
            // becomes UnauthorizedAccessException.
            var rsaKey = cert.GetRSAPrivateKey();
            if (rsaKey == null) throw new UnauthorizedAccessException("Error calling PromptForSmartCardForRSAKey: Unable to access RSA key");

            return rsaKey;
        }

        public static byte[] SHA1Hash(string dataToSign, X509Certificate2 cert)
        {
            // The hash covers the ASCII bytes of the message, so each non-ASCII character is
            // hashed as '?'.
            return SHA1.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes(dataToSign));
        }

        public static byte[] SignWithHash(byte[] hashedData, X509Certificate2 cert)
        {
            // Key lookup and signing are wrapped separately so the message tells which step
            // failed. The null check throws inside the first try, so a missing key arrives as a
            // CryptographicException wrapping the UnauthorizedAccessException.
            RSA key = null;
            try
            {
                key = cert.GetRSAPrivateKey();
                if (key == null) throw new UnauthorizedAccessException("Error calling SignWithHash: Unable to access RSA key");
            }
            catch (Exception ex)
            {
                throw new CryptographicException("Unable to get private key: " + ex.Message, ex);
            }

            try
            {
                // hashedData must already be a SHA-1 digest of 20 bytes, because SignHash does not
                // hash again. The finally block disposes the key whether signing succeeds or
                // fails.
                return key.SignHash(hashedData, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
            catch (Exception ex)
            {
                throw new CryptographicException("Unable to sign data: " + ex.Message, ex);
            }
            finally
            {
                key.Dispose();
            }
        }

        static bool PromptForPassword(RSA rsaKey)
        {
            // AppCenter behavior
            // If it prompts for a smart card pin, but no card, you will get a failed to upload
            // If it takes the wrong smart card, you will get smart card blocked afterwards

            var keySizeInBytes = rsaKey.KeySize / 8;
            var paddingSize = 42;
            // Worked example: a 2048-bit key gives 256 bytes, and 256 - 42 leaves a 214-byte
            // zero-filled plaintext, which is encrypted with the public key.
            var desiredBufferSize = keySizeInBytes - paddingSize;
            var rsaEncryptionPadding = RSAEncryptionPadding.Pkcs1;

            byte[] encryptedBytes = rsaKey.Encrypt(new byte[desiredBufferSize], rsaEncryptionPadding);
            byte[] destBytes = null;
            try
            {
                // Decryption needs the private key, so this is the step where the key store or
                // card may ask for a PIN or password. Any failure is rethrown as
                // UnauthorizedAccessException carrying only the message.
                destBytes = rsaKey.Decrypt(encryptedBytes, rsaEncryptionPadding);
            }
            catch (Exception ex)
            {
                throw new UnauthorizedAccessException(ex.Message);
            }

            if (destBytes == null)
                throw new UnauthorizedAccessException("Unable to verify certificate password");
            // The method either returns true or throws. Verify ignores the return value and relies
            // on the exception alone.
            return true;
        }

        public static CertificateCredentialDataModel GetCertificateCredentialData(X509Certificate2 cert, string msgToSign)
        {

            // The same digest is both signed and returned, so a receiver can check the signature
            // against the hash using the public key inside base64Cert.
            var sha1Hash = SHA1Hash(msgToSign, cert);
            var signedHash = SignWithHash(sha1Hash, cert);

            return new CertificateCredentialDataModel(
                Convert.ToBase64String(sha1Hash),
                Convert.ToBase64String(signedHash),
                Convert.ToBase64String(cert.RawData),
                cert.NotBefore,
                cert.NotAfter);
        }
    }

    /// <summary>
    /// Holds fixed sample values: a serial number, a message string, and a block of hash,
    /// signature, encoded certificate and validity fields in XML-like markup.
    /// </summary>
    public class TestData_CertificateDataForDatabase
    {
        public readonly string serialNumber = "40017F89248DCF800726E0CA5079D69B";
        public readonly string msg = "Something";
        public readonly string DataFromOldMethod2Xml = @"<Hash>t03RMP5ORsUq6zmHhIDP5QMk2rk=</Hash><Signed>uAUHE3iXWmcjPB7U44itp1qXZLOSUYIXy7gUtQX9b9o9JilnhSGRV9cVdIt0Uyb2/vV5WM96cISw
zv/LaOLMOK1iu00nIzM0IbckttfI3XLSQ0EVzZi84NYiaT5dzRmacXlSyRwEF8ArdpakCv22SdoF
bLQzZDmhArJWIwn8y23drNHr4msH47YVTsa8eDAB2dhVzX2Dnb1UdWCO/0nbWLw2j9XLjILf4UMf
Qz1GbY2g4MB6u8fFXrh8JJ/1wGzNMgijPnehq5ROQxMY0z5p2zUme5FxdmR9P634RSOlIo+fDzlc
Wbvmkkv0BF/6af4tQ06v1b43wJpAGjz7ajkeXQ==</Signed><CertEncoded>MIIGKDCCBRCgAwIBAgIQQAF/iSSNz4AHJuDKUHnWmzANBgkqhkiG9w0BAQsFADBWMQswCQYDVQQG
EwJVUzESMBAGA1UECgwJSWRlblRydXN0MSAwHgYDVQQLDBdJZGVuVHJ1c3QgR2xvYmFsIENvbW1v
bjERMA8GA1UEAwwISUdDIENBIDEwHhcNMjIwMzE0MTU1NTQ4WhcNMjMwMzE0MTU1NTQ3WjBqMQsw
CQYDVQQGEwJVUzESMBAGA1UEChMJVGVubmVzc2VlMSgwJgYDVQQuEx9BMDE0MTBEMDAwMDAxN0Y4
OTI0OERDMjAwMDNBNjdDMR0wGwYDVQQDExRQYXVsIFogV29sZmVuc2JlcmdlcjCCASIwDQYJKoZI
hvcNAQEBBQADggEPADCCAQoCggEBAMcg0Dmw3hUa1/eTdR6fQqkwPCZgL/dfS07HBZG5yzjgg1BI
X61z0gi7tjhjnROgk+NgTN7sbsfnxMykNfcY/R/b9KqCtg2ZLub4SPDHBDMzKSSUe9FG8QUL7+u2
4+eZebBJHuxRAdDSudCk/wx1ZJRI+sk3o9oMSyWNmWDLoNUptexDR2T6sA1AKfZzMMZz4rMHJkjL
EO7urOv6lOuNggtCpxk6gh6LvsOwtev/YA1hTamVGflVXB/4z0Q8ji9K16usdUm/ziBb7kR2XL33
kEp2x0tBbR7K3QO6QfojbbDvqP3PyZF59++40MC/SG833UlfwpzYkNJ9nZiK3q6c/3kCAwEAAaOC
AtwwggLYMA4GA1UdDwEB/wQEAwIGwDB3BggrBgEFBQcBAQRrMGkwKQYIKwYBBQUHMAGGHWh0dHA6
Ly9pZ2Mub2NzcC5pZGVudHJ1c3QuY29tMDwGCCsGAQUFBzAChjBodHRwOi8vdmFsaWRhdGlvbi5p
ZGVudHJ1c3QuY29tL2NlcnRzL2lnY2NhMS5wN2MwHwYDVR0jBBgwFoAUCOVdga55FBy8GKDBBgL/
HqqUvO0wggE0BgNVHSAEggErMIIBJzCCASMGC2CGSAGG+S8AZAIFMIIBEjBLBggrBgEFBQcCARY/
aHR0cHM6Ly9zZWN1cmUuaWRlbnRydXN0LmNvbS9jZXJ0aWZpY2F0ZXMvcG9saWN5L2lnYy9pbmRl
eC5odG1sMIHCBggrBgEFBQcCAjCBtQyBskNlcnRpZmljYXRlIHVzZSByZXN0cmljdGVkIHRvIFJl
bHlpbmcgUGFydHkocykgaW4gYWNjb3JkYW5jZSB3aXRoIElHQy1DUCAoc2VlIGh0dHBzOi8vc2Vj
dXJlLmlkZW50cnVzdC5jb20vY2VydGlmaWNhdGVzL3BvbGljeS9pZ2MvaW5kZXguaHRtbCkuIElH
Qy1DUFMgaW5jb3Jwb3JhdGVkIGJ5IHJlZmVyZW5jZS4wPwYDVR0fBDgwNjA0oDKgMIYuaHR0cDov
L3ZhbGlkYXRpb24uaWRlbnRydXN0LmNvbS9jcmwvaWdjY2ExLmNybDBpBgNVHREEYjBggSZwYXVs
d29sZmVuc2JlcmdlckBpc2FsdXNoZWFsdGhjYXJlLmNvbaA2BgorBgEEAYI3FAIDoCgMJnBhdWx3
b2xmZW5zYmVyZ2VyQGlzYWx1c2hlYWx0aGNhcmUuY29tMB0GA1UdDgQWBBRsbJqfKyGBXm5EMeZZ
Q7elOtdV/DApBgNVHSUEIjAgBggrBgEFBQcDAgYIKwYBBQUHAwQGCisGAQQBgjcUAgIwDQYJKoZI
hvcNAQELBQADggEBACF2WelV9xuFEau0deR8MaT0WiYQC1QW7qyEuex9vbarzT6S2K2JyK0Q59mE
N3pBdbp8V6aSGEvLoQ+tD/J9ecFMU7SP3CNvxzX8AUh8E0YvbgDbT01EpH3Hm+PcmYNSO/LqQfva
hPRla9In8+p46QxbnZhCnLhrPhEQAtPO/unIWw+7cY5SuJjx9SvLiRA0LG6C5RoP7pgfP19YNwM8
awOHSsf0QAaN8Lx7ge3W4dFTNHQLlOTQ/zSQWRx7asmZ2z6vnlc0jrZDIfoZBGFGk0mirCn8zMGv
C9er31gAu4a5TyNxN7zoJ12jwy9YRhuCTW26GNDQGJ5f03BMLVCzyIg=</CertEncoded><CertInfo><ValidFrom>3/14/2022 3:55:48 PM</ValidFrom><ValidTo>3/14/2023 3:55:47 PM</ValidTo></CertInfo>";
    }
}
