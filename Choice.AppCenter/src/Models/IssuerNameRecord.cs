using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Choice.AppCenter.Models {
	public record IssuerNameRecord(
		string CommonName ,
		string Organization ,
		string OrganizationUnit ,
		string CountryCode ) {

		/// <summary>
		/// Each field is the value of its own attribute (CN, O, OU, C) in the issuer name, or null
		/// when the name has none.
		/// </summary>
		public static IssuerNameRecord Parse(X509Certificate2 cert) => 
			new IssuerNameRecord( 
					 CommonName: Field( cert , "2.5.4.3" ) ,
					 Organization: Field( cert , "2.5.4.10" ) ,
					 OrganizationUnit: Field( cert , "2.5.4.11" ) ,
					 CountryCode: Field( cert , "2.5.4.6" )
			);

		static string Field(X509Certificate2 cert, string oid) =>
			cert.IssuerName.EnumerateRelativeDistinguishedNames()
				.FirstOrDefault( rdn => rdn.GetSingleElementType().Value == oid )?.GetSingleElementValue();

	}
}
