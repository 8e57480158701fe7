/*
 * Wraps a native licensing library for the ThemenBrowser. The constructor loads gfivbtools.dll
 * from the Ressources folder and sets TBInstalled only if the file exists and loading throws
 * nothing. TBPlusLicensed initialises the library for a window and then accepts either a full
 * licence or a day count within the allowed range. ShowInfo asks the library to show the current
 * licence status.
 */
using System;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace XMLStructDockable
{
	class TBPlusLicense
	{
		#region "Struktur für Lizenz"
		private enum LicDef
		{
			licNONE = 0,
			licFALSE = 1,
			licEVAL = 2,
			licFULL = 3
		}
		public bool TBInstalled = false;
		#endregion
		#region "DLL Import's"
		//Library Loader
		[DllImport("kernel32", EntryPoint = "LoadLibrary")]
		public static extern int LoadLibrary(string librayName);

		//Lizensierung initialisieren
		[DllImport("gfivbtools.dll", EntryPoint = "Init",
		CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern bool InitLicense(int hwnd, string AppName, string AppExe, string DefLic);

		[DllImport("gfivbtools.dll", EntryPoint = "UseShare",
		CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int CountDays();

		//Lizensierung prüfen
		[DllImport("gfivbtools.dll", EntryPoint = "ShowVersion",
		CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern void CheckLicense(ref StringBuilder sb, ref int licDays, 
			ref int licFiles, ref int licTyp);

		//Lizensierung prüfen
		[DllImport("gfivbtools.dll", EntryPoint = "TestVersion",
		CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern void InfoLicense();


		#endregion

		#region "Allgemeine Variable"
		private string sInstallDirTB = "";
		private string sProgramDirTB = "";

		#endregion
		public TBPlusLicense()
		{
			try
			{
				//Lizensierung
				string libraryName = DockableWindow1Command.ProgramDir + @"\..\Ressources\gfivbtools.dll";
				if (!File.Exists(libraryName)) return;

				// Loading the library by its full path first lets the later gfivbtools.dll imports
				// bind to this module, which is already loaded.
				int liHandLibrary = LoadLibrary(libraryName);
				
				TBInstalled = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public bool TBPlusLicensed(int Handle)
		{
			try
			{
				//-----------
				//Lizensierung
				//-----------
				int hWndParent = Handle;
				string AppName = "ThemenBrowser";
				string AppExe = DockableWindow1Command.ProgramDir + @"\BranoNor.dll";
				string DefLic = "0100EAL";  //Standardlizenz


				int days = 0;
				int files = 0;
				int lictype = 0;

				// If initialisation fails, no check runs and the result is false.
				if (InitLicense(hWndParent,AppName,AppExe,DefLic ))
				{
					StringBuilder sb = new StringBuilder("  ");
					CheckLicense(ref sb,ref days, ref files, ref lictype);

					int days2 = CountDays();

					// A lictype of 3, which equals licFULL, passes outright. Otherwise CountDays
					// must lie in 1..days. For example, with days 30 a count of 12 passes, while 0
					// or 31 fails.
					return ((lictype == 3) || ((lictype != 3) &&
						((days2 <= days) && (days2 > 0))));
				}
				else return false;
			}
			catch (Exception ex)
			{
				// Any exception is shown to the user, and the check then reports the product as
				// unlicensed.
				MessageBox.Show(ex.Message);				 
			}
			return false;

		}

		public void ShowInfo()
		{
			//Zeigt den aktuellen Lizenzstatus
			InfoLicense();
		}

	}
}
