using System;
using System.IO;
using FBTree;

namespace FB2XMLExport
{
	/// <summary>
	/// FB2XMLExport config.xml [user [FB1,FB2,...]]: does the part of the outside program that prepares the
	/// web client's (TBIMS) export folder through the COM-visible FB2XML: the theme tree of the Fachbereiche
	/// (all the user may read, or the ones named) and the list of zoom folders. Relative folders in the
	/// configuration count from its own folder.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("Aufruf: FB2XMLExport config.xml [Benutzer [Fachbereich1,Fachbereich2,...]]");
				return 2;
			}
			string config = Path.GetFullPath(args[0]);
			string user = args.Length > 1 ? args[1] : "";
			Environment.CurrentDirectory = Path.GetDirectoryName(config);
			IFB2XML exporter = new FB2XML();
			try
			{
				int tree = exporter.GetFachbereicheTree(config, user, args.Length > 2 ? args[2] : "");
				int zooms = exporter.GetZoomMappe(config, user);
				Console.WriteLine("Themenbaum: " + tree + ", Zoommappen: " + zooms + " (1 = geschrieben), Exportverzeichnis: " + FB2XML.save2Dir);
				return tree == 1 && zooms == 1 ? 0 : 1;
			}
			catch (Exception ex)
			{
				// e.g. no fb.lst in the export folder
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
