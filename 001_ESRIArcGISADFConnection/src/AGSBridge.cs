/*
 * Creates the ArcGIS connection factory through reflection: the local connection assembly's full
 * name is looked up once and cached, then the factory type is created in the current application
 * domain.
 */
using System;
using System.Reflection;

namespace ESRI.ArcGIS.ADF.Connection
{
	class AGSBridge
	{		
		public static IServerConnectionFactory CreateArcGISConnectionFactory()
		{
			if (!string.IsNullOrEmpty(AssemblyName))
			{
				return System.AppDomain.CurrentDomain.CreateInstanceAndUnwrap(
				  AssemblyName,
				  "ESRI.ArcGIS.ADF.Connection.AGS.AGSServerConnectionFactory") as IServerConnectionFactory;
			}
			return null;
		}

		private static string assemblyName;
		private static string AssemblyName
		{
			get
			{
				// A failed load is not cached, so every later call tries the load again.
				if (string.IsNullOrEmpty(assemblyName))
				{
					Assembly localAssembly = Assembly.LoadWithPartialName(
					  "ESRI.ArcGIS.ADF.Connection.Local, Culture=neutral, PublicKeyToken=8fc3cc631e44ad86");
					if (localAssembly == null)
						return null;
					assemblyName = localAssembly.FullName;
				}
				return assemblyName;
			}
		}
	}
}
