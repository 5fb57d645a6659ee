/*
 * Applies an XSLT stylesheet to XML data, both given as SqlXml, and returns the output as SqlXml.
 * The stylesheet is compiled on every call, and the output is written to a memory stream and then
 * read back.
 */
using System.Data.SqlTypes;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Text;

namespace pelviTor.Base
{
    public static class XSLTTransform
    {
        public static SqlXml Transform(SqlXml inputDataXML, SqlXml inputTransformXML)
        {
            using (var memStream = new MemoryStream())
            {
                var xslComp = new XslCompiledTransform();
                xslComp.Load(inputTransformXML.CreateReader());

                using (var xmlTW = new XmlTextWriter(memStream, Encoding.Default))
                {
                    xslComp.Transform(inputDataXML.CreateReader(), null, xmlTW, null);

                    // Rewinds to the start so the reader sees the whole transformed output.
                    memStream.Seek(0, SeekOrigin.Begin);
                    using (var xmlTR = new XmlTextReader(memStream))
                    {
                        var transformedSqlXml = new SqlXml(xmlTR);

                        xmlTR.Close();
                        xmlTW.Close();
                        memStream.Close();

                        return transformedSqlXml;
                    }
                }
            }
        }
    }
}
