// Stand-in for System.Data.OleDb.OleDbDataAdapter (System.Data.dll). Fill and Update are
// System.Data.Common.DbDataAdapter's own; they run the Select/Insert/Update/DeleteCommand the
// caller sets (OleDbCommand, SQLite underneath).
using System.Data.Common;

namespace System.Data.OleDb
{
	public sealed class OleDbDataAdapter : DbDataAdapter
	{
		public OleDbDataAdapter() { }
		public OleDbDataAdapter(OleDbCommand selectCommand) { SelectCommand = selectCommand; }
		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection) { SelectCommand = new OleDbCommand(selectCommandText, selectConnection); }
		public OleDbDataAdapter(string selectCommandText, string selectConnectionString) { SelectCommand = new OleDbCommand(selectCommandText, new OleDbConnection(selectConnectionString)); }

		public new OleDbCommand SelectCommand { get { return (OleDbCommand)base.SelectCommand; } set { base.SelectCommand = value; } }
		public new OleDbCommand InsertCommand { get { return (OleDbCommand)base.InsertCommand; } set { base.InsertCommand = value; } }
		public new OleDbCommand UpdateCommand { get { return (OleDbCommand)base.UpdateCommand; } set { base.UpdateCommand = value; } }
		public new OleDbCommand DeleteCommand { get { return (OleDbCommand)base.DeleteCommand; } set { base.DeleteCommand = value; } }
	}
}
