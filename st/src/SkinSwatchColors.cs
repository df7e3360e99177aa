using System;
using System.Drawing;

namespace st
{

    // ----- mirrored skin colors -------------------------------------------
    // Ribbon, body and accent colors for each skin, kept as a hand-maintained
    // table keyed by skin id. Unknown ids fall back to the default entry.
    public static class SkinSwatchColors
    {
        private static Color Html(string s) => ColorTranslator.FromHtml(s);

        // Looks up a skin id case-insensitively; falls back to the first
        // (default) entry when the id isn't in the table.
        public static SkinSwatchEntry GetColors(string sId)
        {
            // Linear scan over a small table; ids are compared ordinally ignoring case, so
            // "ST-Dark" matches "st-dark". A null sId matches no id and returns the default entry.
            foreach (SkinSwatchEntry c in Entries)
            {
                if (string.Compare(c.Id, sId, StringComparison.OrdinalIgnoreCase) == 0)
                    return c;
            }
            // Relies on the table never being empty and on the default staying at index 0;
            // reordering the table changes the fallback.
            return Entries[0];
        }

        // First entry is the "default" fallback (st-default); the rest
        // give each skin's ribbon, body and accent colors.
        public static readonly SkinSwatchEntry[] Entries = new SkinSwatchEntry[]
        {
            new SkinSwatchEntry("st-default",          Html("whitesmoke"),  Html("whitesmoke"),  Html("#6366f1")),
            new SkinSwatchEntry("st-blue",             Html("#e7f1ff"),     Html("whitesmoke"),  Html("#0d6efd")),
            new SkinSwatchEntry("st-dark",             Html("#2a2a3e"),     Html("#1e1e2e"),     Html("#89b4fa")),
            new SkinSwatchEntry("st-green",            Html("#e8f5e9"),     Html("whitesmoke"),  Html("#198754")),
            new SkinSwatchEntry("st-high-contrast",    Html("#000000"),     Html("#000000"),     Html("#ffff00")),
            new SkinSwatchEntry("st-compact",          Html("whitesmoke"),  Html("whitesmoke"),  Html("#6366f1")),
            new SkinSwatchEntry("st-countryroads",     Html("#f5e6da"),     Html("#fdf6f0"),     Html("#a0522d")),
            new SkinSwatchEntry("st-atomicfireballs",  Html("#fde8e0"),     Html("#fff5f0"),     Html("#c41e3a")),
            new SkinSwatchEntry("st-cobaltbold",       Html("#d6e4ff"),     Html("#f0f4ff"),     Html("#0047ab")),
            new SkinSwatchEntry("st-sunkist",          Html("#feecd6"),     Html("#fffbf5"),     Html("#e8650a")),
            new SkinSwatchEntry("st-thunderstorm",     Html("#16213e"),     Html("#1a1a2e"),     Html("#1e90ff")),
        };

    }
} // namespace st
