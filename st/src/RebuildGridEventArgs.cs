/*
 * Event data holding the DataGridView passed to its constructor.
 */
namespace st 
{
	public class RebuildGridEventArgs : System.EventArgs
	{
		System.Windows.Forms.DataGridView DataGridView;
		public RebuildGridEventArgs(System.Windows.Forms.DataGridView dgv)
		{
			DataGridView = dgv;
		}
	}
}
