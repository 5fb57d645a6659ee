/*
 * Checks the helpers that need no database: the XML conversions in the extensions, the XSLT
 * transform, the Basic auth header helpers, flattening a result into strings, and the values
 * AppConfiguration derives from the global connection string. Each test builds its input inline
 * and compares exact output strings.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Xml;
using pelviTor.Base;
using pelviTor.Base.Helpers;
using Xunit;

namespace BackEnd.Tests
{
    public class PelviTorBaseTests
    {
        /// <summary>
        /// These nested classes give ToXml an object inside an object. The expected output shows
        /// element names taken from the property names, all in one default namespace.
        /// </summary>
        public class Patient
        {
            public string Name { get; set; }
            public Address Home { get; set; }
        }

        public class Address
        {
            public string City { get; set; }
        }

        [Fact]
        public void Extensions_ConvertBetweenXmlForms()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<request><patient><name>Ann</name></patient></request>");
            // ToDynamic keeps the root element as the outermost key, so the lookup goes through
            // request, then patient, then name.
            IDictionary<string, object> request = doc.ToDynamic();
            var patient = (IDictionary<string, object>)((IDictionary<string, object>)request["request"])["patient"];
            Assert.Equal("Ann", patient["name"]);

            var xml = new Patient { Name = "Ann", Home = new Address { City = "Oslo" } }.ToXml();
            Assert.Equal(
                "<Patient xmlns=\"http://www.isalushealthcare.webservices/\"><Name>Ann</Name><Home><City>Oslo</City></Home></Patient>",
                xml.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));

            // ToSqlXml leaves compact markup unchanged.
            Assert.Equal("<a><b>1</b></a>", "<a><b>1</b></a>".ToSqlXml().Value);
        }

        [Fact]
        public void XsltTransform_AppliesStylesheet()
        {
            var data = "<patients><patient name=\"Ann\"/><patient name=\"Bo\"/></patients>".ToSqlXml();
            var xslt = ("<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
                "<xsl:template match=\"/\"><names><xsl:for-each select=\"patients/patient\"><n><xsl:value-of select=\"@name\"/></n></xsl:for-each></names></xsl:template>" +
                "</xsl:stylesheet>").ToSqlXml();

            Assert.Equal("<names><n>Ann</n><n>Bo</n></names>", XSLTTransform.Transform(data, xslt).Value);
        }

        [Fact]
        public void CredentialsHelper_BasicHeaderBothWays()
        {
            Assert.Equal("Basic YTpi", CredentialsHelper.GetAuthHeaderFromUsernamePassword("a:b"));
            // A password that contains colons and a non-ASCII character comes back whole, so
            // decoding keeps everything after the first part and the characters survive. A header
            // with another scheme, or null, yields an empty string instead of an exception.
            Assert.Equal("bob:p:w\u00e9", CredentialsHelper.GetUserNamePasswordFromAuthHeader(
                CredentialsHelper.GetAuthHeaderFromUsernamePassword("bob:p:w\u00e9")));
            Assert.Equal("", CredentialsHelper.GetUserNamePasswordFromAuthHeader("Bearer YTpi"));
            Assert.Equal("", CredentialsHelper.GetUserNamePasswordFromAuthHeader(null));
        }

        [Fact]
        public void AppResultToStringArray_TurnsNullIntoEmpty()
        {
            // The array lists Version, ErrorCode, ErrorMessage in that order, with null turned
            // into an empty string.
            var result = new AppSecurityVersionResult { Version = "7.1", ErrorCode = null, ErrorMessage = "x" };
            Assert.Equal(new[] { "7.1", "", "x" }, result.AppResultToStringArray());
        }

        [Fact]
        public void AppConfiguration_DerivesFromGlobalConnection()
        {
            // SqlServerName is the Data Source value. CwLookupConnectionString swaps only the
            // Initial Catalog for cw_lookup and keeps every other part in place. Without a
            // connection string, both come back empty.
            var config = new AppConfiguration { GlobalConnectionString = "Data Source=sql01;Initial Catalog=global;User ID=u;Password=p" };
            Assert.Equal("sql01", config.SqlServerName);
            Assert.Equal("Data Source=sql01;Initial Catalog=cw_lookup;User ID=u;Password=p", config.CwLookupConnectionString);

            var unset = new AppConfiguration();
            Assert.Equal(string.Empty, unset.SqlServerName);
            Assert.Equal(string.Empty, unset.CwLookupConnectionString);
        }
    }
}
