/*
 * Holds Windows known-folder GUIDs, currently only the Downloads folder.
 */
using System;

namespace cysafen
{
    public static class KnownFolder
    {
        public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
     }
}
