/*
 * Carries per-grid display settings as public collections and column indexes. These cover hidden,
 * frozen, splitter, ellipsis, wide, struck-out and shaded rows or columns, column alignment,
 * format and numeric settings, and the positions of the hierarchy-related columns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;


using Renci.SshNet;

using System.Xml.Serialization;

namespace cysafen
{
    public class DataGridViewAttributes
    {
        /// <summary>
        /// ArrayList members are untyped, so the element type that writers add must match what
        /// readers cast to.
        /// </summary>
        public ArrayList HiddenColumns = new ArrayList();

        public ArrayList FrozenColumns = new ArrayList();
        public ArrayList FrozenRows = new ArrayList();
        public ArrayList SplitterColumns = new ArrayList();
        public ArrayList SplitterRows = new ArrayList();
        public ArrayList EllipsisColumns = new ArrayList();
        public ArrayList WideRows = new ArrayList();
        public Dictionary<string, long> ShadedRows = new Dictionary<string, long>();
        public Dictionary<string, long> ShadedCells = new Dictionary<string, long>();
        public Dictionary<string, long> ColAlign = new Dictionary<string, long>();
        public Dictionary<string, string> ColFmt = new Dictionary<string, string>();
        public Dictionary<string, long> ColNumeric = new Dictionary<string, long>();

        public ArrayList StrikeoutRows = new ArrayList();

        public string sHierarchyColumn = "";

        /// <summary>
        /// Every index starts at -1, which is not a valid column position, so readers should test
        /// for it before indexing a row.
        /// </summary>
        public int idxGroupCol = -1;
        public int idxLevelCol = -1;
        public int idxLevelNameCol = -1;
        public int idxLevelGuidCol = -1;
        public int idxHiddenCol = -1;
        public int idxHierarchyCol = -1;
        public int idxGuidCol = -1;
    }
}
