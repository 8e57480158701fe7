/*
 * Looks up a localized message by key in this namespace's Resources table; the connection
 * exception messages use it.
 */
using System;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.ADF.Connection
{
	[Serializable]
	internal static class ResourceUtility
	{
		internal static string GetResourceString(string name)
		{
			return ESRI.ArcGIS.ADF.Resources.ResourceUtility.GetString(typeof(ResourceUtility).Namespace + ".Resources.Resources", name, typeof(ResourceUtility));
		}
	}
}
