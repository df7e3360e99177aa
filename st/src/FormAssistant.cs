using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// The assistants the program opens for an administrator. This part holds the unrecognized
    /// scan assistant, opened by the barcode scan view.
    /// </summary>
    public static partial class FormAssistant
    {
        /// <summary>
        /// Tells the administrator that a scan matched nothing, and how to make the code known.
        /// </summary>
        public static void ShowUnrecognizedScanAssistant(string sUnrecognizedScan)
        {
            string sMessage = "I didn't recognize that last scan:" + "\r\n\r\n" + sUnrecognizedScan + "\r\n\r\n" +
                "A scan is recognized when it matches the barcode or name of a user, project, task, category, " +
                "inventory item or tool, or a barcode rule. Give one of those this code (or add a barcode rule for it) " +
                "and scan it again.";
            MessageBox.Show(sMessage, "Unrecognized Scan", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
