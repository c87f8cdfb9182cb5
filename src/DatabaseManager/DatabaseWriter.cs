/*
 * Serializes a VirtualDJ_Database to a file as indented UTF-8 XML, overwriting any existing file
 * at that path.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DatabaseManager
{
    public class DatabaseWriter
    {

        public void WriteDatabase(VirtualDJ_Database aDatabase, string aPath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(VirtualDJ_Database));

                XmlWriterSettings settings = new XmlWriterSettings();
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();

                // Unlike the reader, writing fails with an exception when the data holds
                // characters not allowed in XML.
                settings.CheckCharacters = true;
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = " ";

                // An empty prefix and namespace keep XmlSerializer from adding the xsi and xsd
                // namespace declarations to the root element.
                namespaces.Add("", "");

                using (XmlWriter writer = XmlWriter.Create(aPath, settings))
                {
                    serializer.Serialize(writer, aDatabase, namespaces);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
