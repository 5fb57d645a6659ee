/*
 * Map copies a certificate's subject names, validity dates, serial, thumbprint and version into
 * this record. It also reads the digital-signature key-usage flag, parses the issuer through
 * IssuerNameRecord.Parse and stores the result of chain verification from Verify.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Serialization;

namespace Choice.AppCenter.Models {
	public record CertificateData(
		string subjectCommonName ,
		string rfc822Name ,
		bool? usage_DigitalSignature ,
		IssuerNameRecord issuer ,
		DateTime notBefore ,
		DateTime notAfter ,
		string serialNumber ,
		string thumbprint ,
		int version ,
		bool archived ,
		bool isVerified) {

		/// <summary>
		/// usage_DigitalSignature is null when there is no key-usage extension (OID 2.5.29.15).
		/// SingleOrDefault throws if more than one extension matches.
		/// </summary>
		public static CertificateData Map(X509Certificate2 cert) => new CertificateData(
			subjectCommonName: cert.GetNameInfo( X509NameType.SimpleName, false ) ,
			rfc822Name: cert.GetNameInfo( X509NameType.EmailName, false ) ,
			usage_DigitalSignature: ( cert.Extensions
				.SingleOrDefault( ext => "2.5.29.15" == ext.Oid?.Value ) as X509KeyUsageExtension )
				?.KeyUsages.HasFlag( X509KeyUsageFlags.DigitalSignature ) ,
			issuer: IssuerNameRecord.Parse( cert ) ,
			notBefore: cert.NotBefore ,
			notAfter: cert.NotAfter ,
			serialNumber: cert.SerialNumber ,
			thumbprint: cert.Thumbprint ,
			version: cert.Version ,
			archived: cert.Archived ,
			isVerified: cert.Verify() );

		public static string Issuer_IdenTrust = "IGC CA 1";

		/// <summary>
		/// Left out of JSON output; the string comparison is exact and case-sensitive, and a null
		/// issuer common name gives false.
		/// </summary>
		[JsonIgnore]
		public bool IssuedByIdenTrust => issuer.CommonName == Issuer_IdenTrust;

		/// <summary>
		/// True outside the validity window in either direction, such as before notBefore or after
		/// notAfter; it is not marked JsonIgnore, so it is serialized.
		/// </summary>
		public bool Expired => DateTime.UtcNow < notBefore || DateTime.UtcNow > notAfter;

	}
}
