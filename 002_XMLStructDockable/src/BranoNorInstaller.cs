/*
 * Installs a bundled TrueType font while setup runs. Install finds the font relative to the
 * installed assembly. RegisterFont then copies it into the Windows Fonts folder, reads its family
 * name, loads it with AddFontResource and records it under the machine's Fonts registry key.
 * Uninstall leaves the font in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ESRI.ArcGIS.Framework;

namespace XMLStructDockable
{
	[RunInstaller(true)]
	public class BranoNorInstaller : Installer
	{
		private IContainer components;

		public BranoNorInstaller()
		{
			InitializeComponent();
		}

		#region Font installation

		[DllImport("gdi32", EntryPoint = "AddFontResource", CharSet = CharSet.Ansi)]
		public static extern int AddFontResourceA(string lpFileName);

		[DllImport("gdi32.dll")]
		private static extern int AddFontResource(string lpszFilename);

		[DllImport("gdi32.dll")]
		private static extern int CreateScalableFontResource(
			uint fdwHidden,
			string lpszFontRes,
			string lpszFontFile,
			string lpszCurrentPath);
		// http://msdn.microsoft.com/en-us/library/aa947277.aspx

		private static void RegisterFont(string contentFontName)
		{
			string fontFileName = Path.GetFileName(contentFontName);
			// Test if font is already installed
			string finalFontPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fontFileName);
			// A file of the same name already in the Fonts folder counts as installed, so a
			// repeated install copies and registers nothing.
			if (!File.Exists(finalFontPath))
			{
				// Copy Font
				File.Copy(Path.Combine(Directory.GetCurrentDirectory(), contentFontName), finalFontPath);
				// Find real fontname (could differ from the file name)
				PrivateFontCollection fontPFC = new PrivateFontCollection();
				fontPFC.AddFontFile(finalFontPath);
				// The registry value is named after the font's family, which can differ from the
				// file name, and its data holds only the bare file name.
				string realFontName = fontPFC.Families[0].Name;
				fontPFC.Dispose();
				// Adding installed Path to installed fonts
				AddFontResource(finalFontPath);
				// Inform Environment of installed Font, can be improved to give a clear Value if to be Deleted on uninstall
				Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", realFontName, fontFileName, RegistryValueKind.String);
			}
		}

		#endregion

		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
			// assemblypath is the installed assembly's full path, so the font comes from a
			// Ressources folder beside the assembly's parent directory. Because this path is
			// absolute, the Path.Combine with the current directory inside RegisterFont returns it
			// unchanged.
			RegisterFont(Path.GetDirectoryName(Context.Parameters["assemblypath"]) + @"\..\Ressources\GFI.ttf");
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
		}
	}
}
