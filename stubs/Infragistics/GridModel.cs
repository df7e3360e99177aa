// Stand-in for Infragistics.Web.Mvc's grid models (GridModel, TreeGridModel, GridColumn and the grid
// features GridSelection, GridUpdating, GridResizing, GridColumnFixing with their settings): the members
// FenmeNex_Web calls. The model is drawn by GridRenderer as a plain HTML table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Infragistics.Web.Mvc
{
	public enum SelectionMode { Row, Cell }
	public enum GridEditMode { None, Row, Cell, Dialog }
	[Flags] public enum GridStartEditTriggers { None = 0, Click = 1, DblClick = 2, DoubleClick = 2, F2 = 4, Enter = 8 }

	/// <summary>A column: Key is the data field, HeaderText the caption; Template is a jQuery template (${Key} fields).</summary>
	public class GridColumn
	{
		public string HeaderText { get; set; }
		public string Key { get; set; }
		public string DataType { get; set; }
		public string Width { get; set; }
		public bool? Hidden { get; set; }
		public string Template { get; set; }
		public string FormatterFunction { get; set; }
		/// <summary>Display format of dates and numbers (.NET format string; the grid's dd/mm/yyyy form is read as dd/MM/yyyy).</summary>
		public string Format { get; set; }
		public string ColumnCssClass { get; set; }
		public string HeaderCssClass { get; set; }
		public GridColumn() { }
		public GridColumn(string headerText, string key, string dataType, string width)
		{
			HeaderText = headerText; Key = key; DataType = dataType; Width = width;
		}
	}

	public abstract class GridFeature
	{
		public Dictionary<string, string> ClientEvents { get; set; } = new Dictionary<string, string>();
		public abstract string Name { get; }
	}

	public class GridSelection : GridFeature
	{
		public override string Name => "Selection";
		public bool MultipleSelection { get; set; }
		public SelectionMode Mode { get; set; } = SelectionMode.Row;
		public bool TouchDragSelect { get; set; }
	}

	public class ColumnUpdatingSetting
	{
		public string ColumnKey { get; set; }
		public bool ReadOnly { get; set; }
	}

	public class GridUpdating : GridFeature
	{
		public override string Name => "Updating";
		public GridEditMode EditMode { get; set; } = GridEditMode.Row;
		public GridStartEditTriggers StartEditTriggers { get; set; } = GridStartEditTriggers.DblClick;
		public bool EnableAddRow { get; set; } = true;
		public bool EnableDeleteRow { get; set; } = true;
		public bool WrapAround { get; set; }
		public bool ShowDoneCancelButtons { get; set; } = true;
		public List<ColumnUpdatingSetting> ColumnSettings { get; set; } = new List<ColumnUpdatingSetting>();
	}

	public class GridResizing : GridFeature
	{
		public override string Name => "Resizing";
		public bool AllowDoubleClickToResize { get; set; }
	}

	public class ColumnFixingSetting
	{
		public string ColumnKey { get; set; }
		public bool AllowFixing { get; set; }
	}

	public class GridColumnFixing : GridFeature
	{
		public override string Name => "ColumnFixing";
		public bool ShowFixButtons { get; set; }
		public bool SyncRowHeights { get; set; }
		public List<ColumnFixingSetting> ColumnSettings { get; set; } = new List<ColumnFixingSetting>();
	}

	/// <summary>A flat grid over a DataTable (or any IEnumerable of DataRow / DataRowView).</summary>
	public class GridModel
	{
		public string ID { get; set; } = "grid" + Guid.NewGuid().ToString("N");
		public string Caption { get; set; }
		public string PrimaryKey { get; set; }
		public bool AutoGenerateColumns { get; set; } = true;
		public bool AlternateRowStyles { get; set; } = true;
		public bool AutoCommit { get; set; }
		public bool FixedHeaders { get; set; }
		public bool FixedFooters { get; set; }
		public bool AutofitLastColumn { get; set; } = true;
		public bool ShowHeader { get; set; } = true;
		public string Width { get; set; }
		public string Height { get; set; }
		public object DataSource { get; set; }
		public List<GridColumn> Columns { get; set; } = new List<GridColumn>();
		public List<GridFeature> Features { get; set; } = new List<GridFeature>();
		public Dictionary<string, string> ClientEvents { get; set; } = new Dictionary<string, string>();
		public IDictionary<string, object> HtmlAttributes { get; set; }

		/// <summary>The rows bound by DataBind.</summary>
		public DataTable BoundTable { get; private set; }

		/// <summary>Binds DataSource; with AutoGenerateColumns, one column a data column (in the table's order).</summary>
		public virtual void DataBind()
		{
			BoundTable = DataSource as DataTable ?? (DataSource as DataView)?.ToTable();
			if (BoundTable == null && DataSource is DataSet ds && ds.Tables.Count > 0) BoundTable = ds.Tables[0];
			if (BoundTable == null || !AutoGenerateColumns || Columns.Count > 0) return;
			foreach (DataColumn c in BoundTable.Columns)
				Columns.Add(new GridColumn(c.ColumnName, c.ColumnName, c.DataType == typeof(string) ? "string" : c.DataType.Name.ToLowerInvariant(), null));
		}

		public T Feature<T>() where T : GridFeature
		{
			foreach (GridFeature f in Features) if (f is T t) return t;
			return null;
		}
	}

	/// <summary>A tree grid: each row's ChildDataKey field holds a DataTable of child rows.</summary>
	public class TreeGridModel : GridModel
	{
		public string ChildDataKey { get; set; }
		public string Indentation { get; set; } = "30px";
	}
}
