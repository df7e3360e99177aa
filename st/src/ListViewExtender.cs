/*
 * Puts a details ListView into owner-draw mode and hands the drawing and clicks of chosen columns
 * to ListViewColumn objects registered by column index. Sub-items in columns with nothing
 * registered are drawn the default way. A click is hit-tested to an item and a sub-item, mapped to
 * a column by the sub-item's position, and raised as that column's Click event. The string
 * constants are sub-item texts that callers treat as commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace st
{
    public class ListViewExtender : IDisposable
	{
        public const string ADDFILE = "Add File...";
        public const string ADDFOLDER = "Add Folder...";
        public const string ADDITEM = "Add...";
        public const string DELITEM = "Remove...";
        public const string VIEWITEM = "View...";
        public const string UPITEM = "Up";
        public const string DNITEM = "Dn";
        public const string EDITITEM = "Edit...";
        public const string EDITFONT = "Font...";
        public const string EDITLINE = "lINE...";

        /// <summary>
        /// Keyed by column index. Adding a second column with the same index replaces the first.
        /// </summary>
        readonly Dictionary<int, ListViewColumn> _columns = new Dictionary<int, ListViewColumn>();

		public ListViewExtender( ListView listView )
		{
			if( listView == null ) throw new ArgumentNullException( "listView" );
			// Owner drawing of sub-items in this class relies on Details view, so any other view
			// is rejected.
			if( listView.View != View.Details ) throw new ArgumentException( null, "listView" );

			ListView = listView;
			ListView.OwnerDraw = true;
			ListView.DrawItem += OnDrawItem;
			ListView.DrawSubItem += OnDrawSubItem;
			ListView.DrawColumnHeader += OnDrawColumnHeader;
            ListView.MouseMove += OnMouseMove;
            ListView.MouseClick += OnMouseClick;

			// The column font is 2 points smaller than the list font, so a 10-point list gives 8
			// points.
			Font = new System.Drawing.Font( ListView.Font.FontFamily, ListView.Font.Size - 2 );
		}

        public virtual System.Drawing.Font Font { get; private set; }
        public ListView ListView { get; private set; }

        protected virtual void OnMouseClick(object sender, MouseEventArgs e)
        {
            ListViewItem item;
            ListViewItem.ListViewSubItem subItem;
            ListViewColumn column = GetColumnAt(e.X, e.Y, out item, out subItem);
            if (column != null)
            {
                column.MouseClick(e, item, subItem);
            }
        }

        /// <summary>
        /// Returns null when there is no item, no sub-item or no registered column at that point.
        /// item is still set whenever one is hit. The sub-item's index is found by reference
        /// comparison.
        /// </summary>
        public ListViewColumn GetColumnAt(int x, int y, out ListViewItem item, out ListViewItem.ListViewSubItem subItem)
        {
            subItem = null;

            item = ListView.GetItemAt( x, y );
            if( item == null ) return null;

            subItem = item.GetSubItemAt( x, y );
            if( subItem == null ) return null;

            for( int i = 0; i < item.SubItems.Count; i++ )
            {
                if( item.SubItems[ i ] == subItem )
                {
                    return GetColumn( i );
                }
            }
            return null;
        }

        protected virtual void OnMouseMove(object sender, MouseEventArgs e)
        {
        }

        protected virtual void OnDrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        protected virtual void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Cells in columns with no registered handler fall back to default drawing.
            ListViewColumn column = GetColumn( e.ColumnIndex );
            if( column == null )
            {
                e.DrawDefault = true;
                return;
            }

            column.Draw( e );
        }

        /// <summary>
        /// Left empty, so in Details view each cell is painted through OnDrawSubItem.
        /// </summary>
        protected virtual void OnDrawItem(object sender, DrawListViewItemEventArgs e)
        {

        }

        public void AddColumn(ListViewColumn column)
        {
            if( column == null ) throw new ArgumentNullException( "column" );
            // Setting the back reference is what lets the column's Font and ListView properties
            // resolve.
            column.Extender = this;
            _columns[ column.ColumnIndex ] = column;
        }

        public ListViewColumn GetColumn(int index)
        {
            ListViewColumn column;
            if( !_columns.TryGetValue( index, out column ) )
            {
                return null;
            }
            return column;
        }

        public IEnumerable<ListViewColumn> Columns
        {
            get { return _columns.Values; }
        }

        #region IDisposable Members

        /// <summary>
        /// Frees the smaller font and sets it to null. After that, each column's Font returns null.
        /// </summary>
        public virtual void Dispose()
        {
            if( Font != null )
            {
                Font.Dispose();
                Font = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Base for the button-like columns. Subclasses supply Draw. The column index must not be
    /// negative.
    /// </summary>
    public abstract class ListViewColumn
    {
        public event EventHandler<ListViewColumnMouseEventArgs> Click;

        protected ListViewColumn(int columnIndex)
        {
            if( columnIndex < 0 ) throw new ArgumentException( null, "columnIndex" );
            ColumnIndex = columnIndex;
        }

        public virtual ListViewExtender Extender { get; protected internal set; }
        public int ColumnIndex { get; private set; }

        public abstract void Draw(DrawListViewSubItemEventArgs e);

        public virtual System.Drawing.Font Font
        {
            get { return Extender != null ? Extender.Font : null; }
        }

        public ListView ListView
        {
            get { return Extender != null ? Extender.ListView : null; }
        }

        /// <summary>
        /// Raises Click with the original mouse data together with the item and sub-item that were
        /// hit.
        /// </summary>
        public virtual void MouseClick(MouseEventArgs e, ListViewItem item, ListViewItem.ListViewSubItem subItem)
        {
            if (Click != null)
            {
                Click(this, new ListViewColumnMouseEventArgs(e, item, subItem));
            }
        }

        /// <summary>
        /// Repaints only the sub-item's rectangle. It does nothing until the column has been added
        /// to an extender.
        /// </summary>
        public virtual void Invalidate(ListViewItem item, ListViewItem.ListViewSubItem subItem)
        {
            if (Extender != null)
            {
                Extender.ListView.Invalidate(subItem.Bounds);
            }
        }
    }

    /// <summary>
    /// Copies the button, click count, position and wheel delta from the original event.
    /// </summary>
    public class ListViewColumnMouseEventArgs : MouseEventArgs
    {
        public ListViewColumnMouseEventArgs(MouseEventArgs e, ListViewItem item, ListViewItem.ListViewSubItem subItem)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            Item = item;
            SubItem = subItem;
        }

        public ListViewItem Item { get; private set; }
        public ListViewItem.ListViewSubItem SubItem { get; private set; }
    }
}
