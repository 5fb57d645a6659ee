using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Choice.AppCenter.Models {
	public record IssuerNameRecord(
		string CommonName ,
		string Organization ,
		string OrganizationUnit ,
		string CountryCode ) {

		/// <summary>
		/// Each field is formatted from the whole raw issuer name. Passing false to Format gives
		/// single-line text.
		/// </summary>
		public static IssuerNameRecord Parse(X509Certificate2 cert) => 
			new IssuerNameRecord( 
					 CommonName: new AsnEncodedData( $"CN" , cert.IssuerName.RawData ).Format( false ) ,
					 Organization: new AsnEncodedData( $"O" , cert.IssuerName.RawData ).Format( false ) ,
					 OrganizationUnit: new AsnEncodedData( $"OU" , cert.IssuerName.RawData ).Format( false ) ,
					 CountryCode: new AsnEncodedData( $"C" , cert.IssuerName.RawData ).Format( false )
			);

	}
}
