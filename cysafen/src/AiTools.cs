using System;

namespace cysafen
{
	/// <summary>Thrown when the open database is not SQL Server.</summary>
	public class AiToolsNotSupportedException : NotSupportedException
	{
		public AiToolsNotSupportedException() : base("AI database tools require SQL Server. MS Access databases are not supported.")
		{
		}
	}

	/// <summary>One record the tools have read.</summary>
	public class AiToolSelectedRecord
	{
		/// <summary>
		/// These default to empty strings, so an unset record still serializes strings rather than
		/// null.
		/// </summary>
		public string Type = "";
		public string Id = "";
		public string Name = "";
	}
}
