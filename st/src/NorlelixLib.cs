/*
 * Declares toast priority and corner-position enums, plus two interfaces: one fetches the selected
 * timelog into a caller's TaskSet, and one lets a view read, switch, rename and delete named
 * column subviews.
 */
using System.Collections.Concurrent;
using System.Reflection.Emit;
using System.Windows.Forms;
using DGVPrinterHelper;
using Google.Apis.Sheets.v4.Data;
using cysafen;
using WeifenLuo.WinFormsUI.Docking;
using static System.Collections.Specialized.BitVector32;
// NorlelixLib.cs — Consolidated FenmeNex library
namespace st {
    // ══════════════════════════════════════════════════════════════════════════
    // ── Toast Notification ───────────────────────────────────────────────────
    // ══════════════════════════════════════════════════════════════════════════

    public enum StToastPriority {
        /// <summary>
        /// The values are implicit, 0 to 3 in declared order, so reordering them changes any
        /// integer already stored or cast.
        /// </summary>
        Success,
        Danger,
        Warning,
        Info
    }

    public enum StToastPosition {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }

    // ══════════════════════════════════════════════════════════════════════════
    // ── Interfaces ───────────────────────────────────────────────────────────
    // ══════════════════════════════════════════════════════════════════════════

    public interface ITaskGridSelection {
        /// <summary>
        /// The TaskSet is passed by ref, so an implementation may replace the caller's variable;
        /// the bool is the call's result.
        /// </summary>
        bool GetSelectedTimelog(ref TaskSet TaskSet);
    }

    public interface IColumnSubview {

        string GetCurrentSubview();
        void ChangeSubview(string sNewSubview);
        void RenameSubview(string sOldSubview, string sNewSubview, bool bUpdate);
        void DeleteSubview(string sSubview);
    }

}
