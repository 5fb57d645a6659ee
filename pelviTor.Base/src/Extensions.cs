/*
 * Conversion helpers between XML forms. ToDynamic passes through JSON to build an ExpandoObject.
 * ToXml serializes any object with XmlSerializer and moves every element into the service
 * namespace. ToSqlXml wraps a string for SQL XML use.
 */
using System.Data.SqlTypes;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace pelviTor.Base
{
    public static class Extensions
    {
        public static ExpandoObject ToDynamic(this XmlDocument xmlDocument)
        {
            // For example, <a><b>1</b></a> becomes {"a":{"b":"1"}}, so the result's a.b is the
            // string "1".
            return JsonConvert.DeserializeObject<ExpandoObject>(JsonConvert.SerializeXNode(
                XDocument.Parse(xmlDocument.OuterXml)));
        }

        public static XDocument ToXml<T>(this T input)
        {
            var xsSubmit = new XmlSerializer(typeof(T));
            var xsn = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the xsi and xsd declarations
            // off the root.
            xsn.Add(string.Empty, string.Empty);
            var sb = new StringBuilder();

            using (var writer = XmlWriter.Create(sb))
            {
                xsSubmit.Serialize(writer, input, xsn);
                var xdoc = XDocument.Parse(sb.ToString());
                XNamespace xmlns = "http://www.isalushealthcare.webservices/";

                // XDocument.Descendants includes the root, so every element, root included, is
                // renamed; attributes keep their names.
                xdoc.Descendants().ToList().ForEach(el =>
                {
                    el.Name = xmlns + el.Name.LocalName; 
                });

                return xdoc;
            }
        }

        public static SqlXml ToSqlXml(this string input)
        {
            using (var sReader = new StringReader(input))
            using (var xReader = new XmlTextReader(sReader) { XmlResolver = null })
            {
                return new SqlXml(xReader);
            }
        }
    }
}
