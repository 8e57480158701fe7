// Stand-in for ESRI.ArcGIS.ADF.Resources.ResourceUtility (ESRI ADF core): reads a string from an assembly's resources.
using System;
using System.Collections;
using System.Resources;

namespace ESRI.ArcGIS.ADF.Resources
{
	public static class ResourceUtility
	{
		private static Hashtable m_managers = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// The string named name from the resource set baseName in type's assembly, in the current UI culture.
		/// Gives the name itself when the set or the string is missing, as callers format it inside throw expressions.
		/// </summary>
		public static string GetString(string baseName, string name, Type type)
		{
			string key = baseName + "|" + type.Assembly.FullName;
			ResourceManager manager = m_managers[key] as ResourceManager;
			if (manager == null)
				m_managers[key] = manager = new ResourceManager(baseName, type.Assembly);
			try
			{
				return manager.GetString(name) ?? name;
			}
			catch (MissingManifestResourceException)
			{
				return name;
			}
		}
	}
}
