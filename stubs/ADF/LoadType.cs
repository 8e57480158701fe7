// Stand-in for ESRI.ArcGIS.ADF.LoadType (ESRI ADF core): where XmlHelper.LoadXML takes its XML from.
namespace ESRI.ArcGIS.ADF
{
	public enum LoadType
	{
		/// <summary>A file path; a relative path is taken from the current directory, else from the program's folder.</summary>
		RelativePath,
		/// <summary>A URL, fetched with WebRequest.</summary>
		WebRequest,
		/// <summary>The XML text itself.</summary>
		Xml
	}
}
