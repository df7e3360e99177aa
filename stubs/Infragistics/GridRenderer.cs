// Stand-in for Infragistics.Web.Mvc's HtmlHelper entry (Html.Infragistics().Grid(model) / .TreeGrid(model)):
// draws the grid a GridModel describes as an HTML table (its visible columns and rows; a TreeGridModel's
// child rows under their parent, collapsible) with a small script for the features the model names:
// row/cell selection (Ctrl+click adds a row where the model allows several; raises rowSelectionChanged / cellSelectionChanged / activeCellChanged), cell editing
// (the start triggers; raises editCellStarted / editCellEnded with the new value), and rendered.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;

namespace Infragistics.Web.Mvc
{
	public static class InfragisticsHtmlExtensions
	{
		public static GridRenderer Infragistics(this HtmlHelper html) => new GridRenderer();
	}

	public class GridRenderer
	{
		public MvcHtmlString Grid(GridModel model) => new MvcHtmlString(Render(model));
		public MvcHtmlString TreeGrid(TreeGridModel model) => new MvcHtmlString(Render(model));

		static readonly Regex Field = new Regex(@"\$\{([^}]+)\}");
		// a template's {{if value == 'text' }} ... {{else}} ... {{/if}} (not nested), after its ${field}s are filled in
		static readonly Regex If = new Regex(@"\{\{if\s+(.*?)\s*==\s*'(.*?)'\s*\}\}(.*?)(?:\{\{else\}\}(.*?))?\{\{/if\}\}", RegexOptions.Singleline);

		static string Attr(string s) => HttpUtility.HtmlAttributeEncode(s ?? "");

		static object Value(DataRow row, string key)
		{
			if (row == null || string.IsNullOrEmpty(key) || !row.Table.Columns.Contains(key)) return null;
			object v = row[key];
			return v == DBNull.Value ? null : v;
		}

		// a bool as the grid's JSON data gives it to templates: true / false
		static string Text(object v) => v == null ? "" : v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm") : v is bool b ? (b ? "true" : "false") : Convert.ToString(v);

		/// <summary>One cell's inner HTML: the column's template with ${field} encoded and {{if}} resolved, else the value as the grid gives it.</summary>
		static string Cell(GridColumn c, DataRow row)
		{
			if (!string.IsNullOrEmpty(c.Template))
				return If.Replace(Field.Replace(c.Template, m => HttpUtility.HtmlEncode(Text(Value(row, m.Groups[1].Value.Trim())))),
					m => m.Groups[1].Value.Trim().Trim('\'') == m.Groups[2].Value ? m.Groups[3].Value : m.Groups[4].Value);
			object v = Value(row, c.Key);
			if (v is IFormattable f && !string.IsNullOrEmpty(c.Format) && !(v is string)) return f.ToString(c.Format.Replace("mm/", "MM/"), null);
			return v is DataTable ? "" : Text(v);
		}

		public static string Render(GridModel m)
		{
			if (m.BoundTable == null && m.DataSource != null) m.DataBind();
			var sb = new StringBuilder();
			var upd = m.Feature<GridUpdating>();
			var sel = m.Feature<GridSelection>();
			var tree = m as TreeGridModel;
			sb.Append("<div class=\"ig-grid-wrap\" style=\"overflow:auto;")
				.Append(string.IsNullOrEmpty(m.Width) ? "" : "width:" + Attr(m.Width) + ";").Append("\">");
			sb.Append("<table class=\"ig-grid").Append(tree != null ? " ig-treegrid" : "").Append("\" id=\"").Append(Attr(m.ID)).Append('"');
			if (m.HtmlAttributes != null)
				foreach (var a in m.HtmlAttributes) sb.Append(' ').Append(Attr(a.Key)).Append("=\"").Append(Attr(Convert.ToString(a.Value))).Append('"');
			sb.Append(" data-primarykey=\"").Append(Attr(m.PrimaryKey)).Append("\" data-autocommit=\"").Append(m.AutoCommit ? "true" : "false").Append('"');
			if (sel != null) sb.Append(" data-selection=\"").Append(sel.Mode == SelectionMode.Cell ? "cell" : "row").Append('"').Append(sel.MultipleSelection ? " data-multiple=\"true\"" : "");
			if (upd != null && upd.EditMode != GridEditMode.None)
			{
				var ro = new List<string>();
				foreach (var s in upd.ColumnSettings) if (s.ReadOnly) ro.Add(s.ColumnKey);
				sb.Append(" data-edit=\"").Append((int)upd.StartEditTriggers).Append("\" data-readonly=\"").Append(Attr(string.Join(",", ro))).Append('"');
			}
			sb.Append(" data-events=\"").Append(Attr(Events(m))).Append("\">");
			if (!string.IsNullOrEmpty(m.Caption)) sb.Append("<caption>").Append(m.Caption).Append("</caption>");
			var cols = m.Columns.FindAll(c => c.Hidden != true);
			if (m.ShowHeader)
			{
				sb.Append("<thead><tr>");
				if (tree != null) sb.Append("<th style=\"width:").Append(Attr(tree.Indentation)).Append("\"></th>");
				// a header text is HTML, as the grid shows it (the timesheet's "Mon<br>12/07/2026")
				foreach (var c in cols)
					sb.Append("<th data-key=\"").Append(Attr(c.Key)).Append('"').Append(string.IsNullOrEmpty(c.Width) ? "" : " style=\"width:" + Attr(c.Width) + "\"")
						.Append('>').Append(c.HeaderText ?? HttpUtility.HtmlEncode(c.Key)).Append("</th>");
				sb.Append("</tr></thead>");
			}
			sb.Append("<tbody>");
			if (m.BoundTable != null) Rows(sb, m, tree, cols, m.BoundTable, null, 0);
			sb.Append("</tbody></table></div>");
			sb.Append("<script>").Append(GridScript.Source).Append("\nwindow.igStandIn('").Append(HttpUtility.JavaScriptStringEncode(m.ID)).Append("');</script>");
			return sb.ToString();
		}

		static void Rows(StringBuilder sb, GridModel m, TreeGridModel tree, List<GridColumn> cols, DataTable t, string parent, int level)
		{
			int n = 0;
			foreach (DataRow row in t.Rows)
			{
				if (row.RowState == DataRowState.Deleted) continue;
				string id = Text(Value(row, m.PrimaryKey));
				if (id == "") id = (parent ?? "r") + "-" + n;
				n++;
				DataTable children = tree != null ? Value(row, tree.ChildDataKey) as DataTable : null;
				sb.Append("<tr data-id=\"").Append(Attr(id)).Append('"');
				if (parent != null) sb.Append(" data-parent=\"").Append(Attr(parent)).Append('"');
				if (m.AlternateRowStyles && n % 2 == 0) sb.Append(" class=\"ig-alt\"");
				sb.Append('>');
				if (tree != null)
				{
					sb.Append("<td class=\"ig-expander\" style=\"padding-left:").Append(level * 12).Append("px\">");
					if (children != null && children.Rows.Count > 0) sb.Append("<span class=\"ig-toggle\" data-expanded=\"true\">&#9660;</span>");
					sb.Append("</td>");
				}
				foreach (var c in cols)
				{
					sb.Append("<td data-key=\"").Append(Attr(c.Key)).Append('"');
					if (!string.IsNullOrEmpty(c.ColumnCssClass)) sb.Append(" class=\"").Append(Attr(c.ColumnCssClass)).Append('"');
					sb.Append('>').Append(Cell(c, row)).Append("</td>");
				}
				sb.Append("</tr>");
				if (children != null) Rows(sb, m, tree, cols, children, id, level + 1);
			}
		}

		static string Events(GridModel m)
		{
			var all = new List<string>();
			foreach (var e in m.ClientEvents) all.Add(e.Key + ":" + e.Value);
			foreach (var f in m.Features) foreach (var e in f.ClientEvents) all.Add(e.Key + ":" + e.Value);
			return string.Join(";", all);
		}
	}
}
