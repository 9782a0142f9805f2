/*
 * Adds node drag-and-drop within one TreeView. A left-button ItemDrag starts a DragNodeOperation.
 * Each DragOver asks the Dragged subscribers whether that target is allowed, and any of them can
 * veto it by setting Cancel. When the drag ends in a Move onto a different node, Dropped is
 * raised. DraggedItem and DragToItem are set just before each event so that handlers can read the
 * pair.
 */
namespace Dratalix.Ner.Test
{
	internal partial class TreeViewDragDropHelper
	{
		private System.Windows.Forms.TreeView fTreeView;

		/// <summary>
		/// One arguments instance is reused for every Dragged call, so Cancel must be reset before
		/// each call.
		/// </summary>
		private System.ComponentModel.CancelEventArgs fArgs = new System.ComponentModel.CancelEventArgs();

		public System.Windows.Forms.TreeNode DraggedItem
		{
			get;
			private set;
		}

		public System.Windows.Forms.TreeNode DragToItem
		{
			get;
			private set;
		}

		public event System.ComponentModel.CancelEventHandler Dragged;

		public event System.EventHandler Dropped;

		public TreeViewDragDropHelper(System.Windows.Forms.TreeView tree)
		{
			fTreeView = tree;
			fTreeView.DragOver += fTreeView_DragOver;
			fTreeView.ItemDrag += fTreeView_ItemDrag;
		}

		private bool CanDrag(System.Windows.Forms.TreeNode draggedItem, System.Windows.Forms.TreeNode dragToItem)
		{
			if (Dragged == null)
			{
				// With no subscribers, every target except the dragged node itself is accepted.
				return true;
			}
			fArgs.Cancel = false;
			DraggedItem = draggedItem;
			DragToItem = dragToItem;
			Dragged(this, fArgs);
			return !fArgs.Cancel;
		}

		private void Drop(System.Windows.Forms.TreeNode draggedItem, System.Windows.Forms.TreeNode dragToItem)
		{
			if (Dropped != null)
			{
				DraggedItem = draggedItem;
				DragToItem = dragToItem;
				Dropped(this, System.EventArgs.Empty);
			}
		}

		private void fTreeView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// Only left-button drags start an operation.
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
			{
				return;
			}
			try
			{
				// AllowDrop is forced on so that the tree receives DragOver events during Run,
				// then set back to its earlier value.
				bool allowDrop = fTreeView.AllowDrop;
				fTreeView.AllowDrop = true;
				DragNodeOperation dragNodeOperation = new DragNodeOperation(this, e.Item as System.Windows.Forms.TreeNode);
				global::System.Windows.Forms.DragDropEffects dragDropEffects = dragNodeOperation.Run();
				fTreeView.AllowDrop = allowDrop;
				// Dropped is raised only for a Move onto a node other than the dragged one.
				if (dragDropEffects == System.Windows.Forms.DragDropEffects.Move && !(dragNodeOperation.NodeDragTo == dragNodeOperation.Node))
				{
					Drop(dragNodeOperation.Node, dragNodeOperation.NodeDragTo);
				}
			}
			catch
			{
			}
		}

		private void fTreeView_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			{
				// Drags not started by this helper give null here, and the resulting exception
				// ends in the empty catch.
				DragNodeOperation dragNodeOperation = DragNodeOperation.Extract(e.Data);
				dragNodeOperation.OnDragOver(e);
			}
			catch
			{
			}
		}
	}
}
