/*
 * Offers a checkbox tree of users for choosing users and groups, and can serve as a drop-down
 * editor through editorService. Rebuild loads active users sorted by user name, fills the tree,
 * then checks the nodes named in the comma-separated sUsernames. Any check the user changes
 * recomputes sUsernames and sUserIds from the checked nodes. A left click on a node label also
 * recomputes them and closes the drop-down when an editor service is set. sTitle and sUsernames
 * have to be set before Rebuild reads them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using cysafen;

namespace st
{
	public class UserSelectionUserControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Set by the host when shown as a drop-down; when null, clicks close nothing.
		/// </summary>
		public IWindowsFormsEditorService editorService;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Label TitleLabel;
		public string sTitle = "Select users and groups";
		/// <summary>
		/// Comma-separated names; read by Rebuild and rewritten whenever a check changes.
		/// </summary>
		public string sUsernames = "";
		public string sUserIds = "";

		private bool bFirstBuild = true;

		public UserSelectionUserControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();


		}

		public void Rebuild()
		{

            TitleLabel.Text = sTitle;

            treeView1.Nodes.Clear();

            BaseDataSet nSet = new UserSet(Program.GlobalVars);

            nSet.sDbOrderBy = "[Users].[User]";

	nSet.QueryActive();

            System.Collections.Generic.List<TreeListItem> nArray=nSet.BuildArrayListByFolder(null, 0, false, false);

            Globals.AddToTreeView(treeView1, treeView1.Nodes, nArray, null);

            CheckUsernames();

            // Only the first build expands every node.
            if (bFirstBuild)
            {
                treeView1.ExpandAll();
            }

            bFirstBuild = false;
		}

        /// <summary>
        /// Each name checks only the first node whose text matches; names with no match are
        /// skipped, and spaces after commas stay part of the name looked up.
        /// </summary>
        private void CheckUsernames()
        {
            string[] aUserList = sUsernames.Split(',');

            foreach (string sName in aUserList)
            {
                List<TreeNode> aRetNodes = new List<TreeNode>();

                Globals.GetNodesByText(treeView1.Nodes, sName, aRetNodes);
                if (aRetNodes.Count > 0)
                {
                    aRetNodes[0].Checked = true;
                }
            
            }
        }
        private void CollectCheckedUsernames()
        {
	        this.sUsernames = Globals.GetCheckedNames(treeView1);
            sUserIds = Globals.GetCheckedValues(treeView1);

        }




        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
			// Unknown means the check was set in code, as CheckUsernames does during Rebuild, so
			// only the user's own changes recompute the selection.
			if (e.Action != TreeViewAction.Unknown) CollectCheckedUsernames();
        }

        /// <summary>
        /// Clicks on the expand glyph or check box are ignored here; a left click on the label
        /// commits the current checks.
        /// </summary>
        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
			if (e == null || e.Node == null || e.Node.Name == null) return;

			// A click on the expand glyph only expands or collapses the node, and one on the check
			// box only checks it; neither commits a selection.
			if (e.Node.TreeView.HitTest(e.Location).Location == TreeViewHitTestLocations.PlusMinus
				|| e.Node.TreeView.HitTest(e.Location).Location == TreeViewHitTestLocations.StateImage)
			{
				return;
			}
			else if (e.Button == System.Windows.Forms.MouseButtons.Left)
	        {
		        CollectCheckedUsernames();

		        if (editorService != null) 
		        {
			        // Closing the drop-down lets the editor service hand the updated selection
			        // back to its caller.
			        editorService.CloseDropDown();
		        }
	        }
        }



        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.TitleLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeView1.CheckBoxes = true;
			this.treeView1.LabelEdit = true;
			this.treeView1.Location = new System.Drawing.Point(0, 23);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(384, 243);
			this.treeView1.TabIndex = 3;
			this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
			this.treeView1.NodeMouseClick += treeView1_NodeMouseClick;
			// 
			// TitleLabel
			// 
			this.TitleLabel.AutoSize = true;
			this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TitleLabel.Location = new System.Drawing.Point(-4, 0);
			this.TitleLabel.Name = "TitleLabel";
			this.TitleLabel.Size = new System.Drawing.Size(204, 20);
			this.TitleLabel.TabIndex = 2;
			this.TitleLabel.Text = "Select users and groups";
			// 
			// UserSelectionUserControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.treeView1);
			this.Controls.Add(this.TitleLabel);
			this.Name = "UserSelectionUserControl";
			this.Size = new System.Drawing.Size(387, 269);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
     
    }
}
