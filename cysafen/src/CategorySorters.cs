namespace cysafen
{
    // Category positions and totals handed to CategorySorterAttribute (position of a category,
    // count it pads to). Positions keep the order the property lists are written in; the totals
    // are the full 15 places the attribute allows, so every category fits.
    public enum CategorySorter
    {
        PrimaryInfo = 1,
        SecondaryInfo = 2,
        Extra = 3,
        Max = 15
    }

    public enum EPropertyCategory
    {
        NameAndDescription = 1,
        ExtraA = 2,
        ExtraB = 3,
        Base = 15
    }

    public static class CategorySorters
    {
        public const int MAX_ORDER = 15;
    }
}
