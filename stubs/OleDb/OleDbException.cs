// Stand-in for System.Data.OleDb.OleDbException, OleDbError, OleDbErrorCollection and
// OleDbSchemaGuid (System.Data.dll). An SQLite failure in the stand-in is raised as an
// OleDbException with one OleDbError carrying the SQLite result code as NativeError.
using System.Collections;
using System.Data.Common;

namespace System.Data.OleDb
{
	public sealed class OleDbException : DbException
	{
		public OleDbErrorCollection Errors { get; }

		internal OleDbException(string sMessage, int nNativeError, Exception Inner)
			: base(sMessage, Inner)
		{
			Errors = new OleDbErrorCollection();
			Errors.Add(new OleDbError(sMessage, nNativeError));
			// Every failure reports this one fixed HResult as ErrorCode, whereas System.Data.OleDb
			// reports the HRESULT the provider returned.
			HResult = unchecked((int)0x80040E14);
		}

		public override int ErrorCode => HResult;
	}

	public sealed class OleDbError
	{
		public string Message { get; }
		public int NativeError { get; }
		public string Source => "SQLite (OleDb stand-in)";
		public string SQLState => "";

		internal OleDbError(string sMessage, int nNativeError)
		{
			Message = sMessage;
			NativeError = nNativeError;
		}

		public override string ToString() => Message;
	}

	public sealed class OleDbErrorCollection : ICollection
	{
		private readonly ArrayList Items = new ArrayList();
		internal void Add(OleDbError E) => Items.Add(E);
		public OleDbError this[int i] => (OleDbError)Items[i];
		public int Count => Items.Count;
		public bool IsSynchronized => false;
		public object SyncRoot => this;
		public void CopyTo(Array a, int i) => Items.CopyTo(a, i);
		public IEnumerator GetEnumerator() => Items.GetEnumerator();
	}

	public sealed class OleDbSchemaGuid
	{
		public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
		public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
	}
}
