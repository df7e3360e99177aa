using System;
using System.Data;
using System.Windows.Forms;
using cysafen;
using wipdata;

namespace st
{
	/// <summary>A work-in-progress item was selected in a WIP grid view: its id and name.</summary>
	public class SelectedWipItemChangedEventArgs : EventArgs
	{
		public string sId;
		public string sName;

		public SelectedWipItemChangedEventArgs(string sId, string sName)
		{
			this.sId = sId;
			this.sName = sName;
		}
	}

	/// <summary>
	/// The work-in-progress grid of one WIP group (the group is kept in its WipGridDisplayOptions):
	/// WipData builds the rows, the grid shows them without the hidden columns.
	/// </summary>
	public class FormWipGridView : BaseDockContent
	{
		public WipData WipData;
		public DataTable GridDataTable;
		public event EventHandler<SelectedWipItemChangedEventArgs> SelectedWipItemChanged;
		private DataGridView DataGridView1;
		private bool bRebuilding;

		public FormWipGridView(Form1 parent)
		{
			Form1 = parent;
			WipData = new WipData(Program.GlobalVars);

			DataGridView1 = new DoubleBufferDataGridView();
			DataGridView1.Dock = DockStyle.Fill;
			DataGridView1.ReadOnly = true;
			DataGridView1.AllowUserToAddRows = false;
			DataGridView1.AllowUserToDeleteRows = false;
			DataGridView1.AllowUserToOrderColumns = true;
			DataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			DataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			DataGridView1.SelectionChanged += DataGridView1_SelectionChanged;
			Controls.Add(DataGridView1);

			if (parent != null)
				SelectedWipItemChanged += parent.DockContent_SelectedWipItemChanged;
			Shown += (s, e) => Rebuild();
		}

		public override void Rebuild(bool bWaitCursor = true)
		{
			if (bRebuilding)
				return;
			bRebuilding = true;
			Cursor OldCursor = Cursor.Current;
			if (bWaitCursor)
				Cursor.Current = Cursors.WaitCursor;
			try
			{
				// A fresh WipData each build, so nothing of the previous query carries over.
				WipGridDisplayOptions Options = DisplayOptions as WipGridDisplayOptions;
				if (Options == null)
					DisplayOptions = Options = new WipGridDisplayOptions(Program.GlobalVars);
				WipData = new WipData(Program.GlobalVars);
				WipData.nGroup = (WipData.WIP_GROUP)Options.nWipGroup;
				WipData.sSQLConnect = Program.GlobalVars.sSQLConnect;
				WipData.PrepDatabase();

				string sSql = "";
				GridDataTable = WipData.BuildGridDataTable(Options, out sSql);
				DataGridView1.DataSource = null;
				DataGridView1.AutoGenerateColumns = true;
				DataGridView1.DataSource = WipData.TableResults;
				foreach (object oColumn in WipData.DataGridViewAttributes.HiddenColumns)
				{
					DataGridViewColumn Column = DataGridView1.Columns[oColumn.ToString()];
					if (Column != null)
						Column.Visible = false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
			}
			finally
			{
				Cursor.Current = OldCursor;
				bRebuilding = false;
			}
		}

		/// <summary>The selected grid row (null when none).</summary>
		public override object GetSelectedObject()
		{
			if (DataGridView1.SelectedRows.Count == 0 || !(DataGridView1.SelectedRows[0].DataBoundItem is DataRowView))
				return null;
			return ((DataRowView)DataGridView1.SelectedRows[0].DataBoundItem).Row;
		}

		private void DataGridView1_SelectionChanged(object sender, EventArgs e)
		{
			if (bRebuilding)
				return;
			DataRow Row = GetSelectedObject() as DataRow;
			if (Row == null)
				return;
			string sId = Row.Table.Columns.Contains(BaseDataSet.COL_GUID) ? Row[BaseDataSet.COL_GUID].ToString() : "";
			string sName = Row.ItemArray.Length > 0 ? Row[0].ToString() : "";
			SelectedWipItemChanged?.Invoke(this, new SelectedWipItemChangedEventArgs(sId, sName));
		}
	}
}
