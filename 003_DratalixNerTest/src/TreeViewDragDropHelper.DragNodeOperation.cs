/*
 * Runs one drag of a tree node. Run selects the node and starts a blocking DoDragDrop, passing
 * this object as the drag data. While the drag lasts, the tree's DragOver handler gets the object
 * back through Extract and calls OnDragOver. OnDragOver highlights the node under the cursor and
 * allows a Move only if the parent's CanDrag approves that target.
 */
namespace Dratalix.Ner.Test
{
	internal partial class TreeViewDragDropHelper
	{
		private class DragNodeOperation
		{
			private TreeViewDragDropHelper fParent;

			private System.Windows.Forms.TreeNode fNode;

			private System.Windows.Forms.TreeNode fNodeDragTo;

			private System.Windows.Forms.TreeView fTree
			{
				get
				{
					return fParent.fTreeView;
				}
			}

			public System.Windows.Forms.TreeNode Node
			{
				get
				{
					return fNode;
				}
			}

			public System.Windows.Forms.TreeNode NodeDragTo
			{
				get
				{
					return fNodeDragTo;
				}
				set
				{
					// Colours change only when the target changes. The old target gets the tree's
					// own colours back before the new one is highlighted. A null target leaves
					// nothing highlighted.
					if (!(fNodeDragTo == value))
					{
						HighlightNodeDragTo = false;
						fNodeDragTo = value;
						HighlightNodeDragTo = true;
					}
				}
			}

			private bool HighlightNodeDragTo
			{
				set
				{
					if (value)
					{
						if (fNodeDragTo != null)
						{
							fNodeDragTo.BackColor = System.Drawing.SystemColors.Highlight;
							fNodeDragTo.ForeColor = System.Drawing.SystemColors.HighlightText;
						}
					}
					else if (fNodeDragTo != null)
					{
						fNodeDragTo.BackColor = fTree.BackColor;
						fNodeDragTo.ForeColor = fTree.ForeColor;
					}
				}
			}

			public DragNodeOperation(TreeViewDragDropHelper parent, System.Windows.Forms.TreeNode node)
			{
				fParent = parent;
				fNode = node;
			}

			public System.Windows.Forms.DragDropEffects Run()
			{
				fTree.SelectedNode = fNode;
				// This call blocks until the drop or cancel.
				System.Windows.Forms.DragDropEffects result = fTree.DoDragDrop(this, System.Windows.Forms.DragDropEffects.Move);
				// The drag is over, so the last highlighted target gets its normal colours back.
				HighlightNodeDragTo = false;
				return result;
			}

			public static DragNodeOperation Extract(System.Windows.Forms.IDataObject source)
			{
				// Returns null when the data holds no DragNodeOperation.
				return source.GetData(typeof(DragNodeOperation)) as DragNodeOperation;
			}

			private System.Windows.Forms.TreeNode CalcNodeAt(System.Windows.Forms.DragEventArgs e)
			{
				// The event's X and Y are screen coordinates, so they are converted to the tree's
				// client area before the hit test.
				System.Drawing.Point pt = fTree.PointToClient(new System.Drawing.Point(e.X, e.Y));
				return fTree.GetNodeAt(pt);
			}

			private bool CanMoveToNode(System.Windows.Forms.TreeNode nodeToDrag)
			{
				// Dropping a node onto itself is refused. A null target, meaning empty space,
				// still goes to CanDrag.
				if (nodeToDrag == Node)
				{
					return false;
				}
				return fParent.CanDrag(Node, nodeToDrag);
			}

			public void OnDragOver(System.Windows.Forms.DragEventArgs e)
			{
				// The effect starts as None, so every target that isn't approved shows the no-drop
				// cursor.
				e.Effect = System.Windows.Forms.DragDropEffects.None;
				NodeDragTo = CalcNodeAt(e);
				if (CanMoveToNode(NodeDragTo))
				{
					e.Effect = System.Windows.Forms.DragDropEffects.Move;
				}
			}
		}
	}
}
