/*
 * Passes one TreeNode with an event; the node is fixed at construction and read through tnTB.
 */
using System;
using System.Windows.Forms;

namespace XMLStructDockable
{
	public class TreeNodeEventArgs : EventArgs
	{
		private readonly TreeNode tn;

		public TreeNodeEventArgs(TreeNode tnTreeNode)
		{
			tn = tnTreeNode;
		}

		public TreeNode tnTB
		{
			get { return tn; }
		}
	}
}
