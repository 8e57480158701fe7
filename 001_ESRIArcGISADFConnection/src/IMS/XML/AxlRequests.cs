/*
 * Builds ArcXML request strings. GetClientServices returns a fixed tag. The other three builders
 * each put a new XmlDocument in the thread-static field, add a UTF-8 declaration, wrap one request
 * element in REQUEST under an ARCXML root with version 1.1, and return the serialized text. No
 * call order is needed between them.
 */
using System;
using System.Xml;

namespace ESRI.ArcGIS.ADF.Connection.IMS.XML
{
	[Serializable]
	public class AxlRequests
	{
		public AxlRequests(){}

		/// <summary>
		/// Each thread has its own document. Each builder replaces doc before it uses it.
		/// </summary>
		[ThreadStatic]
		private static XmlDocument doc;

		public static string GetClientServices()
		{
			// The tag is returned bare, with no XML declaration or ARCXML root, unlike the other
			// builders.
			return "<GETCLIENTSERVICES/>";
		}

		public static string GetServiceInfo()
		{
			// AXL Request--->GET_SERVICE_INFO
			doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", ""));

			// ARCXML tag
			XmlElement arcXmlTag = doc.CreateElement("ARCXML");
			arcXmlTag.SetAttribute("version", "1.1");

			// REQUEST tag
			XmlElement requestTag = doc.CreateElement("REQUEST");

			// GET_SERVICE_INFO tag
			XmlElement getServiceInfoTag = doc.CreateElement("GET_SERVICE_INFO");
			// With all five boolean flags false, the request asks for only the basic service
			// description.
			getServiceInfoTag.SetAttribute("toc", "false");
			getServiceInfoTag.SetAttribute("toctype", "png");
			getServiceInfoTag.SetAttribute("renderer", "false");
			getServiceInfoTag.SetAttribute("extensions", "false");
			getServiceInfoTag.SetAttribute("fields", "false");
			getServiceInfoTag.SetAttribute("envelope", "false");
			requestTag.AppendChild(getServiceInfoTag);

			arcXmlTag.AppendChild(requestTag);
			// The root is appended after the declaration, so the declaration comes first in
			// OuterXml, as XML requires.
			doc.AppendChild(arcXmlTag);

			return doc.OuterXml;
		}

		public static string GetAllServiceInfo()
		{
			// AXL Request--->GET_SERVICE_INFO
			doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", ""));

			// ARCXML tag
			XmlElement arcXmlTag = doc.CreateElement("ARCXML");
			arcXmlTag.SetAttribute("version", "1.1");

			// REQUEST tag
			XmlElement requestTag = doc.CreateElement("REQUEST");

			// GET_SERVICE_INFO tag
			XmlElement getServiceInfoTag = doc.CreateElement("GET_SERVICE_INFO");
			// Same element as in GetServiceInfo, but every boolean flag is true, so the reply
			// includes the table of contents, renderers, extensions, fields and envelope.
			getServiceInfoTag.SetAttribute("toc", "true");
			getServiceInfoTag.SetAttribute("toctype", "png");
			getServiceInfoTag.SetAttribute("renderer", "true");
			getServiceInfoTag.SetAttribute("extensions", "true");
			getServiceInfoTag.SetAttribute("fields", "true");
			getServiceInfoTag.SetAttribute("envelope", "true");
			requestTag.AppendChild(getServiceInfoTag);

			arcXmlTag.AppendChild(requestTag);
			doc.AppendChild(arcXmlTag);

			return doc.OuterXml;
		}

		public static string GetFullExtent(double width, double height)
		{
			// AXL Request--->GET_FULL_EXTENT
			doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", ""));

			// ARCXML tag
			XmlElement arcXmlTag = doc.CreateElement("ARCXML");
			arcXmlTag.SetAttribute("version", "1.1");

			// REQUEST tag
			XmlElement requestTag = doc.CreateElement("REQUEST");

			// GET_IMAGE tag
			XmlElement getImageTag = doc.CreateElement("GET_IMAGE");
			// GET_IMAGE carries only the image size and no ENVELOPE element.
			XmlElement propertiesTag = doc.CreateElement("PROPERTIES");
			XmlElement imageSizeTag = doc.CreateElement("IMAGESIZE");
			// The invariant culture keeps a period as the decimal mark whatever the thread
			// culture. For example, 800.5 is written as "800.5" and not "800,5".
			imageSizeTag.SetAttribute("width", Convert.ToString(width, System.Globalization.CultureInfo.InvariantCulture));
			imageSizeTag.SetAttribute("height", Convert.ToString(height, System.Globalization.CultureInfo.InvariantCulture));
			propertiesTag.AppendChild(imageSizeTag);
			getImageTag.AppendChild(propertiesTag);
			requestTag.AppendChild(getImageTag);

			arcXmlTag.AppendChild(requestTag);
			doc.AppendChild(arcXmlTag);

			return doc.OuterXml;
		}
	}
}
