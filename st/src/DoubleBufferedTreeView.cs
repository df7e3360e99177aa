/*
 * A TreeView that switches on the native control's double-buffer extended style whenever its
 * window handle is created. It also adds recursive helpers that tick nodes by name and collect the
 * ticked nodes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace st
{
    public class DoubleBufferedTreeView : TreeView
    {
        /// <summary>
        /// Tree-view messages are the tree-view base message 0x1100 plus an offset.
        /// </summary>
        const int TVM_SETEXTENDEDSTYLE = 0x1100 + 44;
        const int TVM_GETEXTENDEDSTYLE = 0x1100 + 45;
        const int TVS_EX_DOUBLEBUFFER = 0x0004;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        /// <summary>
        /// The style can only be sent once a handle exists. Doing it here also reapplies it if the
        /// handle is recreated. Passing the flag as both mask and value changes only that one bit.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            SendMessage(this.Handle, TVM_SETEXTENDEDSTYLE, (IntPtr)TVS_EX_DOUBLEBUFFER, (IntPtr)TVS_EX_DOUBLEBUFFER);
            base.OnHandleCreated(e);
        }

        public void CheckNodes(List<string> ItemNames)
        {
            CheckNodes(this.Nodes, ItemNames);
        }

        /// <summary>
        /// Every node at any depth whose Name equals an entry exactly, with case counting, gets
        /// checked. Nodes are never unchecked, so ticks that were already set stay.
        /// </summary>
        public void CheckNodes(TreeNodeCollection nodes, List<string> ItemNames)
        {
            foreach (TreeNode n in nodes)
            {
                for (int i = 0; i < ItemNames.Count; i++)
                {
                    if (n.Name == ItemNames[i])
                    {
                        n.Checked = true;
                    }
                }
                CheckNodes(n.Nodes, ItemNames);
            }
        }

        public void GetCheckedNodes(List<TreeNode> list)
        {
            GetCheckedNodes(this.Nodes, list);
        }

        /// <summary>
        /// Walks depth-first with each parent before its children and appends to the caller's list
        /// without clearing it.
        /// </summary>
        public void GetCheckedNodes(TreeNodeCollection nodes, List<TreeNode> list)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.Checked)
                {
                    list.Add(n);
                }
                GetCheckedNodes(n.Nodes, list);
            }
        }
    }
}
