/*
 * Stores a sparse grid of text cells keyed by row and then by column, plus per-column widths and
 * border and padding settings. RowCount and ColCount grow to the highest index seen plus one and
 * never shrink. AddRow appends at the current RowCount, so a row is counted even when no cells are
 * given.
 */
using System.Collections.Generic;
using System.Drawing;

namespace cysafen;

internal sealed class PdfCell
{
    public string Text;
    public PdfTextStyle Style;
}

public class PdfTable
{
    /// <summary>
    /// Gaps have no entries: setting only (0,0) and (5,2) gives RowCount 6 and ColCount 3.
    /// </summary>
    internal readonly Dictionary<int, Dictionary<int, PdfCell>> Rows = new Dictionary<int, Dictionary<int, PdfCell>>();
    internal readonly Dictionary<int, float> ColWidths = new Dictionary<int, float>();
    internal int RowCount, ColCount;

    public int HeaderRows { get; set; }
    public float BorderWidth { get; set; } = 0.5f;
    public Color BorderColor { get; set; } = Color.FromArgb(128, 128, 128);
    public float CellPadding { get; set; } = 4f;

    public void SetColumnWidth(int col, float points)
    {
        if (col < 0) throw new System.ArgumentOutOfRangeException(nameof(col));
        ColWidths[col] = points;
        if (col + 1 > ColCount) ColCount = col + 1;
    }

    public void SetCell(int row, int col, string sText, PdfTextStyle style = null)
    {
        if (row < 0) throw new System.ArgumentOutOfRangeException(nameof(row));
        if (col < 0) throw new System.ArgumentOutOfRangeException(nameof(col));

        Dictionary<int, PdfCell> r;
        if (!Rows.TryGetValue(row, out r))
        {
            r = new Dictionary<int, PdfCell>();
            Rows[row] = r;
        }
        // Replaces any earlier cell at this position and stores null text as an empty string.
        r[col] = new PdfCell { Text = sText ?? "", Style = style };
        if (row + 1 > RowCount) RowCount = row + 1;
        if (col + 1 > ColCount) ColCount = col + 1;
    }

    public int AddRow(params string[] cells)
    {
        int row = RowCount;
        if (cells != null)
            for (int i = 0; i < cells.Length; i++)
                SetCell(row, i, cells[i], null);
        // Needed when cells is null or empty, since then SetCell never runs to advance RowCount.
        if (row + 1 > RowCount) RowCount = row + 1;
        return row;
    }
}
