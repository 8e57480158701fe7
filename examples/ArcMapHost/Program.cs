// Host example: plays ArcMap's part for the add-in (stand-in application, toolbar, one main window).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;

namespace ArcMapHost
{
	/// <summary>
	/// Holds one toolbar entry: the ProgID it was created from, whether it starts a group, the
	/// command object (null when the ProgID yields no ICommand) and the button that shows it.
	/// </summary>
	public class HostItem
	{
		public string ProgID;
		public bool Group;
		public ICommand Command;
		public Button Button;
	}

	public class HostForm : Form
	{
		public ApplicationClass App = new ApplicationClass();
		public IToolBarDef Toolbar;
		public List<HostItem> Items = new List<HostItem>();
		public ListBox LayerList = new ListBox();
		public Panel MapArea = new Panel();
		public Panel DockArea = new Panel();
		private FlowLayoutPanel bar = new FlowLayoutPanel();
		private Timer timer = new Timer();

		public HostForm()
		{

			Size = new Size(1200, 750);
			bar.Dock = DockStyle.Top;
			bar.Height = 34;
			DockArea.Dock = DockStyle.Right;
			DockArea.Width = 380;
			LayerList.Dock = DockStyle.Left;
			LayerList.Width = 200;
			MapArea.Dock = DockStyle.Fill;
			MapArea.BackColor = Color.White;
			// WinForms docks the last-added control first, so the toolbar panel takes the full top
			// width, DockArea and LayerList then take the right and left edges, and MapArea fills
			// what remains.
			Controls.Add(MapArea);
			Controls.Add(LayerList);
			Controls.Add(DockArea);
			Controls.Add(bar);
			App.DockArea = DockArea;
			// Die Klassen des Add-Ins werden über ihre ProgIDs gefunden: die Assembly muss geladen sein
			System.Reflection.Assembly.Load("BranoNor");

			// Der Werkzeugkasten und seine Einträge, wie ArcMap sie über die ProgIDs anlegt
			Toolbar = ComRegistry.CreateObject("XMLStructDockable.TBatArcGISToolbar") as IToolBarDef;
			Text = "ArcMap (Host) - " + Toolbar.Caption;
			// These two lists run in parallel: index i of groups belongs to index i of progIDs.
			List<string> progIDs = new List<string>();
			List<bool> groups = new List<bool>();
			for (int i = 0; i < Toolbar.ItemCount; i++)
			{
				IItemDef def = new ItemDefClass();
				Toolbar.GetItemInfo(i, def);
				progIDs.Add(def.ID);
				groups.Add(def.Group);
			}
			// Das registrierte Werkzeug, wie ein Benutzer es über "Anpassen" hinzufügt
			progIDs.Add("XMLStructDockable.ToolSetTransparency");
			groups.Add(true);
			for (int i = 0; i < progIDs.Count; i++)
				AddItem(progIDs[i], groups[i]);

			// The list index matches the focus map's layer index; the check skips -1 (nothing
			// selected) and any index past the current layer count.
			LayerList.SelectedIndexChanged += delegate
			{
				IMxDocument doc = App.Document as IMxDocument;
				if (LayerList.SelectedIndex >= 0 && LayerList.SelectedIndex < doc.FocusMap.LayerCount)
					((MxDocumentClass)doc).SelectedLayer = doc.FocusMap.get_Layer(LayerList.SelectedIndex);
			};
			// Mouse events on the map panel go only to the active tool, with the shift state
			// always 0 and panel client coordinates.
			MapArea.MouseDown += delegate (object s, MouseEventArgs e) { if (App.ActiveTool != null) App.ActiveTool.OnMouseDown(Button(e), 0, e.X, e.Y); };
			MapArea.MouseMove += delegate (object s, MouseEventArgs e) { if (App.ActiveTool != null) App.ActiveTool.OnMouseMove(Button(e), 0, e.X, e.Y); };
			MapArea.MouseUp += delegate (object s, MouseEventArgs e) { if (App.ActiveTool != null) App.ActiveTool.OnMouseUp(Button(e), 0, e.X, e.Y); };
			timer.Interval = 500;
			timer.Tick += delegate { RefreshState(); };
			timer.Start();
			RefreshState();
		}

		/// <summary>
		/// Maps the WinForms button to the numeric codes the tool methods receive: right 2, middle
		/// 4, anything else 1.
		/// </summary>
		private static int Button(MouseEventArgs e)
		{
			return e.Button == MouseButtons.Right ? 2 : (e.Button == MouseButtons.Middle ? 4 : 1);
		}

		private void AddItem(string progID, bool group)
		{
			HostItem item = new HostItem { ProgID = progID, Group = group };
			item.Command = ComRegistry.CreateObject(progID) as ICommand;
			item.Button = new Button { AutoSize = true, Height = 28 };
			// The first item gets no group gap, even when it is flagged as a group.
			if (group && Items.Count > 0)
				item.Button.Margin = new Padding(16, 3, 3, 3);
			if (item.Command == null)
			{
				// Wie ArcMap: ein nicht registrierter Eintrag erscheint als fehlend
				item.Button.Text = "Fehlt: " + progID;
				item.Button.Enabled = false;
			}
			else
			{
				// OnCreate runs before Caption and Tooltip are read, so the command is already
				// hooked to App when it supplies them.
				item.Command.OnCreate(App);
				item.Button.Text = item.Command.Caption;
				item.Button.Click += delegate { Click(item); };
				ToolTip tip = new ToolTip();
				tip.SetToolTip(item.Button, item.Command.Tooltip);
			}
			Items.Add(item);
			bar.Controls.Add(item.Button);
		}

		/// <summary>
		/// A tool becomes the active tool, and a different previously active tool is deactivated
		/// first; clicking the already active tool does not deactivate it. OnClick runs for tools
		/// and plain commands alike.
		/// </summary>
		public void Click(HostItem item)
		{
			ITool tool = item.Command as ITool;
			if (tool != null)
			{
				if (App.ActiveTool != null && App.ActiveTool != tool)
					App.ActiveTool.Deactivate();
				App.ActiveTool = tool;
			}
			item.Command.OnClick();
			RefreshState();
		}

		/// <summary>
		/// Runs every 500 ms and after each click, so button states follow whatever the commands
		/// report at that moment.
		/// </summary>
		public void RefreshState()
		{
			foreach (HostItem item in Items)
			{
				if (item.Command == null)
					continue;
				item.Button.Enabled = item.Command.Enabled;
				// A button is highlighted when its command reports Checked or when it is the
				// active tool.
				bool active = item.Command.Checked || (App.ActiveTool != null && App.ActiveTool == item.Command);
				item.Button.BackColor = active ? Color.LightSteelBlue : SystemColors.Control;
			}
			IMap map = (App.Document as IMxDocument).FocusMap;
			List<string> names = new List<string>();
			for (int i = 0; i < map.LayerCount; i++)
				names.Add(map.get_Layer(i).Name);
			// The list is rebuilt only when names or order differ. For example, layers A,B against
			// list entries A,B,C differ in count and trigger a rebuild; an unchanged list keeps
			// the user's selection.
			bool same = names.Count == LayerList.Items.Count;
			for (int i = 0; same && i < names.Count; i++)
				same = names[i] == (string)LayerList.Items[i];
			if (!same)
			{
				LayerList.Items.Clear();
				LayerList.Items.AddRange(names.ToArray());
			}
		}
	}

	static class Program
	{
		/// <summary>
		/// WinForms and the COM objects created here need a single-threaded apartment on the UI
		/// thread.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new HostForm());
		}
	}
}
