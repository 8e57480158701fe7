using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.NetworkAnalyst;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesOleDB;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.Analyst3D;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;


namespace XMLStructDockable
{
	/// <summary>
	/// Summary description for TBatArcGISToolbar.
	/// </summary>
	[Guid("9e25df0e-582b-4b3d-bee3-3a1771c3953f")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("XMLStructDockable.TBatArcGISToolbar")]
	public sealed class TBatArcGISToolbar : BaseToolbar
	{
		#region COM Registration Function(s)
		[ComRegisterFunction()]
		[ComVisible(false)]
		static void RegisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryRegistration(registerType);
		}

		[ComUnregisterFunction()]
		[ComVisible(false)]
		static void UnregisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryUnregistration(registerType);
		}

		#region ArcGIS Component Category Registrar generated code
		/// <summary>
		/// Required method for ArcGIS Component Category registration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryRegistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			// Registers the toolbar in the ArcMap command bars category. Without this, the toolbar
			// does not appear in the application's list of toolbars.
			MxCommandBars.Register(regKey);
		}
		/// <summary>
		/// Required method for ArcGIS Component Category unregistration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryUnregistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommandBars.Unregister(regKey);
		}

		#endregion
		#endregion

		/// <summary>
		/// Items are referenced by ProgID, so those commands must be registered for the toolbar to
		/// show them. BeginGroup puts a separator before the next item.
		/// </summary>
		public TBatArcGISToolbar()
		{
			AddItem("XMLStructDockable.CommandDockableWindow1Command");

			BeginGroup();
			AddItem("XMLStructDockable.dwAdresssucheCommand");
			AddItem("XMLStructDockable.CommanddwALBSuchenCommandNAS");
			AddItem("XMLStructDockable.ALBInfoSelectNAS");

			BeginGroup();
			AddItem("XMLStructDockable.CommandZoomMappeSaveDwCommand");
		}

		public override string Caption
		{
			get 
			{ 
				//The caption currently appears in the list of available toolbars.
				return "Themenbrowser V " + Assembly.GetExecutingAssembly().GetName().Version.ToString(); ; 
			}
		}
		public override string Name
		{
			get 
			{ 
				//The name of the toolbar
				return "TBatArcGISToolbar";
			}
		}
	}
}
