/*
 * A WinForms user control that shows folder names from a global record set as a tree and lets the
 * user pick one, rename it, add folders and subfolders, or move a folder by drag and drop. Each
 * node's Name holds the full colon-separated folder path, and its Text holds only the last part
 * shown to the user. The chosen path is kept in sFolder. Rebuild uses sFolder to reselect a node
 * after refilling the tree. Renames and drops send the old and new path to QueryUpdateFolder for
 * the record set's table. FolderProperty must be set before Rebuild runs, otherwise the tree stays
 * empty and nothing is written.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using cysafen;
using System.Windows.Forms.Design;
using System.Data;

namespace st
{
    public partial class FolderUserControl : UserControl
    {
        /// <summary>
        /// Set by the host; when it is non-null, a left click on an ordinary folder closes its
        /// drop-down.
        /// </summary>
        public IWindowsFormsEditorService editorService;
        /// <summary>
        /// Full path (node Name) of the chosen folder, updated by mouse presses, clicks,
        /// SelectNodeByName and renames.
        /// </summary>
        public string sFolder = "";
        /// <summary>
        /// Limits auto-expansion to the first Rebuild only.
        /// </summary>
        private bool bFirstBuild = true;
        /// <summary>
        /// Supplies the Recordset whose table is read and updated; when it is null, the tree has no
        /// data.
        /// </summary>
        public FolderProperty FolderProperty;

        // Location of the last mouse press on a node
        private Point ptLastMouseDown;

        public FolderUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Refills the tree only when the record set exists and has a "Folder" column. Nodes.Find
        /// matches node keys across all levels, so sFolder must hold a full path to be reselected.
        /// </summary>
        public void Rebuild()
        {
            treeView1.Nodes.Clear();
            BaseDataSet rs = GetGlobalRecordSet();
            if (rs != null && rs.HasColumn("Folder"))
            {
                List<TreeListItem> list = rs.GetFolderList(false, true);
                Globals.FillFolderTreeView(treeView1, list, true);
            }

            // Highlight matching folder name if found; otherwise, do nothing
            TreeNode[] nodes = string.IsNullOrEmpty(sFolder) ? null : treeView1.Nodes.Find(sFolder, true);
            if (nodes != null && nodes.Length > 0)
                treeView1.SelectedNode = nodes[0];

            int iCount = Globals.CountTreeNodes(treeView1);
            // Small trees open fully on the first build: 30 nodes expand, 31 stay collapsed.
            bool bExpand = (iCount <= 30);
            if (bFirstBuild && bExpand)
                treeView1.ExpandAll();

            bFirstBuild = false;
        }

        public void SelectNodeByName(string sNewName)
        {
            // Only the first key match is used; when nothing matches, the selection and sFolder
            // are left as they were.
            TreeNode[] nodes = treeView1.Nodes.Find(sNewName, true);
            if (nodes != null && nodes.Length > 0)
            {
                treeView1.SelectedNode = nodes[0];
                sFolder = treeView1.SelectedNode.Name;
            }
        }

        /// <summary>
        /// Returns null when FolderProperty or its Recordset is missing, and callers check for
        /// that; otherwise it asks the recordset for the global set of its own table.
        /// </summary>
        private BaseDataSet GetGlobalRecordSet()
        {
            if (FolderProperty != null && FolderProperty.Recordset != null)
            {
                string sTable = FolderProperty.Recordset.sDbTable;
                return FolderProperty.Recordset.GetGlobalRecordSet(sTable, true);
            }
            return null;
        }

        /// <summary>
        /// Same null rule, but returns just the table name, which the drop handler needs for its
        /// update query.
        /// </summary>
        private string GetGlobalRecordSetTable()
        {
            if (FolderProperty != null && FolderProperty.Recordset != null)
            {
                return FolderProperty.Recordset.sDbTable;
            }
            return null;
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {

        }

        /// <summary>
        /// Select the node under the mouse when the mouse button is depressed and remember the mouse location
        /// </summary>
        private void treeView1_MouseDown(object sender, MouseEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree == null)
                return;

            TreeNode node = tree.GetNodeAt(e.X, e.Y);
            if (node == null)
                return;

            // Selecting on press means the node under the pointer is already selected before click
            // and drag handlers run; a press on empty space changes nothing.
            tree.SelectedNode = node;
            ptLastMouseDown = e.Location;
            sFolder = node.Name;
        }

        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e == null || e.Node == null || e.Node.Name == null)
                return;
            TreeView tree = e.Node.TreeView;
            // Clicks on the expand/collapse glyph only toggle the node, with no selection change
            // or menu.
            if (tree.HitTest(e.Location).Location == TreeViewHitTestLocations.PlusMinus)
                return;

            if (e.Button == MouseButtons.Left)
            {
                sFolder = e.Node.Name;
                // A root node still keyed "New folder" opens the menu instead of closing the
                // drop-down.
                if (sFolder == "New folder")
                {
                    OpenRightClickMenu(sender, e);
                }
                else if (editorService != null)
                    editorService.CloseDropDown();
            }
            if (e.Button == MouseButtons.Right)
                OpenRightClickMenu(sender, e);
        }

        private void OpenRightClickMenu(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A new menu is built on each click, and every item stores the clicked node in Tag so
            // its handler knows the target.
            ContextMenuStrip cm = new ContextMenuStrip();

            // Special rules:  
            // 1) Cannot show Rename or New Subfolder menu item for a node that has no folder name.

            bool bNoFolder = IsNoFolderNode(e.Node);
            if (!bNoFolder)
            {
                ToolStripItem separatorItem = cm.Items.Add("Rename", Images.GetImageStatic(Images.FOLDER_OPENED), onRenamefolder);
                cm.Items.Add("-", Images.GetImageStatic(Images.FOLDER_OPENED), onRenamefolder);
                separatorItem.Tag = e.Node;
            }

            // New Folder is offered for every node, including the unnamed one.
            ToolStripItem itemNewFolder = cm.Items.Add("New Folder", Images.GetImageStatic(Images.FOLDER_OPENED), onNewFolder);
            itemNewFolder.Tag = e.Node;

            if (!bNoFolder)
            {
                ToolStripItem itemNewSubfolder = cm.Items.Add("New Subfolder", Images.GetImageStatic(Images.FOLDER_OPENED), onNewSubfolder);
                itemNewSubfolder.Tag = e.Node;
            }

            // right click was done on a node. open the context menu there
            cm.Show(e.Node.TreeView, e.Location);
        }

        /// <summary>
        /// If the mouse has moved sufficiently to indicate a drag operation then
        /// start the drag
        /// </summary>
        private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The TreeNode itself is the drag data, which treeView1_DragDrop reads back with
            // GetData(typeof(TreeNode)).
            this.DoDragDrop(e.Item, DragDropEffects.Move);
        }
        private void treeView1_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        private void treeView1_DragOver(object sender, DragEventArgs e)
        {

        }

        private void treeView1_DragDrop(object sender, DragEventArgs e)
        {
            // e.X and e.Y are screen coordinates, so they are converted to tree coordinates before
            // finding the target node.
            Point dragPoint = treeView1.PointToClient(new Point(e.X, e.Y));
            TreeNode dragOverNode = treeView1.GetNodeAt(dragPoint);
            if (dragOverNode == null)
                return;

            // get dragNode
            TreeNode dragNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
            if (dragNode == null)
                return;

            // Move the dragged folder under the node it was dropped on
            if (!dragNode.Equals(dragOverNode) && dragOverNode != null)
            {
                string sOldName = dragNode.Name;
                string sName = sOldName;
                // Only the last path segment is kept, e.g. dragging "A:B:C" onto "X" gives "X:C".
                // Split always returns at least one element.
                string[] names = sName.Split(':');
                if (names != null && names.Length > 0)
                    sName = names[names.Length - 1];
                string sNewName = dragOverNode.Name + ":" + sName;

                string sTable = GetGlobalRecordSetTable();
                BaseDataSet dt = new BaseDataSet(Program.GlobalVars);
                dt.QueryUpdateFolder(sTable, sOldName, sNewName);
                // After the table update the tree is reloaded, fully expanded, the moved folder
                // selected, and the main form's filter tree refreshed.
                Rebuild();
                treeView1.ExpandAll();
                SelectNodeByName(sNewName);
                Form1.MainForm.RefreshFilterTree();
            }
        }

        private void treeView1_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = true;
        }

        /// <summary>
        /// A node with an empty Name stands for "no folder", so Rename and New Subfolder are not
        /// offered for it.
        /// </summary>
        private bool IsNoFolderNode(TreeNode Node)
        {
            string sName = Node.Name;
            return string.IsNullOrEmpty(sName);
        }

        private void onRenamefolder(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item == null || item.Tag == null)
                return;
            TreeNode node = item.Tag as TreeNode;
            if (node == null)
                return;
            if (string.IsNullOrEmpty(node.Name))
                return;

            // Starts in-place editing, allowed by the designer's LabelEdit setting; the result is
            // handled in treeView1_AfterLabelEdit.
            node.BeginEdit();
        }

        private void onNewFolder(object sender, EventArgs e)
        {
            string sName = "New folder";
            string sKey = sName;
            // The root node is only added to the tree; nothing is stored until its label edit
            // finishes.
            TreeNode newNode = treeView1.Nodes.Add(sKey, sName);
            newNode.BeginEdit();
        }

        private void onNewSubfolder(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item == null || item.Tag == null)
                return;
            TreeNode node = item.Tag as TreeNode;
            if (node == null)
                return;
            string sPath = node.Name;
            if (string.IsNullOrEmpty(sPath))
                return;

            string sName = "New folder";
            // Example: a child of "A:B" gets the key "A:B:New folder".
            string sKey = sPath + ":" + sName;
            TreeNode newNode = node.Nodes.Add(sKey, sName);
            node.Expand();
            newNode.BeginEdit();
        }

        private void treeView1_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e == null || e.Node == null)
            return;
            // WinForms passes a null Label when the edit is cancelled or left unchanged, so in
            // that case nothing is renamed or written.
            if ( string.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }

            // The old key must be read before Name is overwritten, because the update query needs
            // both paths.
            string sOldName = e.Node.Name;
            string sNewName = e.Node.Text;
            string parentPath = "";
            string newName = e.Label;
            string newText = e.Label;

            // Get the parent folder name
            if (e.Node != null && e.Node.Parent != null)
                parentPath = e.Node.Parent.Name;

            // A subfolder's name is prefixed with its parent folder's path
            if (!string.IsNullOrEmpty(parentPath))
                newName = parentPath + ":" + e.Label;
           
            // Example: renaming a child of "A" to "B" gives Name "A:B" and Text "B"; a root node
            // gets Name "B".
            e.Node.Name = newName;
            e.Node.Text = newText;

            BaseDataSet rs = GetGlobalRecordSet();
            if (rs != null)
            {
                string sTable = rs.sDbTable;

                // Haven't found a way to directly update the database with tv.*Edit methods, so this works.
                BaseDataSet dt = new BaseDataSet(Program.GlobalVars);
                // For a node that was just added, the old name sent here is its default key, such
                // as "A:New folder".
                dt.QueryUpdateFolder(sTable, sOldName, newName);
                BaseDataSet dts = GetGlobalRecordSet();
            }

            // Case-insensitive, so the selection follows the renamed folder even if the letter
            // case differs.
            if (string.Compare(sFolder, sOldName, true) == 0)
                sFolder = newName;

        }
    }
}
