/*
 * Carries one date error message as a settable string, null until set.
 */
namespace cysafen
{
    using System.Windows.Forms;

    public class datestdata
    {
        public string sDateError { get; set; }
    }
}
