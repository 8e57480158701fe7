using System.Windows.Forms;

namespace XMLStructDockable
{
	static class ExtensionMethods
	{
		public static void RemoveMe(this TreeNode tn)
		{
			if (tn == null) return;
			// Before removing the node's only child, the parent's icon is switched to 2, unless
			// either node uses icon 3.
			if (tn.ImageIndex != 3 && tn.Parent != null && tn.Parent.ImageIndex != 3 && tn.Parent.Nodes.Count == 1)
			{
				tn.Parent.ImageIndex = 2;
				tn.Parent.SelectedImageIndex = 2;
			}
			tn.Remove(); // Achtung: wenn parentimagindex=2 wird ein Nachbar ausgewählt, daher oben ersetzt
		}
	}
}
