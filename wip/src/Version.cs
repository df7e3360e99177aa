/*
 * Holds the version as text and as a number; change both together.
 */
using System;

namespace wip
{
    public class Version
    {
        // FenmeNex version number
        public static string sVer = "1.22";
        public static double dVer = 1.22;
    }
}
