namespace cysafen
{
    // Grid column alignment values as GridColumn.HAlign and ColumnHorzAlignAttribute take them
    // (the grids read 1 as centre, 2 as right, anything else as left).
    public static class HorizontalAlignment
    {
        public const int Left = 0;
        public const int Center = 1;
        public const int Right = 2;
    }

    public static class PanelListView
    {
        public enum ColumnAlignment
        {
            Left = HorizontalAlignment.Left,
            Center = HorizontalAlignment.Center,
            Right = HorizontalAlignment.Right
        }
    }
}
