/*
 * Starts the host on a reset add-in and checks the toolbar: its caption and name, the six items'
 * ProgIDs and group flags in order, and a command for every item. Each toggle command must show
 * exactly one visible window in the dock area and hide it on a second click. The ALBInfoSelectNAS
 * item must become the active tool.
 */
using System.Linq;
using ArcMapHost;
using ESRI.ArcGIS.Framework;
using Xunit;

namespace Tests.AddIn
{
	public class HostTests
	{
		[Fact]
		public void HostStartsToolbarWithItemsAndToggleWindows()
		{
			TestUtil.ResetAddIn();
			using (HostForm host = new HostForm())
			{
				host.Show();
				Assert.StartsWith("Themenbrowser V ", host.Toolbar.Caption);
				Assert.Equal("TBatArcGISToolbar", host.Toolbar.Name);
				Assert.Equal(new[] { "CommandDockableWindow1Command", "dwAdresssucheCommand", "CommanddwALBSuchenCommandNAS", "ALBInfoSelectNAS", "CommandZoomMappeSaveDwCommand", "ToolSetTransparency" },
					host.Items.Select(i => i.ProgID.Substring("XMLStructDockable.".Length)));
				Assert.Equal(new[] { false, true, false, false, true, true }, host.Items.Select(i => i.Group));
				Assert.All(host.Items, i => Assert.NotNull(i.Command));

				// Each toggle command shows its dockable window in the dock area and hides it again
				foreach (HostItem item in host.Items.Where(i => i.ProgID.Contains("Command")))
				{
					Assert.True(item.Command.Enabled, item.ProgID);
					host.Click(item);
					Assert.True(item.Command.Checked, item.ProgID);
					Assert.Equal(1, host.DockArea.Controls.Cast<System.Windows.Forms.Control>().Count(c => c.Visible));
					host.Click(item);
					Assert.False(item.Command.Checked, item.ProgID);
				}
				// A tool becomes the current tool
				HostItem tool = host.Items.Single(i => i.ProgID.EndsWith("ALBInfoSelectNAS"));
				host.Click(tool);
				Assert.Same(tool.Command, host.App.ActiveTool);
			}
		}
	}
}
