/*
 * Creates XML elements that carry a single text value, for use when building documents through an
 * XmlDocument.
 */
using System.Xml;

namespace XMLStructDockable
{
    internal class XMLUtils
    {
        public static string ogcNamespaceUri = "http://www.opengis.net/ogc";

        public static XmlNode CreateTextNode(XmlDocument docXML, string NodeName, string NodeValue)
        {
            System.Xml.XmlNode xmlN = null;
            // Only the literal ogc: prefix selects the namespace; any other name is created with
            // no namespace URI.
            if (NodeName.StartsWith("ogc:"))
            {
                xmlN = docXML.CreateElement(NodeName, ogcNamespaceUri);
            }
            else
            {
                xmlN = docXML.CreateElement(NodeName);
            }
            xmlN.InnerText = NodeValue;
            return xmlN;
        }
    }
}
